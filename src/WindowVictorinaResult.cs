/*
 * Shows a user's result for one victorina, identified by id and task. init asks the server for the
 * result and looks the victorina up in Main.User. If the response carries result_cnt, a text line
 * with the number of correct answers is shown. Otherwise the per-key numbers go to
 * ShowVictorinaChart, which draws a radar chart in a coroutine.
 */
using Assets.Scripts.Logic;
using Base;
using Logic;
using SimpleJSON;
using System;
using System.Collections.Generic;
using UnityEngine;

public class WindowVictorinaResult : CommonWindow
{
    public ShowVictorinaChart victorinaChart;
    private int victId;
    /// <summary>
    /// Key-to-number pairs from vict_result, rebuilt on each request.
    /// </summary>
    private Dictionary<string, int> result;
    private Victorina victorina;
    private ChatTask task;
    public static WindowVictorinaResult show(int _victId, ChatTask _task, Action callback = null)
    {
        string windowName = "WindowVictorinaResult";
        if (isWindowOpen(windowName))
            return null;

        GameObject prefab = AssetManager.getWindowPrefab(windowName, Main.WindowParent);
        RectTransform rectTransform = prefab.GetComponent<RectTransform>();
        rectTransform.localPosition = new Vector3(0, 1000, 0);
        rectTransform.localScale = new Vector3(1, 1, 1);
        WindowVictorinaResult script = prefab.GetComponent<WindowVictorinaResult>();
        script.name = windowName;
        script.victId = _victId;
        script.task = _task;
        script.addBack(prefab);
        WindowsArray.Add(script);
        script.onShow(false, false);
        return script;
    }

    public override void init()
    {
        base.init();
        onVictResult();
        // victorina stays null when the id is not in Main.User.victorins.victorinas.
        if(Main.User.victorins.victorinas.ContainsKey(victId))
            victorina = Main.User.victorins.victorinas[victId];
    }

    private void onVictResult()
    {
        result = new Dictionary<string, int>();
        Queries.getVictorinaResult(victId.ToString(), task, -1, data =>
        {
            if (data != null && data["vict_result"] != null)
            {
                JSONNode vctResults = data["vict_result"];
                if (vctResults != null)
                {
                    foreach (KeyValuePair<string, JSONNode> par in vctResults)
                        if (par.Key != "")
                            result.Add(par.Key, (int)par.Value);
                }
                // result_cnt switches to the text view: both chart panels are hidden and the
                // message gives the count.
                if (vctResults["result_cnt"] != null)
                {
                    if (victorinaChart.chartPanel != null) victorinaChart.chartPanel.SetActive(false);
                    if (victorinaChart.resultPanel != null) victorinaChart.resultPanel.SetActive(false);
                    if (victorinaChart.textResult != null)
                        victorinaChart.textResult.text = "Вы ответили на все вопросы\n Правильных ответов " + (string)vctResults["result_cnt"];

                }
                else 
                {
                    // Without result_cnt, the text line is hidden and the chart is drawn from
                    // result.
                    if (victorinaChart.textResult != null) victorinaChart.textResult.gameObject.SetActive(false);
                    StartCoroutine(victorinaChart.RadarAdd(victorina, result));
                }
                

            }
        }, data => {
         });
    }

    public override void onClose()
    {
        // Returns early when windowShowed is false, so base close runs only for a shown window.
        if (!windowShowed)
            return;

        base.onClose();
    }

}
