/*
 * Shows one timetable entry row and its buttons. init binds the buttons, looks up the discussion
 * chat for the entry's name and groups, and calls update. update fills the labels, tints the
 * background by entry type and decides which buttons are visible. onClick either opens the
 * calendar editor for the user's own calendar entries or opens the linked chat in the HUD.
 * onAddClick lets a user with isPrepod create that chat and then refreshes the row.
 */
using Assets.Scripts.Logic;
using Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Show.Object {
    class ShowShedulePar : MonoBehaviour {
        private ShedulePar par;
        public Button btnClick, btnEdit, btnAdd;
        public Image back;
        public TMP_Text parName, prepName, parTime, parType, parRoom, parGroup;
        private ChatData curChat;

        public void init(ShedulePar _par) {
            par = _par;
            // Listeners are removed before adding, so calling init again on the same row does not
            // stack handlers; btnEdit shares onClick with btnClick.
            btnClick.onClick.RemoveAllListeners();
            btnClick.onClick.AddListener(onClick);
            btnAdd.onClick.RemoveAllListeners();
            btnAdd.onClick.AddListener(onAddClick);
            btnEdit.onClick.RemoveAllListeners();
            btnEdit.onClick.AddListener(onClick);
            curChat = Main.User.chats.getChatByName(par.name, par.onlyGroupList);
            update();
        }

        private void update() {
            if (parName != null) {
                parName.text = par.name;
            }
            if (prepName != null) {
                prepName.text = AllUser.getName(AllUser.setCode(par.prep, AllTypes.ROLE_PREPOD));
            }
            if (parTime != null) {
                parTime.text = par.time;
            }
            if (parType != null) {
                parType.text = par.partype;
            }
            if (parRoom != null) {
                parRoom.text = par.room;
            }
            // The background colour comes from the entry type, then its alpha is set through
            // getAlphaTheme with 0.3.
            back.color = AllTypes.getColorPar(par.partype);
            back.color = AllTypes.getAlphaTheme(back.color, 0.3f);
            // Calendar entries take prep, type and room from calData and list fullGroupList. Only
            // their owner (calData.uid equal to the user id) sees the edit button; for anyone else
            // all three buttons are hidden.
            if (par.isCalendar()) {
                if (prepName != null) {
                    prepName.text = par.calData.prep;
                }
                if (parType != null) {
                    parType.text = par.calData.type;
                }
                if (parRoom != null) {
                    parRoom.text = par.calData.room;
                }
                if (parGroup != null) {
                    parGroup.text = ChatData.groupText(par.fullGroupList, ", ", false);
                }

                if (par.calData.uid == Main.User.id) {
                    btnEdit?.gameObject.SetActive(true);
                    btnClick.gameObject.SetActive(false);
                    btnAdd.gameObject.SetActive(false);
                } else {
                    btnEdit?.gameObject.SetActive(false);
                    btnClick.gameObject.SetActive(false);
                    btnAdd.gameObject.SetActive(false);
                }
            } else {
                if (parGroup != null) {
                    // "#" separators are shown as commas, e.g. "A#B" becomes "A,B".
                    parGroup.text = par.group.Replace("#", ",");
                }
                // Regular entries show the open button when a chat was found, and the add button
                // only when none exists and the user isPrepod.
                btnClick.gameObject.SetActive(curChat != null);
                btnEdit?.gameObject.SetActive(false);
                btnAdd.gameObject.SetActive(curChat == null && Main.User.isPrepod);
            }
        }

        private void onClick() {
            if (par.isCalendar()) {
                if (par.calData.uid == Main.User.id) {
                    WindowEditCalendar.show(par.calData, par.calData.date, new System.Action(update));
                }
            } else {
                if (curChat != null) {
                    // The HUD is cleared and set to the chat panel and discussion category before
                    // onShowChats and onChatClick run.
                    Main.Hud.onClearChats();
                    Main.Hud.curTypeRight = AllTypes.CHAT_PANEL_CONTENT;
                    Main.Hud.CurCategoryChats = AllTypes.CATEGORY_CHAT_DISC;
                    Main.Hud.onShowChats(true, false);
                    Main.Hud.onChatClick(curChat, null);
                }
            }
        }

        private void onAddClick() {
            if(curChat == null && Main.User.isPrepod) {
                ChatDataBlank ch = new ChatDataBlank();
                ch.name = par.name;
                ch.group = par.group;
                ch.category = AllTypes.CATEGORY_CHAT_DISC;
                // After the chat is created the row looks it up again, this time with
                // fullGroupList, and calls update so the buttons reflect the result.
                Chats.AddChat(ch.category, ch, () => {
                    curChat = Main.User.chats.getChatByName(par.name, par.fullGroupList);
                    update();
                });
            }
        }
    }
}
