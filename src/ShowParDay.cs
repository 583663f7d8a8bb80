/*
 * One cell of a chat's mark grid for a single user and par, or, through initHeader, the header
 * cell of a par column. init finds the user's ChatParUser entry and decides who may act on the
 * cell: chat admins get the caller's onClick, and the row's own user gets onCheck. It then wires
 * the mark input and draws the values and the colour. Edits go to the server through onSend or
 * onCheck. On success, Main.User.update takes the reply, the entry is looked up again if it was
 * missing, onChanged runs and the labels are redrawn. A ShowUserBall given through setParBall is
 * refreshed after each saved mark.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SimpleJSON;

using Base;

using Assets.Scripts.Logic;
using Logic;


public class ShowParDay : MonoBehaviour
{

	public TMP_Text text;
	public TMP_Text comment;
	public TMP_Text textTime;

	public TMP_InputField inputMark;

	public Button btnClick;

    public Button btnSort;

    public Button btnSet;

	public ButtonLongPress btnLongPress;

	public Image background;
	public Image backline;
    public Image imgWarning;
    public Image imgComment;

    public bool hideBall = false;
    public bool hideComment = false;

	/// <summary>
	/// This is the key into par.parUser. It is compared with AllUser.setCode(Main.User.code,
	/// Main.User.role) to recognise the current user's own row.
	/// </summary>
	public string ucode;
	public AllUser user;
	public ChatData chat;
	public ChatPar par;
	public ChatParUser paruser;
    ShowUserBall userball;

    Action<ShowParDay> onChanged;
	
	public void init(AllUser _user, ChatData _chat, ChatPar _par, Action<ShowParDay> onClick, Action<ShowParDay> _onChanged)
	{

		user = _user;
		ucode = user.code;
		chat = _chat;
		par = _par;
        onChanged = _onChanged;

		// The entry under the "s_" prefixed key is checked second, so when both keys exist it
		// replaces the plain one.
		if( par.parUser.ContainsKey( ucode))
		{
			paruser = par.parUser[ucode];
		}
        if (par.parUser.ContainsKey( "s_"+ucode))
        {
            paruser = par.parUser["s_"+ucode];
        }

        if (btnSet != null)
        {
            btnSet.gameObject.SetActive(false);
        }

        // The backline is turned on below only for the current user's own row; every other cell
        // starts without it.
        backline.enabled = false;

        // Chat admins get the caller's onClick on both tap and long press. Otherwise the row's own
        // user gets onCheck on tap, and any other viewer gets no new listener here.
        if (onClick != null && chat.userStatus(-1) == AllTypes.CHATUSER_ADMIN) {

            if( btnClick != null) {
                btnClick.onClick.RemoveAllListeners();
                btnClick.onClick.AddListener(() =>
                {
                    onClick(this);
                });
            }

            if( btnLongPress != null) {
                btnLongPress.onLongPress.RemoveAllListeners();
                btnLongPress.onLongPress.AddListener(() =>
                {
                    onClick(this);
                });
            }
        }
        else
        if(user.code == AllUser.setCode(Main.User.code, Main.User.role))
        {
            if (btnClick != null)
            {
                btnClick.onClick.RemoveAllListeners();
                btnClick.onClick.AddListener(() =>
                {
                    onCheck();
                });
            }
            backline.enabled = true;
        }

        if ( inputMark != null)
        {
            // At the end of an edit the mark is normalised. The onValueChanged listeners are
            // detached while the text is set, so onChangeVal does not run on that change, and are
            // attached again before the mark is sent.
            inputMark.onEndEdit.AddListener((string val)=>
            {
                val = BaseUtils.checkBall(val, true, true);
                inputMark.onValueChanged.RemoveAllListeners();
                inputMark.text = val;
                inputMark.onValueChanged.AddListener(onChangeVal);
                onSend(val, null);
            });
            inputMark.onValueChanged.AddListener( onChangeVal);
            inputMark.keyboardType = TouchScreenKeyboardType.DecimalPad;
        }

        updateText();

		setParColor();
		initSize();
    }

    void initSize()
    {
        // psz in the par's data is a width percentage. With psz 50, a cell 200 wide becomes 100
        // wide; a value of zero or below leaves the width unchanged.
        float psz = BaseUtils.toFloat(par.getDataKey("psz"));
        if (psz > 0)
        {
            RectTransform rect = this.gameObject.GetComponent<RectTransform>();
            if (rect != null)
            {
                rect.sizeDelta = new Vector2(rect.sizeDelta.x * psz/100.0f, rect.sizeDelta.y);
            }
        }
    }

    /// <summary>
    /// Each keystroke is filtered through BaseUtils.checkBall. The second flag is false on mobile
    /// builds and true otherwise; the third flag is false here and true only at the end of an edit.
    /// </summary>
    void onChangeVal( string val)
    {
        if( Main.BUILD_MOBILE)
        {
            inputMark.text = BaseUtils.checkBall(val, false, false);
        }
        else
        {
            inputMark.text = BaseUtils.checkBall(val, true, false);
        }
    }

    public void setParBall( ShowUserBall _userball)
    {
        userball = _userball;
    }

	/// <summary>
	/// In header mode the sort and set buttons, the caption and the background describe the par
	/// itself rather than one user's entry.
	/// </summary>
	public void initHeader(ChatData _chat, ChatPar _par, Action<ChatPar> onClick, Action<ShowParDay> onSort, Action<ShowParDay> onSet){
		chat = _chat;
		par = _par;

        if (btnSort != null)
        {
            btnSort.onClick.RemoveAllListeners();
            btnSort.onClick.AddListener(() =>
            {
                onSort( this);
            });
            btnSort.gameObject.SetActive( onSort != null);
        }
        
        if (btnSet != null)
        {
            btnSet.onClick.RemoveAllListeners();
            btnSet.onClick.AddListener(() =>
            {
                if (onSet != null)
                {
                    onSet(this);
                }
            });
            // The set button appears only for a chat admin, only when onSet is given, and only for
            // a ball par whose type is in TYPE_CONTROL_PAR.
            btnSet.gameObject.SetActive(chat.userStatus() == AllTypes.CHATUSER_ADMIN && onSet != null && _par.isBallPar && AllTypes.TYPE_CONTROL_PAR.Contains(_par.type));
        }

        if( _par.isBallPar)
		{
            text.text = AllTypes.TYPE_PAR[_par.type];
			textTime.gameObject.SetActive( false);

			if( background != null)
			{
                // The background gets the warning colour when chktime is 0 or when balltime is
                // later than chktime. For example, balltime 120 with chktime 100 warns, while
                // balltime 90 does not.
                if (par.chktime == 0)
                {
                    background.color = Main.Instance.allTypes.WarningBallColor;
                }
                else
                if (par.balltime > par.chktime)
                {
                    background.color = Main.Instance.allTypes.WarningBallColor;
                }
                else
                {
                    background.color = Main.Instance.allTypes.NormalBallColor;
                }
			}

		}
		else
		{
			// A non-ball par shows its time as day.month above hour:minute, and its message as the
			// caption.
			textTime.text = BaseUtils.TimeToString( par.time, "dd.MM\nHH:mm");
			text.text = par.mess;
		}

		if( onClick != null)
		{
			btnClick.onClick.RemoveAllListeners();
			btnClick.onClick.AddListener(()=>
			{
				onClick( par);
			});
		}

        initSize();
    }

    void setParColor()
    {
        if (background != null)
        {
            Color color = Color.white;

            // The warning check applies only to a ball par that has an entry. A ball par with no
            // entry falls through to the else branch and gets the status colour at 0.8 alpha.
            if (par.isBallPar && paruser != null)
            {
                if (paruser.time > par.chktime)
                {
                    color = Main.Instance.allTypes.WarningBallColor;
                }
            }
            else
            {
                if (par.status == AllTypes.STATUS_ON)
                {
                    color = AllTypes.getColorTypePar(par.type);
                    color.a = 0.8f;
                }
                else
                {
                    color = Main.Instance.allTypes.DefaultParColor;
                    color.a = 0.8f;
                }
            }
            background.color = color;
        }
    }

    public void onCheck()
	{

		// onCheck applies only to non-ball pars; ball pars are changed through the mark input and
		// onSend.
		if(par.isBallPar){
			return;
		}

        Queries.editParUser( chat.id, par.id.ToString(), (JSONNode data) =>
        {
            Main.User.update(data);
            // Only the plain ucode key is looked up here, not the "s_" key that init also checks.
            if ( paruser == null && par.parUser.ContainsKey( ucode)) {
                paruser = par.parUser[ucode];
            }
            if( onChanged != null) {
                onChanged(this);
            }
            updateText();
        }, ( string data)=>
        {
		});
	}

	/// <summary>
	/// marker is the mark to store, and a null comment means the stored comment is neither compared
	/// nor sent. Inside this method the comment parameter hides the comment label field.
	/// </summary>
	public void onSend( string marker, string comment)
	{
        // The device check comes before everything else. On a device that is not authorised,
        // needAuthDevice is set whichever button is pressed, and the settings window opens only on
        // the confirm button.
        if (!Main.User.isAuthDevice)
        {
            WindowInfo.show("Внимание", "В целях безопасности необходимо авторизировать данное устройство", "Зайдите в настройки пользователя и нажмите 'Подключить устройство'", "Подключить", "Закрыть", (bool state) =>
            {
                Main.User.needAuthDevice = true;
                if (state)
                {
                    CommonWindow.CloseAllWindows();
                    WindowUserSett.show(null, "WindowUserSett");
                }
            }, "WindowInfoFull", "", "");
            return;
        }

		if (chat == null) {
			return;
		}

		if (par == null) {
			return;
		}

		Dictionary<string, string> fields = new Dictionary<string, string>();

		// The request is skipped when nothing has changed. With a stored mark of 5, marker 5 and a
		// null comment, the method returns without a call; when a comment is given, it must match
		// too.
		if( paruser != null)
		{
			if( comment == null)
			{
				if( paruser.ucode == ucode && paruser.ball == marker)
				{
					return;
				}
			}
			else
			{
				if( paruser.ucode == ucode && paruser.ball == marker && paruser.comment == comment)
				{
					return;
				}
			}
		}

		if( paruser != null)
		{
			fields.Add( "id", paruser.id.ToString());
		}
		fields.Add( "par", par.id.ToString());
		fields.Add( "ucode", ucode);
		fields.Add( "ball", marker);

		if( comment != null)
		{
			fields.Add( "comment", comment);
		}

        Queries.editParData(chat.id, par.id.ToString(), fields, (JSONNode data) =>
        {
            Main.User.update(data);
            if ( paruser == null && par.parUser.ContainsKey( ucode)) {
                paruser = par.parUser[ucode];
            }
            if( onChanged != null) {
                onChanged(this);
            }
            updateText();
            if( userball != null)
            {
                userball.setPar(par);
            }
        }, ( string data)=>
        {
            // Not saved: the input shows the stored mark again and the user is told.
            if (inputMark != null) inputMark.text = paruser != null ? paruser.ball : "";
            WindowInfo.showInfo("Ошибка", "Оценка не сохранена\n" + data, "Ok");
		});
	}

	/// <summary>
	/// Redraws the cell from paruser, or clears it when there is no entry.
	/// </summary>
	void updateText()
	{
		if( paruser != null)
		{

			if( inputMark != null)
			{
				inputMark.text = paruser.ball;
			}

			if( text != null)
			{
                // A ball par's mark is shown only to the row's own user, to a user with isPrepod
                // set, or to a chat admin; everyone else sees a dash. A non-ball par always shows
                // the mark.
                if ( par.isBallPar && (paruser.ucode == AllUser.setCode(Main.User.code, Main.User.role) || Main.User.isPrepod || chat.userStatus() == AllTypes.CHATUSER_ADMIN))
                {
                    text.text = paruser.ball;
                }
                else
                if ( !par.isBallPar)
                {
                    text.text = paruser.ball;
                }
                else
                {
                    text.text = "-";
                }
			}

            if (comment != null)
			{
				comment.text = paruser.comment;
			}

			// An empty mark always hides the text label, but hides the input only when hideBall is
			// set. A non-empty mark shows both.
			if( BaseUtils.isStringEmpty(paruser.ball))
			{
                if (hideBall && inputMark != null)
                {
                    inputMark.gameObject.SetActive(false);
                }
                if (text != null)
                {
                    text.gameObject.SetActive(false);
                }
			}
			else
			{
                if (inputMark != null)
                {
                    inputMark.gameObject.SetActive(true);
                }
                if (text != null)
                {
                    text.gameObject.SetActive(true);
                }
			}

			// An empty comment hides the comment icon, and hides the comment label only when
			// hideComment is set.
			if( BaseUtils.isStringEmpty(paruser.comment))
			{
                if (imgComment != null)
                {
                    imgComment.gameObject.SetActive(false);
                }
                if (hideComment)
                {
                    if (comment != null)
                    {
                        comment.gameObject.SetActive(false);
                    }
                }
			}
			else
			{
                if (imgComment != null)
                {
                    imgComment.gameObject.SetActive(true);
                }
                if (comment != null)
                {
                    comment.gameObject.SetActive(true);
                }
            }

            if (imgWarning != null)
            {
                // This uses the same rule as setParColor: a ball par whose entry time is later
                // than chktime.
                if (par.isBallPar && paruser.time > par.chktime)
                {
                    imgWarning.gameObject.SetActive(true);
                }
                else
                {
                    imgWarning.gameObject.SetActive(false);
                }
            }
        }
        else
		{
			if( inputMark != null)
			{
				inputMark.text = "";
			}

			if( text != null)
			{
				text.text = "";
			}

            if (comment != null)
			{
				comment.text = "";
			}

            if (imgComment != null)
            {
                imgComment.gameObject.SetActive(false);
            }
            if (imgWarning != null)
            {
                imgWarning.gameObject.SetActive(false);
            }

            if (hideComment && comment != null)
            {
                comment.gameObject.SetActive(false);
            }
        }
    }
}
