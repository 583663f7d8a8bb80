/*
 * Star-rating dialog for one user. Star buttons set rate, and Send posts it through RateForUser,
 * merges the response into Main.User and closes. The caller's callback becomes close_callback.
 * init preselects the viewer's earlier rating, or none.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using TMPro;
using Logic;

/** 
 * Окно оценки пользователя
 */
public class WindowUserRate : CommonWindow
{
    public TMP_Text mess;

    public List<Button> btnStar;

    public Button btnSend;

    /// <summary>
    /// Number of stars chosen, from 1 upward, or 0 when none is selected.
    /// </summary>
    private int rate;

    private int uid;

    public static void show(int _uid, Action callback, string pref = "WindowUserRate")
    {
        var assetObject = Base.AssetManager.getWindowPrefab(pref, Logic.Main.WindowParent);
        var rectTransform = assetObject.GetComponent<RectTransform>();
        rectTransform.localPosition = new Vector3(0, 1000, 0);
        rectTransform.localScale = new Vector3(1, 1, 1);

        var commonWindow = assetObject.GetComponent<WindowUserRate>();
        commonWindow.addBack(assetObject);
        CommonWindow.WindowsArray.Add(commonWindow);

        commonWindow.uid = _uid;
        commonWindow.close_callback = callback;
        commonWindow.onShow();
    }

    public override void init()
    {
        base.init();

        for (var i = 0; i <= btnStar.Count - 1; i++)
        {
            btnStar[i].onClick.RemoveAllListeners();

            // The loop index is copied so that each listener keeps its own star number instead of
            // the loop's final value.
            var indx = i;
            btnStar[i].onClick.AddListener(() => {
                setRateVal(indx);
            });
        }

        btnSend.onClick.RemoveAllListeners();
        btnSend.onClick.AddListener(() => {
            // Sends the current rate as it stands, including 0 when no star was chosen.
            Queries.RateForUser(uid, AllTypes.RATING_RATE, rate, (data) => {
                Main.User.update(data);
                onClose();
            }, (err) => {});
        });

        mess.text = "Пользователя " + Main.User.getGlobalUserName(uid);

        var userRate = Main.User.rating.getMyRating(uid, AllTypes.RATING_RATE);
        if (userRate != null)
        {
            // setRateVal takes a zero-based star index. A stored rating of 4 becomes index 3,
            // which sets rate back to 4.
            setRateVal(userRate.val - 1);
        }
        else
        {
            setRateVal(-1);

        }

    }

    public void setRateVal(int val)
    {
        // Converts the index to a count and paints stars below it yellow, e.g. index 2 gives rate
        // 3 with stars 0–2 yellow. Index -1 leaves every star white.
        rate = val + 1;

        for (var i = 0; i <= btnStar.Count - 1; i++)
        {
            if (i < rate) btnStar[i].image.color = Color.yellow;
            else btnStar[i].image.color = Color.white;
        }
    }

}
