/*
 * Builds a pie chart of quiz scores, one slice per result key, from a prefab placed into
 * chartPanel, and can fill resultPanel with a message row for each score that reaches its
 * threshold in victorina.victParams. A radar layout is coded alongside but is selected only when
 * isRadar is true. Run it as a coroutine: all drawing happens in the first step, then it waits one
 * second before finishing.
 */
using XCharts.Runtime;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Base;
using Assets.Scripts.Logic;
using TMPro;

public class ShowVictorinaChart : MonoBehaviour
{
    public GameObject chartPanel;
    public BaseChart chart;

    public GameObject resultPanel;
    public TMP_Text textResult;

    private Serie serie;

    public IEnumerator RadarAdd(Victorina victorina, Dictionary<string, int> result)
    {
        BaseUtils.RemoveAllChildren(chartPanel.transform);

        bool isRadar = false;

        GameObject _g = AssetManager.getPrefab("Objects/VictorinaPieChart", chartPanel.transform);

        if (isRadar)
        {
            chart = _g.GetComponent<RadarChart>();
        }
        else
        {
            chart = _g.GetComponent<PieChart>();
        }

        RadarCoord radarCoord = null;
        if (isRadar)
        {
            radarCoord = chart.EnsureChartComponent<RadarCoord>();
            radarCoord.shape = RadarCoord.Shape.Polygon;
            radarCoord.center[0] = 0.5f;
            radarCoord.center[1] = 0.4f;
            radarCoord.radius = 0.4f;
        }


        // val_max is the radar indicator ceiling; val_sum is the denominator for the pie
        // percentages.
        int val_max = 0;
        int val_sum = 0;
        List<double> values = new List<double>();

        foreach (var r in result)
        {
            if (r.Value > val_max) val_max = r.Value;
            val_sum += r.Value;
        }

        if (resultPanel != null)
        {
            BaseUtils.RemoveAllChildren(resultPanel.transform);
        }

        if (isRadar)
        {
            serie = chart.GetSerie(0);
            serie.radarIndex = 0;
        }
        else
        {
            serie = chart.GetSerie(0);
        }

        serie.ClearData();

        foreach (var r in result)
        {
            string _name = r.Key;

            // When a parameter entry exists, the slice name gains its "ktxt" text, and a result
            // row showing "mess" is added if the score is at least "val".
            if (resultPanel != null && victorina != null && victorina.victParams[r.Key] != null)
            {
                _name += " - " + (string)victorina.victParams[r.Key]["ktxt"];

                if (r.Value >= (int)victorina.victParams[r.Key]["val"])
                {
                    _g = AssetManager.getPrefab("Objects/VictorinaResult", resultPanel.transform);
                    ShowVictorinaResult showResult = _g.GetComponent<ShowVictorinaResult>();
                    showResult.init(r.Key, r.Value.ToString(), (string)victorina.victParams[r.Key]["mess"]);
                }
            }

            if (isRadar)
            {
                radarCoord.AddIndicator(_name, 0, val_max);
            }
            else
            {
                LabelStyle l = chart.AddData(0, r.Value, _name, null).EnsureComponent<LabelStyle>();
                l.position = LabelStyle.Position.Inside;
                // Slice share of the total, truncated by the int cast: scores 3 and 1 give a sum
                // of 4 and labels of 75 % and 25 %.
                float percent = (100f * r.Value) / val_sum;
                l.formatter = r.Key + "\n" + ((int)percent).ToString() + " %";

                l.textStyle.fontSize = 25;
                l.textStyle.color = Color.white;

                // With three or more slices, labels rotate with their slice and sit at distance
                // 38.
                if (result.Count >= 3)
                {
                    l.autoRotate = true;
                    l.distance = 38;
                }
            }

            values.Add(r.Value);
        }

        if (isRadar)
        {
            chart.AddData(0, values, "data1", null);
        }

        yield return new WaitForSeconds(1f);
    }
}
