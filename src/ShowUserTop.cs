/*
 * Fills one leaderboard row with its position, name, group, coin count and avatar. It makes the
 * row open the user's info on click and colours the background by position. initDop sets the
 * optional extra field separately.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Logic;
using Logic;

public class ShowUserTop : MonoBehaviour
{
    private GlobalUser globUser;
    public Button onSelect;

    public ImageStreaming imgUser;
    public TMP_Text Num;
    public TMP_Text UserName;
    public TMP_Text UserCoins;
    public TMP_Text UserGroup;

	public TMP_Text dopPole;

    public Color top1, top2, top3, top99;
    public Image Back;
    public void init(int num, GlobalUser _user, int coins)
    {
        globUser = _user;

        if (Num != null)
            Num.text = num.ToString();
        if (UserName != null)
            UserName.text = globUser.name;
        if (UserGroup != null)
            UserGroup.text = AllTypes.getGroupText(globUser.group, globUser.subgroup);
        if (UserCoins != null)
            UserCoins.text = coins.ToString();

        Hud.getImageUser(imgUser, globUser);

        // Clearing the listeners first means a re-initialised row opens only the latest user.
        onSelect.onClick.RemoveAllListeners();
        onSelect.onClick.AddListener(() =>
        {
            GlobalUser.showInfo(globUser);
        });

        // Positions 1 to 3 get their own colours; any other number, including 0 or a negative one,
        // uses top99.
        if (num == 1) Back.color = top1;
        else if (num == 2) Back.color = top2;
        else if (num == 3) Back.color = top3;
        else Back.color = top99;
		
		
    }
	public void initDop(string val)
	{
		if (dopPole != null)
			dopPole.text = val;
	}
}
