/*
 * Runs a two-page market screen: group filter buttons, the market listing and the user's own
 * items, with the page switched by an animated horizontal scroll. init builds the group buttons,
 * selects the empty-key group and calls refresh. It then wires the page buttons and shows a
 * tutorial overlay until the user dismisses it, which saves a flag. refresh recounts the user's
 * items by item_id, then rebuilds both lists for the selected group. Selecting a group, or a
 * market item calling back, runs refresh again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Logic;
using Logic;
using UnityEngine;
using UnityEngine.UI;

public class ShowMarketPanel : MonoBehaviour
{
    public ScrollRect mainScroll;
    public GameObject groupContent;
    public GameObject marketScroll;
    public GameObject marketContent;
    List<ShowMarketItem> showMarket;
    public GameObject itemScroll;
    public GameObject itemsContent;
    List<ShowUserItem> showItems;

    public GameObject nullItems;
    public GameObject nullMarket;
    /// <summary>
    /// Currently highlighted group button; refresh reads its group to filter, where null or an
    /// empty group means no filter.
    /// </summary>
    ShowMenuGroup selected;

    public Button btnLeft;
    public Button btnRight;
    public GameObject objTutor;
    public Button btnTutor;

    public void init()
    {

        BaseUtils.RemoveAllChildren(groupContent.transform);
        foreach (var item in AllTypes.MARKET_GROUP)
        {
            ShowMenuGroup g = Base.AssetManager.getPrefab("Objects/MarketGroup", groupContent.transform).GetComponent<ShowMenuGroup>();
            // The empty-key entry is the unfiltered group, so it starts selected. Its text is set
            // before g.init so the button can show that label.
            if (item.key=="")
            {
                g.Select(true);
                selected = g;
                item.text = "Все";
            }
            g.init(item, selectGroup);
        }



        // Runs after the loop so that selected already exists and the first build uses its group.
        refresh();

        if (btnLeft!=null)
        {
            btnLeft.onClick.RemoveAllListeners();
            btnLeft.onClick.AddListener(() =>
            {
                viewItem(-1);
            });
        }

        if (btnRight != null)
        {
            btnRight.onClick.RemoveAllListeners();
            btnRight.onClick.AddListener(() =>
            {
                viewItem(1);
            });
        }

        // Adds zero, so this re-animates to whatever page curPage already holds; a panel left on
        // page 1 reopens on page 1.
        viewItem(0);

        // A missing or null "tutormarket" setting means the tutorial was never dismissed.
        if (Settings.localSett["tutormarket"] == null)
        {
            objTutor.SetActive(true);
        }
        else
        {
            objTutor.SetActive(false);
        }


        btnTutor.onClick.RemoveAllListeners();
        btnTutor.onClick.AddListener(() =>
        {
            // Storing any non-null value and saving hides the tutorial on every later init.
            Settings.localSett["tutormarket"] = 1;
            Settings.saveSett();
            objTutor.SetActive(false);
        });


    }


    /// <summary>
    /// Unhighlights the previous group before highlighting the new one, so only one stays selected,
    /// then rebuilds both lists for it.
    /// </summary>
    private void selectGroup(ShowMenuGroup group)
    {
        if (selected!=null)
        {
            selected.Select(false);
        }

        selected = group;

        selected.Select(true);

        refresh();
    }

    public float duration = 0.3f;

    private int curPage = 0;

    void viewItem(int delta)
    {

        // curPage is clamped to 0 or 1: from page 1, delta +1 gives 2, which is clamped back to
        // 1.
        curPage = curPage + delta;

        if (curPage<=0)
        {
            curPage = 0;
        }else if (curPage>0)
        {
            curPage = 1;
        }

        // Started by name, so renaming MovePage breaks this call without a compile error.
        StartCoroutine("MovePage");
    }

    /// <summary>
    /// Lerps the scroll from its current position to 0 for page 0 or 1 for page 1 over duration
    /// seconds. With duration 0.3 and 0.1-second frames, it takes three steps: 1/3, 2/3, then 1.
    /// </summary>
    IEnumerator MovePage()
    {
        float start = mainScroll.horizontalNormalizedPosition;
        float end = mainScroll.horizontalNormalizedPosition;
        if (curPage <= 0)
        {
            end = 0;
        }
        else if (curPage > 0)
        {
            end = 1f;
        }


        float t = 0.0f;
        while (t < duration)
        {
            t += Time.deltaTime;
            mainScroll.horizontalNormalizedPosition = Mathf.Lerp(start, end, t / duration);
            yield return null;
        }
        // Mathf.Lerp clamps t/duration above 1; this line still pins the exact end after the last
        // frame.
        mainScroll.horizontalNormalizedPosition = end;
    }



    /// <summary>
    /// Per item_id, how many of the user's items are not sold (selled &lt;= 0).
    /// </summary>
    Dictionary<int, int> cntitems;
    /// <summary>
    /// Per item_id, how many of the user's items have selled &gt; 0.
    /// </summary>
    Dictionary<int, int> cntsaled;


    public void refresh()
    {

        cntitems = new Dictionary<int, int>();
        cntsaled = new Dictionary<int, int>();

        foreach (var item in Main.User.items.items)
        {

            if (item.Value.selled>0)
            {
                if (cntsaled.ContainsKey(item.Value.item_id))
                {
                    cntsaled[item.Value.item_id] += 1;
                }
                else
                {
                    cntsaled.Add(item.Value.item_id, 1);
                }

            }
            else
            {
                if (cntitems.ContainsKey(item.Value.item_id))
                {
                    cntitems[item.Value.item_id] += 1;
                }
                else
                {
                    cntitems.Add(item.Value.item_id, 1);
                }
            }

           

        }


        string group = "";
        if (selected!=null)
        {
            group = selected.group;
        }



        // Market entries ordered by their order field before the views are created, so display
        // order follows order.
        var outputMarket = Main.User.items.market.OrderBy(x => x.Value.order).ToDictionary(x => x.Key, y => y.Value);

        BaseUtils.RemoveAllChildren(marketContent.transform);
        showMarket = new List<ShowMarketItem>();
        foreach (var item in outputMarket)
        {
            if (item.Value.count>0)
            {

                // Entries with STATUS_OFF are shown only to admins.
                if (item.Value.status!= AllTypes.STATUS_OFF || Main.User.isAdmin)
                {
                    if (group == "" || group== item.Value.group)
                    {
                        ShowMarketItem m = Base.AssetManager.getPrefab("Objects/MarketItem", marketContent.transform).GetComponent<ShowMarketItem>();
                        // Passing refresh lets a market item rebuild this whole panel after acting
                        // on it.
                        m.init(item.Value, true, refresh);
                        showMarket.Add(m);

                        bool isuniq = false;
                        string muniq = "";

                        //одноразовый и куплен
                        if (cntitems.ContainsKey(item.Value.id))
                        {
                            // For example, with uniq 1, owning one unsold copy marks the entry as
                            // bought.
                            if (cntitems[item.Value.id] >= item.Value.uniq)
                            {
                                isuniq = true;
                                muniq = Translate.getText("КУПЛЕНО");
                            }
                        }

                        //Исчерпан лимит
                        if (cntsaled.ContainsKey(item.Value.id))
                        {
                            // Checked after the bought rule, so when both limits are reached this
                            // message replaces the bought one.
                            if (cntsaled[item.Value.id] >= item.Value.uniqsaled)
                            {
                                isuniq = true;
                                muniq = Translate.getText("ИСПОЛЬЗОВАНО");
                            }
                        }

                        m.setUniq(isuniq, muniq);


                    }
                }

            }
        }



        BaseUtils.RemoveAllChildren(itemsContent.transform);
        showItems = new List<ShowUserItem>();
        foreach (KeyValuePair<int, UserItem> item in Main.User.items.items)
        {

            // Lists only owned items that have a positive count, a non-negative time and are
            // unsold. They are filtered by the group of their market entry.
            if (item.Value.count > 0 && item.Value.time >= 0 && item.Value.selled <= 0)
            {
                if (group == "" || group == item.Value.market_item.group)
                {
                    ShowUserItem itm = Base.AssetManager.getPrefab("Objects/UserItem", itemsContent.transform).GetComponent<ShowUserItem>();
                    itm.init(item.Value);
                    showItems.Add(itm);
                }
            }
        }

        // The empty-state objects show when a rebuilt list ends up with no entries.
        nullItems.SetActive(showItems.Count == 0);
        nullMarket.SetActive(showMarket.Count == 0);
    }




}
