/*
 * Row offering a coin prize for a given result, shown only once a timed threshold has passed and
 * only when the prize is worth at least one coin. Whether it was already collected is read from
 * the user's prize record, and the claim button sends a request to the server and merges the reply
 * into Main.User.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Logic;

public class ShowGetPrize : MonoBehaviour
{
    public Image imgComplete;
    public Button onGet;

    public string name;
    /// <summary>
    /// Step number of the prize; used for the timer lookup and for the per-step collected count.
    /// </summary>
    public int num;

    /// <summary>
    /// Not reset in init, so a row built with a grade below 3 keeps any value left from an earlier
    /// call.
    /// </summary>
    int coins;

    public string prize_key;

    public void init(string _name, int _num, float grade, string _prize_key)
    {
        num = _num;
        bool showRitm=false;
        // A num with no entry in prizeRitmTime never shows; otherwise the row appears only after
        // GameTimer passes that time.
        if(Settings.prizeRitmTime.ContainsKey(num) && GameTimer.get()>Settings.prizeRitmTime[num])
        {
            showRitm=true;
        }
        if(!showRitm)
        {
            gameObject.SetActive(false);
            return;
        }
        name = _name;
        prize_key = _prize_key;
        if (Logic.AllTypes.PRIZE_CNT.ContainsKey(prize_key) && grade>=3)
        {
            // Grades below 3 earn nothing. The 0.001 makes halfway products round up; for example
            // grade 2.5 would give 2.501, but grades start at 3, so grade 3.5 with a prize count
            // of 3 gives 10.503, which rounds to 11.
            coins = Mathf.RoundToInt((grade+0.001f) * Logic.AllTypes.PRIZE_CNT[prize_key]);
        }
        if (coins < 1) 
        {
            gameObject.SetActive(false);
            return;
        }
        Assets.Scripts.Logic.UserPrize up=Logic.Main.User.prize.getPrize(name);
        if(up!=null)
        {
            // A positive count for this step means it was claimed already, so the check image
            // replaces the button.
            if(up.getCount(num)>0)
            {
                onGet.gameObject.SetActive(false);
                imgComplete.gameObject.SetActive(true);
            }
            else
            {
                onGet.gameObject.SetActive(true);
                imgComplete.gameObject.SetActive(false);
            }
        }
        else 
        {
            // Without a prize record, neither the button nor the check image is shown.
            onGet.gameObject.SetActive(false);
            imgComplete.gameObject.SetActive(false);
        }
        onGet.onClick.RemoveAllListeners();
        onGet.onClick.AddListener(() =>
        {
            Queries.getPrize(up.prize, num, (data=>{
                if(data["warning"]!=null)
                {
                    WindowInfo.showInfo("Ошибка",(string)data["warning"], "Ok","WindowInfoAlert");
                    return;
                }
                Logic.Main.User.update(data,false);
            }),null);
            // The button is swapped for the check image at once, before the server replies; a
            // warning reply shows an alert but does not restore the button.
            onGet.gameObject.SetActive(false);
            imgComplete.gameObject.SetActive(true);
        });
    }
}
