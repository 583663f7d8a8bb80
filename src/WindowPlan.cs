/*
 * Displays the study plan for a given number as one ShowPlanSemestr block per semester. show does
 * nothing when Logic.Main.useCache is set or a window with the same prefab name is already open.
 * Otherwise it builds the window, stores the number and registers the window. init fetches the
 * plan from the user's plans, clears planContent and fills it semester by semester with that
 * semester's subjects.
 */
using Assets.Scripts.Logic;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class WindowPlan : CommonWindow
{

    public GameObject planContent;

    private string num;

    private Dictionary<int, ShowPlanSemestr> showSemestr;


    public static void show(string _num , System.Action _close = null, string pref = "WindowPlan")
    {
        if (Logic.Main.useCache) return;

        if (CommonWindow.isWindowOpen(pref)) {
            return;
        }

        GameObject windowObj = Base.AssetManager.getWindowPrefab(pref, Logic.Main.WindowParent);
        RectTransform rt = windowObj.GetComponent<RectTransform>();

        rt.localPosition = new UnityEngine.Vector3(0, 0, 0);
        rt.localScale = new UnityEngine.Vector3(1, 1, 1);


        WindowPlan newWindow;
        newWindow = windowObj.GetComponent<WindowPlan>();

        newWindow.name = pref;
        newWindow.addBack(windowObj);


        newWindow.num = _num;


        CommonWindow.WindowsArray.Add(newWindow);

        newWindow.onShow(false);

    }


    public override void init()
    {
        base.init();


        var planList = Logic.Main.User.plans.GetPlan(num);
        // If no plan is found, init returns before clearing planContent, so any earlier children
        // stay.
        if (planList == null) return;

        // Semesters are added in ascending key order. For example, keys 3, 1, 2 produce blocks 1,
        // 2, 3 in child order.
        var dictList = planList.OrderBy(x => x.Key);

        BaseUtils.RemoveAllChildren(planContent.transform);
        showSemestr = new Dictionary<int, ShowPlanSemestr>();

        foreach (var semester in dictList) {
            // showSemestr is rebuilt on every init. The guard keeps Add from throwing if the same
            // key appears twice.
            if (!showSemestr.ContainsKey(semester.Key)) {
                var newSem = Base.AssetManager.getPrefab("Objects/PlanSemestr", planContent.transform).GetComponent<ShowPlanSemestr>();
                newSem.init(semester.Key);
                showSemestr.Add(semester.Key, newSem);
            }

            // Only the inner values are passed on. Subjects are added in the enumeration order of
            // the inner collection.
            foreach (var elem in semester.Value) {
                showSemestr[semester.Key].addSubject(elem.Value);
            }
        }
    }
}
