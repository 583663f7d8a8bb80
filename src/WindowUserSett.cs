/*
 * Shows and edits the signed-in user's profile, with fields, role status, rewards and a research
 * list read from Main.User. The static show method builds the window from a prefab, registers it
 * in CommonWindow.WindowsArray and then calls onShow. init wires every button according to the
 * user's role, fills the employer fields, calls Refresh and loads the research list, either from
 * the static Niokr.NiokrList cache or through a query whose reply goes to updateNiokrs. onOk saves
 * the name and changed employer data through Queries.UserUpd. onOut and onDelUser ask for
 * confirmation, reset the local user and open the login window.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Assets.Scripts.Logic;
using Base;
using Logic;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class WindowUserSett : CommonWindow
{
	public ImageStreaming icon;

	public TMP_InputField email;

	public TMP_InputField username;

	/// <summary>
	/// Its vertical fit is switched off and back on in updateNiokrs so the whole window is laid out
	/// again after the research panel grows.
	/// </summary>
	public ContentSizeFitter allContent;

	public TMP_Text textPremium;

	public TMP_Text textStatus;

	public TMP_Text text1C;

	public TMP_Text prizeCoins;

	public TMP_Text prizeMoney;

	public GameObject iconAdd;

	public Button btnSelectIcon;

	public Button btnOut;

	public Button btnLink1C;

	public Button btnLinkDevice;

	public Button btnSett;

	public Button btnDelUser;

	public Button btnChangePass;

	public GameObject rewardContent;

	public ScrollRect rewardScroll;

	/// <summary>
	/// Refresh sets its minimum width to the window content's current width.
	/// </summary>
	public LayoutElement layoutContent;

	public GameObject noRewardMess;

	public GameObject EmployerObj;

	public TMP_InputField organization;

	public TMP_InputField orgLink;

	public TMP_InputField orgContact;

	public Button btnShowNiokr;

	public ScrollRect niokrContent;

	public RectTransform niokrPanel;

	public GameObject noNiokrdMess;

	/// <summary>
	/// The pref argument lets the same setup load another prefab name that carries this component.
	/// </summary>
	public static void show(Action callback = null, string pref = "WindowUserSett")
	{
		GameObject windowPrefab = AssetManager.getWindowPrefab(pref, Main.WindowParent);
		RectTransform rect = windowPrefab.GetComponent<RectTransform>();
		// The window starts 1000 units above its parent's origin before onShow is called.
		rect.localPosition = new Vector3(0f, 1000f, 0f);
		rect.localScale = new Vector3(1f, 1f, 1f);
		WindowUserSett windowUserSett = windowPrefab.GetComponent<WindowUserSett>();
		// The window is registered in the shared list and given ok_callback before onShow, so both
		// are in place when the window appears.
		windowUserSett.addBack(windowPrefab);
		CommonWindow.WindowsArray.Add(windowUserSett);
		windowUserSett.ok_callback = callback;
		windowUserSett.onShow();
	}

	public override void init()
	{
		base.init();
		base.btn_ok.onClick.AddListener(onOk);
		btnOut.onClick.AddListener(onOut);
		// Clearing before adding keeps a single handler on this button if init runs again on the
		// same instance.
		btnDelUser.onClick.RemoveAllListeners();
		btnDelUser.onClick.AddListener(onDelUser);
		btnLink1C.onClick.RemoveAllListeners();
		btnLink1C.onClick.AddListener(delegate
		{
			WindowLink1C.show();
			onClose();
		});
		// The device-link button is shown only to prepod users or to users whose needAuthDevice
		// flag is set.
		if (Main.User.isPrepod || Main.User.needAuthDevice)
		{
			btnLinkDevice.onClick.RemoveAllListeners();
			btnLinkDevice.onClick.AddListener(delegate
			{
				WindowRegDevice.show();
			});
			btnLinkDevice.gameObject.SetActive(value: true);
		}
		else
		{
			btnLinkDevice.gameObject.SetActive(value: false);
		}
		btnSett.onClick.RemoveAllListeners();
		btnSett.onClick.AddListener(delegate
		{
			WindowSettings.show();
			onClose();
		});
		btnChangePass.onClick.RemoveAllListeners();
		btnChangePass.onClick.AddListener(delegate
		{
			// The button stays disabled while the prompt is open and is enabled again only on
			// "No"; on "Yes" it stays disabled until the window closes.
			btnChangePass.interactable = false;
			WindowInfo.show(Translate.getText("Смена пароля"), Translate.getText("При смене пароля будет осуществлен выход из аккаунта на всех устройствах.\n Новый пароль будет выслан на вашу почту.\n Вы хотите сбросить пароль в приложении?"), "", Translate.getText("Да"), Translate.getText("Heт"), delegate(bool val)
			{
				if (val)
				{
					// The reset request goes to the stored email; only when the reply has ok equal
					// to "1" is the local session cleared and the login window opened, which
					// reloads the users.
					Queries.ForgotUser(Main.User.email, delegate(JSONNode data)
					{
						if (data["ok"] == "1")
						{
							Main.User.reset();
							Main.User.clearPrefs();
							WindowLogin.show("", delegate
							{
								Main.Instance.dataLoader.loadUsers();
							});
						}
						// The window closes for any reply that reaches this callback, including
						// one where ok is not "1"; the error callback does nothing.
						onClose();
					}, delegate
					{
					});
				}
				else
				{
					btnChangePass.interactable = true;
				}
			});
		});
		// This toggles the component itself, so only premium users can use the button, while
		// interactable below serves as the busy flag during an upload.
		btnSelectIcon.enabled = Main.User.items.isPremium();
		btnSelectIcon.onClick.RemoveAllListeners();
		btnSelectIcon.onClick.AddListener(delegate
		{
			btnSelectIcon.interactable = false;
			Media.onMediaSelect(500, delegate(string path)
			{
				// A user who already has a photo has that media replaced in place, and the cached
				// image at the same URL is dropped so the new one is fetched; otherwise a new
				// upload is made and its id is saved to the user.
				if (Main.User.photo != "")
				{
					Media.onUpdate(Main.User.photo, path, "photo", Main.User.id.ToString(), delegate
					{
						ImageStreaming.clearCache(Queries.getMediaUrl(Main.User.photo, "media", "photo", Main.User.id.ToString()));
						btnSelectIcon.interactable = true;
						Refresh();
						Main.Hud.Refresh();
					}, delegate
					{
						btnSelectIcon.interactable = true;
						WindowInfo.showInfo(Translate.getText("Сообщение"), Translate.getText("Ошибка загрузки фала"), Translate.getText("Ok"));
					});
				}
				else
				{
					Media.onSend(path, "photo", Main.User.id.ToString(), delegate(string mediaId)
					{
						Dictionary<string, string> args = new Dictionary<string, string>();
						args.Add("id", Main.User.id.ToString());
						args.Add("photo", mediaId);
						// The new media id is stored locally and the cache is cleared before the
						// server confirms the update.
						Main.User.photo = mediaId;
						ImageStreaming.clearCache(Queries.getMediaUrl(Main.User.photo, "media", "photo", Main.User.id.ToString()));
						Queries.UserUpd(args, delegate(JSONNode data)
						{
							Main.User.update(data);
							btnSelectIcon.interactable = true;
							Refresh();
							Main.Hud.Refresh();
						}, delegate
						{
							btnSelectIcon.interactable = true;
						});
					}, delegate
					{
						btnSelectIcon.interactable = true;
						WindowInfo.showInfo(Translate.getText("Сообщение"), Translate.getText("Ошибка загрузки фала"), Translate.getText("Ok"));
					});
				}
			}, delegate
			{
				btnSelectIcon.interactable = true;
			});
		});
		// Students cannot edit the name, and neither students nor prepod or admin users see the 1C
		// link button.
		if (Main.User.isStudent)
		{
			username.interactable = false;
			btnLink1C.gameObject.SetActive(value: false);
		}
		else if (Main.User.role == AllTypes.ROLE_PREPOD || Main.User.role == AllTypes.ROLE_ADMIN)
		{
			btnLink1C.gameObject.SetActive(value: false);
		}
		// Employers see the organization fields in place of the rewards block.
		EmployerObj.SetActive(Main.User.isEmployer);
		rewardContent.SetActive(!Main.User.isEmployer);
		organization.text = Main.User.getDataKey("org");
		orgLink.text = Main.User.getDataKey("link");
		orgContact.text = Main.User.getDataKey("cont");
		Refresh();
		// The user id as a string is the key into the static Niokr.NiokrList cache.
		string niokrSuid = Main.User.id.ToString();
		btnShowNiokr.onClick.RemoveAllListeners();
		btnShowNiokr.onClick.AddListener(delegate
		{
			// The button hides itself and fetches the list again; the reply replaces the cached
			// entry.
			btnShowNiokr.gameObject.SetActive(value: false);
			Niokr.showNiokr(niokrSuid, niokrContent.content.transform, delegate(List<Niokr> niokrs)
			{
				updateNiokrs(niokrSuid, niokrs);
			});
		});
		// A cached list is shown without a callback, so on this path updateNiokrs does not run and
		// the empty message and panel size are left unchanged.
		if (Niokr.NiokrList.ContainsKey(niokrSuid))
		{
			Niokr.showNiokr(Niokr.NiokrList[niokrSuid], niokrContent.content.transform);
		}
		else
		{
			Niokr.showNiokr(niokrSuid, niokrContent.content.transform, delegate(List<Niokr> niokrs)
			{
				updateNiokrs(niokrSuid, niokrs);
			});
		}
	}

	private void updateNiokrs(string suid, List<Niokr> niokrs)
	{
		// The reply can arrive after the window has been destroyed, and then nothing is changed.
		if (!BaseUtils.IsNullOrDestroyed(this))
		{
			// Removing before Add turns this into a replace, since Dictionary.Add throws on a
			// duplicate key.
			if (Niokr.NiokrList.ContainsKey(suid))
			{
				Niokr.NiokrList.Remove(suid);
			}
			Niokr.NiokrList.Add(suid, niokrs);
			noNiokrdMess.gameObject.SetActive(niokrs.Count == 0);
			// With more than three items the panel height doubles; for example, 4 items and a
			// height of 300 give 600.
			if (niokrs.Count > 3)
			{
				niokrPanel.sizeDelta = new Vector2(niokrPanel.sizeDelta.x, niokrPanel.sizeDelta.y * 2f);
				// Changing the fit mode marks the fitter dirty, so switching it away and back
				// forces a recalculation at the new panel height.
				allContent.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
				allContent.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			}
		}
	}

	private void Refresh()
	{
		Hud.getImageUser(icon, Main.User.getGlobalUser(Main.User.id));
		iconAdd.SetActive(Main.User.items.isPremium());
		email.text = Main.User.email;
		username.text = Main.User.name;
		text1C.text = AllTypes.getRoleText(Main.User.role);
		// A role that maps to the same text as an empty role is shown in red with no login or
		// group; otherwise the text becomes role, 1C login and group joined by line breaks.
		if (text1C.text == AllTypes.getRoleText(""))
		{
			text1C.color = Color.red;
		}
		else
		{
			text1C.text = text1C.text + "<br>" + Main.User.login1C + "<br>" + AllTypes.getGroupText(Main.User.group, Main.User.subgroup);
		}
		text1C.text = Translate.getText("<b>Статус:</b><br>") + text1C.text;
		textStatus.text = Translate.getText("пользователь #") + Main.User.id;
		prizeCoins.text = Main.User.c_prize.ToString();
		prizeMoney.text = Main.User.m_prize.ToString();
		layoutContent.minWidth = content.GetComponent<RectTransform>().rect.width;
		// The reward list is rebuilt from the server reply, one UserReward prefab per entry, with
		// the scroll centred and the empty message shown for zero entries; request errors are
		// ignored.
		Queries.UserInfo(Main.User.id, delegate(JSONNode data)
		{
			Dictionary<int, UserPrizeDrop> reward = PrizeList.getReward(data);
			BaseUtils.RemoveAllChildren(rewardContent.transform);
			foreach (KeyValuePair<int, UserPrizeDrop> item in reward)
			{
				AssetManager.getPrefab("Objects/UserReward", rewardContent.transform).GetComponent<ShowReward>().init(item.Value);
			}
			rewardScroll.horizontalNormalizedPosition = 0.5f;
			noRewardMess.SetActive(reward.Count == 0);
		}, delegate
		{
		});
	}

	public override void onOk()
	{
		// When no user is logged in, OK does nothing and the window stays open.
		if (!Main.User.isLogined)
		{
			return;
		}
		// Students close without saving, since their name field is read-only.
		if (Main.User.isStudent)
		{
			onClose();
			return;
		}
		Dictionary<string, string> args = new Dictionary<string, string>();
		args.Add("id", Main.User.id.ToString());
		args.Add("name", username.text);
		// The fields are written into Main.User first, and "data" is sent only when the serialized
		// JSON differs from dataStr.
		if (Main.User.isEmployer)
		{
			Main.User.setDataKey("org", organization.text);
			Main.User.setDataKey("link", orgLink.text);
			Main.User.setDataKey("cont", orgContact.text);
			string newData = Main.User.dataJSON.ToString();
			if (Main.User.dataStr != newData)
			{
				args.Add("data", newData);
			}
		}
		// On success the user is updated, the window refreshed, ok_callback invoked and the window
		// closed; on failure only the OK button is enabled again.
		Queries.UserUpd(args, delegate(JSONNode data)
		{
			Main.User.update(data);
			Refresh();
			if (ok_callback != null)
			{
				ok_callback();
			}
			base.btn_ok.interactable = true;
			onClose();
			Main.Hud.Refresh();
		}, delegate
		{
			base.btn_ok.interactable = true;
		});
	}

	public void onOut()
	{
		WindowInfo.show(Translate.getText("Выход из приложения"), Translate.getText("Вы точно хотите сбросить авторизацию в приложении на этом устройстве ?"), "", Translate.getText("Да"), Translate.getText("Heт"), delegate(bool val)
		{
			if (val)
			{
				Main.User.reset();
				Main.User.clearPrefs();
				// The base onOk is called rather than this class's override, so no profile save is
				// sent while logging out.
				base.onOk();
				WindowLogin.show("", delegate
				{
					Main.Instance.dataLoader.loadUsers();
				});
			}
		});
	}

	public void onDelUser()
	{
		WindowInfo.show(Translate.getText("Удалить пользователя"), Translate.getText("При удалении все данные пользователя, сообщения и файлы будут удалены с сервера. \n Вы точно хотите удалить все данные пользователя?"), "", Translate.getText("Да"), Translate.getText("Heт"), delegate(bool val)
		{
			if (val)
			{
				// The local session is cleared and the login window opened only after the server
				// confirms the deletion.
				Queries.delUser(delegate
				{
					// The account is gone, so its push token is not cleared on the server
					// (needUpdate false).
					Main.User.reset(needUpdate: false);
					Main.User.clearPrefs();
					base.onOk();
					WindowLogin.show("", delegate
					{
						Main.Instance.dataLoader.loadUsers();
					});
				}, delegate
				{
					base.btn_ok.interactable = true;
				});
			}
		});
	}

	/// <summary>
	/// Runs every frame: with a premium item the remaining time is rewritten, and without one the
	/// premium text is hidden.
	/// </summary>
	private void Update()
	{
		if (Main.User.items.premiumItem != null)
		{
			textPremium.text = Translate.getText("Действует Премиум аккаунт :\n" + BaseUtils.DeltaTimeToString(Main.User.items.timePremium()));
		}
		else
		{
			textPremium.gameObject.SetActive(value: false);
		}
	}
}
