/*
 * Lets the user choose one of three device slots and initialise, register or clear the device
 * binding through server queries. init rebuilds three DeviceGroup entries and preselects the one
 * matching Logic.Main.User.device. onGroupSelect keeps exactly one entry marked, in selectedGroup.
 * The init and register buttons send the selected entry's subgroup (register also sends the code
 * text), update the user from the reply and show its "result" field. The clear button resets the
 * stored device to 0.
 */
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WindowRegDevice : CommonWindow
{
    [SerializeField] public GameObject groupDevice;

    public InputField code;

    public TMP_Text mess;

    public Button sendInit;
    public Button sendReg;
    public Button sendClear;

    private ShowMenuGroup selectedGroup;

    public static void show(string pref = "WindowRegDevice")
    {
        if (CommonWindow.isWindowOpen(pref)) {
            return;
        }

        GameObject windowObj = Base.AssetManager.getWindowPrefab(pref, Logic.Main.WindowParent);
        RectTransform rt = windowObj.GetComponent<RectTransform>();

        rt.localPosition = new UnityEngine.Vector3(0, 1000, 0);
        rt.localScale = new UnityEngine.Vector3(1, 1, 1);


        WindowRegDevice newWindow;
        newWindow = windowObj.GetComponent<WindowRegDevice>();

        newWindow.addBack(windowObj);
        newWindow.name = pref;

        CommonWindow.WindowsArray.Add(newWindow);

        newWindow.onShow(false);

    }




    public override void init()
    {
        base.init();

        BaseUtils.RemoveAllChildren(groupDevice.transform);

        ShowMenuGroup newShow = null;

        string add = "";

        newShow = Base.AssetManager.getPrefab("Objects/DeviceGroup", groupDevice.transform).GetComponent<ShowMenuGroup>();
        // Device 0 and device 1 both preselect slot 1, but only 1 adds the bold current-device
        // line. For example, device 0 shows slot 1 selected with plain text.
        if (Logic.Main.User.device == 1 || Logic.Main.User.device == 0) {
            onGroupSelect(newShow);
            if(Logic.Main.User.device == 1) {
                add = "\n<b>Текущее устройство</b>";
            } else {
                add = "";
            }
        }
        
        // The entry is selected before its own init runs. Passing onGroupSelect lets later clicks
        // go through the same single-selection logic.
        newShow.init("Устройство", "1", "устройство 1"+ add, onGroupSelect);

        newShow = Base.AssetManager.getPrefab("Objects/DeviceGroup", groupDevice.transform).GetComponent<ShowMenuGroup>();

        // Slots 2 and 3 follow the same pattern. For a device value above 3, nothing is
        // preselected and the send buttons do nothing until the user picks a slot.
        if (Logic.Main.User.device == 2) {
            onGroupSelect(newShow);
            add = "\n<b>Текущее устройство</b>";
        } else {
            add = "";
        }
        
        newShow.init("Устройство", "2", "устройство 2"+add, onGroupSelect);
        newShow = Base.AssetManager.getPrefab("Objects/DeviceGroup", groupDevice.transform).GetComponent<ShowMenuGroup>();

        if (Logic.Main.User.device == 3) {
            onGroupSelect(newShow);
            add = "\n<b>Текущее устройство</b>";
        } else {
            add = "";
        }
        
        newShow.init("Устройство", "3", "устройство 3" + add, onGroupSelect);

        sendInit.onClick.RemoveAllListeners();
        sendInit.onClick.AddListener(onSenInit);

        sendReg.onClick.RemoveAllListeners();
        sendReg.onClick.AddListener(onSenReg);

        sendClear.onClick.RemoveAllListeners();
        sendClear.onClick.AddListener(() => {

            // A successful clear sets the local device to 0 whatever the reply holds. The error
            // handler changes nothing, so the message stays as it was.
            Logic.Queries.clearDevice((data) => {
                Logic.Main.User.device = 0;
                if(data["result"] != null) {
                    mess.text = data["result"];
                }
            }, (data) => {

            });
        });
    }

    private void onGroupSelect(ShowMenuGroup gr) {

        // The previous entry is deselected first. Picking the same entry again deselects it and
        // then reselects it, so it stays marked.
        if (selectedGroup != null) {
            selectedGroup.Select(false);
        }
        selectedGroup = gr;
        selectedGroup.Select(true);

    }

    private void onSenInit() {
        if (selectedGroup == null) {
            return;
        }

        mess.text = "";
        // The button stays disabled while the request is pending. Both the success and error
        // handlers re-enable it.
        sendInit.interactable = false;

        Logic.Queries.initDevice(selectedGroup.subgroup, (data) => {
            // The user state is refreshed from the reply before the result text is shown.
            Logic.Main.User.update(data);

            if(data["result"] != null) {
                mess.text = data["result"];
            }

            sendInit.interactable = true;
        }, (data) => {
            sendInit.interactable = true;
        });
    }

    private void onSenReg() {

        if (selectedGroup == null) {
            return;
        }

        mess.text = "";
        sendReg.interactable = false;

        Logic.Queries.regDevice(selectedGroup.subgroup, code.text, (data) => {
            Logic.Main.User.update(data);

            if (data["result"] != null) {
                mess.text = data["result"];
            }

            sendReg.interactable = true;
        }, (data) => {
            sendReg.interactable = true;
        });
    }

    public override void onClose()
    {
        // Close requests that arrive before the window has finished showing are ignored.
        if (!windowShowed) { return; }
        base.onClose();

    }

}
