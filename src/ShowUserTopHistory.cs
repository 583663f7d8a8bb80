/*
 * Shows a user from a past top list together with their prizes. init fills the name, group and
 * avatar and binds the info click. Each addPrize call adds one more reward entry under
 * rewardContent, and init does not remove entries already added.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Logic;
using Logic;
using Base;

public class ShowUserTopHistory : MonoBehaviour
{
    private GlobalUser globUser;
    public Button onSelect;
    public ImageStreaming imgUser;
    public TMP_Text UserName;
    public TMP_Text UserGroup;
    public GameObject rewardContent;


    public void init(GlobalUser _user)
    {
        globUser = _user;

        if (UserName != null)
            UserName.text = globUser.name;
        if (UserGroup != null)
            UserGroup.text = AllTypes.getGroupText(globUser.group, globUser.subgroup);

        Hud.getImageUser(imgUser, globUser);

        onSelect.onClick.RemoveAllListeners();
        onSelect.onClick.AddListener(() =>
        {
            GlobalUser.showInfo(globUser);
        });
    }
    public void addPrize(UserPrizeDrop reward)
    {
        // The prefab is loaded by path, parented to rewardContent and must carry a ShowReward
        // component.
        AssetManager.getPrefab("Objects/UserRewardHistory", rewardContent.transform).GetComponent<ShowReward>().init(reward);
    }
}
