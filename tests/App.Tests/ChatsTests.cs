/*
 * End-to-end tests of the chat screens: each test starts a fresh AppRun, acts as a person through
 * Player commands, and sends other users' actions straight to the server through AppRun.request.
 * Results are checked twice, in the printed UI tree via see and show, and in the server's tables
 * via rows and status. Messages from other users reach the app only through its own polling, so
 * those waits get 20 seconds instead of the default 10. Several helpers chain together: openChat
 * logs in, opens the list and waits for idle, so later reads of the database see finished
 * requests.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine.UI;
using Xunit;

namespace App.Tests
{
    // Chats and messages. Seed: chat 1 "Программирование" (discipline of 1-ИС), chat 2 CH with two
    // messages; the teacher (user 2) is the admin of both, the student (user 3, row 4 of chat 2) a member.
    public class ChatsTests
    {
        const string T = "teacher@college.test", S = "student@college.test", CH = "Кураторский час 1-ИС";

        /// <summary>
        /// Builds the JSON text that goes in a request's "mess" field, e.g. mess("A", "hi") gives
        /// {"name":"A","mess":"hi"}.
        /// </summary>
        static string mess(string name, string text) { return new JsonObject { ["name"] = name, ["mess"] = text }.ToJsonString(); }

        /// <summary>
        /// The lock matches AppRun.chat's lock on the database. ToList materializes the rows while
        /// the lock is held, so callers can index and query them afterwards.
        /// </summary>
        static List<JsonObject> rows(AppRun app, string table) { lock (app.db) return app.db.rows(table).ToList(); }
        /// <summary>
        /// Finds the row by its "id" field, not by position. First throws if no row has that id,
        /// which fails the test.
        /// </summary>
        static int status(AppRun app, string table, int id) { return (int)rows(app, table).First(r => (int)r["id"] == id)["status"]; }

        /// <summary>
        /// Waits for the heading "Беседа : name" so the chat is really open. The final idle lets
        /// the requests started by opening, such as marking messages read, finish before the test
        /// reads the tables.
        /// </summary>
        static void openChat(AppRun app, string email, string name)
        {
            app.login(email, email.Split('@')[0] + "1");
            app.act("click MainPanel/btnChats");
            // row returns the path of the list row whose chatName matches, and the click goes to
            // that row's btnClick child.
            app.act("click " + app.row("chatName \"" + name + "\"") + "/btnClick");
            app.see("MessPanel/chatMenu/chatName \"Беседа : " + name + "\"");
            app.idle();
        }

        /// <summary>
        /// Leaves the app on the chats list as the other user, so a test can check what a second
        /// member sees of the first one's changes.
        /// </summary>
        static void relogin(AppRun app, string email)
        {
            app.logOut();
            app.login(email, email.Split('@')[0] + "1");
            app.act("click MainPanel/btnChats");
        }

        [Fact]
        public void ChatsAreListedByCategoryWithTheirUnreadCount()
        {
            using (var app = new AppRun())
            {
                // Created from another device, so the app learns of these chats only when it loads
                // lists after login. The category decides the panel each chat appears in: evnt
                // under events, vacn under vacancies.
                app.request("admin@college.test", "addchat", "params", "{\"name\":\"День открытых дверей\",\"category\":\"evnt\",\"status\":\"2\",\"group\":\"*\"}");
                app.request("employer@college.test", "addchat", "params", "{\"name\":\"Стажёр-программист\",\"category\":\"vacn\",\"status\":\"2\"}");
                app.login(S, "student1");
                app.act("click MainPanel/btnDisc");
                // The discipline chat is listed under disciplines, and the curator chat must not
                // appear there.
                Assert.DoesNotContain("Кураторский", app.see("ChatsList/Chat/chatName \"Программирование\""));
                app.acts("click hud/btnMain", "click MainPanel/btnEvents");
                app.see("EventsPanel/ChatsList/ChatEvent/chatName \"День открытых дверей\"");
                app.acts("click hud/btnMain", "click MainPanel/btnVacancy");
                app.see("VacancyPanel/ChatsList/ChatVacancy/chatName \"Стажёр-программист\"");
                app.acts("click hud/btnMain", "click MainPanel/btnChats");
                // The general chats list, in turn, shows the curator chat with its last seeded
                // message but not the discipline chat.
                Assert.DoesNotContain("Программирование", app.see("ChatsList/Chat/lastMess \"Петров Пётр Петрович: Спасибо, буду\""));
                app.request(T, "sendchat", "chat", "2", "mess", mess("Иванов Иван Иванович", "Перенесём на 11:00"));
                // The teacher's message arrives only on the app's poll, hence the longer wait.
                // Each new message raises the unread count by one: 1 here, then 2 after the next
                // send.
                app.see("ChatsList/Chat/newMessCnt \"1\"", 20);
                app.see("ChatsList/Chat/lastMess \"Иванов Иван Иванович: Перенесём на 11:00\"");
                app.request(T, "sendchat", "chat", "2", "mess", mess("Иванов Иван Иванович", "Аудитория 305"));
                app.see("ChatsList/Chat/newMessCnt \"2\"", 20);
            }
        }

        [Fact]
        public void SearchListsTheChatsWhoseNamesMatchAndOpensOne()
        {
            using (var app = new AppRun())
            {
                app.login(S, "student1");
                app.acts("click MainPanel/btnChats", "type ChatsPanel/searchField ПРОГ");
                // Read once, without waiting. The query ПРОГ is expected to list no ChatSelect
                // row, while "час" must list CH, whose name contains it.
                Assert.DoesNotContain("searchContainer/content/ChatSelect", app.show());
                app.act("type ChatsPanel/searchField час");
                app.see("searchContainer/content/ChatSelect/chatName \"" + CH + "\"");
                app.act("click searchContainer/content/ChatSelect/btnClick");
                // Opening a chat from a search result must show the student's own seeded reply as
                // one of their own messages.
                app.see("MessPanel/ChatsText/ChatMessMy/messText \"Спасибо, буду\"");
            }
        }

        [Fact]
        public void OpeningAChatShowsItsMessagesInOrderAndMarksThemRead()
        {
            using (var app = new AppRun())
            {
                openChat(app, S, CH);
                var shown = app.see("ChatsText/ChatMess/messName \"Иванов Иван Иванович\"");
                Assert.Contains("ChatsText/ChatMessMy/messTime \"01.01.2026 09:10\"", shown);
                // The earlier seeded message must print above the later one.
                Assert.True(shown.IndexOf("Классный час завтра в 10:00") < shown.IndexOf("Спасибо, буду"), shown);
                // Index 3 is the student's row in chat 2. Its read time must rise past the seeded
                // value once the chat has been opened.
                Assert.True((long)rows(app, "chatusers")[3]["tm"] > 1767258600);
            }
        }

        [Fact]
        public void AMemberSeesOnlyTheTabsTheirRoleAllows()
        {
            using (var app = new AppRun())
            {
                // The teacher first adds user 6 to chat 2. The logged-in member must then get the
                // chat's task tab and the hud tasks button, but no content button.
                app.request(T, "addchatuser", "chat", "2", "user", "6");
                openChat(app, "employer@college.test", CH);
                var shown = app.see("MessPanel/chatMenu/btnTask [button]");
                Assert.Contains("hud/btnTasks [button]", shown);
                Assert.DoesNotContain("btnContent", shown);
            }
        }

        [Fact]
        public void AMessageWithEmojiIsSentEditedAndSeenByTheOtherMember()
        {
            using (var app = new AppRun())
            {
                openChat(app, S, CH);
                // The typed ":)" stays text in the input, and emoji button 1 appends <sprite=0>.
                app.acts("type MessPanel/messText Буду вовремя :)", "click EmojiPanel/EmojiButton[1]/btnEmoji");
                app.see("MessPanel/messText [input] \"Буду вовремя :)<sprite=0>\"");
                app.act("click MessPanel/btnSend");
                // After sending, the row shows ":)" turned into <sprite=4>: "Буду вовремя
                // :)<sprite=0>" becomes "Буду вовремя <sprite=4><sprite=0>". Edit puts that text
                // back in the input.
                app.act("click " + app.row("messText \"Буду вовремя <sprite=4><sprite=0>\"") + "/btnEdit");
                app.see("MessPanel/messText [input] \"Буду вовремя <sprite=4><sprite=0>\"");
                app.acts("type MessPanel/messText Буду к 10:00", "click MessPanel/btnSend");
                app.see("ChatMessMy[1]/messText \"Буду к 10:00\"");
                // Sending after an edit must replace the message, not add one: two seeded messages
                // plus one sent gives 3 in chat 2.
                Assert.Equal(3, rows(app, "chatstext").Count(m => (int?)m["chat"] == 2));
                relogin(app, T);
                // The other member sees the edited text as the chat's last message, under the
                // sender's full name.
                app.see("Chat/lastMess \"Петров Пётр Петрович: Буду к 10:00\"");
            }
        }

        [Fact]
        public void APictureIsSentThroughTheFileDialogAndViewedFullScreen()
        {
            // A unique temp file, so runs do not collide. It is deleted after the using block.
            var file = Path.Combine(Path.GetTempPath(), "chat-" + System.Guid.NewGuid().ToString("N") + ".png");
            var bytes = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3 };
            File.WriteAllBytes(file, bytes);
            using (var app = new AppRun())
            {
                openChat(app, T, CH);
                // The Player's file command supplies the path the file dialog returns, so the
                // media button picks this file without a real dialog.
                app.acts("file " + file, "click MessPanel/btnMedia", "click MessPanel/btnSend");
                app.see("ChatsText/ChatMessMyMedia/media/btnClick [button]");
                app.act("click ChatMessMyMedia/media/btnClick");
                app.see("WindowViewMedia/imageContainer/media/image/btnClick [button]");
                var image = app.player.find("WindowViewMedia/imageContainer/media/image").GetComponent<Image>();
                // The full-screen sprite loads after the window opens, so its content is checked
                // only once it is set. It must encode back to exactly the bytes written to the
                // file.
                Assert.True(app.until(() => image.sprite != null), app.show());
                Assert.Equal(bytes, image.sprite.texture.EncodeToPNG());
                // Single demands exactly one media row, so the upload must be stored once. The
                // message then refers to it by id, as a string inside its JSON.
                var media = rows(app, "media").Single();
                Assert.Equal("img", (string)media["type"]);
                Assert.Contains("\"media\":\"" + media["id"] + "\"", (string)rows(app, "chatstext").Last()["mess"]);
                app.act("click WindowViewMedia/btn_close");
                // Closing the viewer returns to the chat, where the message's media row now shows
                // its image.
                app.see("ChatsText/ChatMessMyMedia/media/image/btnClick [button]");
            }
            File.Delete(file);
        }

        [Fact]
        public void APersonalChatStartsFromAProfileAndReachesTheReceiverOnThePoll()
        {
            using (var app = new AppRun())
            {
                openChat(app, S, CH);
                app.act("click MessPanel/btnChatUsers");
                // As a plain member, the student gets no add-member button and no menu on the
                // admin's row.
                var shown = app.see("WindowChatUsers/userScroll/ChatUser[1]/UserName \"Иванов Иван Иванович\"");
                Assert.DoesNotContain("btnAddUser", shown);
                Assert.DoesNotContain("ChatUser[1]/onMenu [button]", shown);
                app.acts("click ChatUser[1]/onSelect", "click WindowUserInfo/btnSend");
                app.see("MessPanel/chatMenu/chatName \"Личная беседа : Иванов Иван Иванович\"");
                app.acts("type MessPanel/messText Здравствуйте, Иван Иванович", "click MessPanel/btnSend");
                app.see("ChatMessMy/messText \"Здравствуйте, Иван Иванович\"");
                // The personal message is stored with uid2 set to the receiver, user 2, the
                // teacher.
                Assert.Equal(2, (int)rows(app, "chatstext").Last()["uid2"]);
                relogin(app, T);
                app.see("ChatPersonal/lastMess \"Здравствуйте, Иван Иванович\"");
                // The guest writes to the teacher from another device. It reaches the teacher's
                // app only on the poll, as a new-message pop-up, and the chats list then gains a
                // chat named after the guest.
                app.request("guest@college.test", "sendpers", "uid2", "2", "mess", mess("Гость Гостевой", "Можно вопрос?"));
                app.see("WindowNewMess/messContainer/ChatMess/messText \"Можно вопрос?\"", 20);
                app.acts("click hud/btnMain", "click MainPanel/btnChats");
                app.see("/chatName \"Гость Гостевой\"");
            }
        }

        [Fact]
        public void TheNewMessagePopUpOpensItsChat()
        {
            using (var app = new AppRun())
            {
                app.login(S, "student1");
                app.request(T, "sendchat", "chat", "1", "mess", mess("Иванов Иван Иванович", "Контрольная в пятницу"));
                // The pop-up names the chat the message belongs to, here chat 1, the discipline
                // chat.
                app.see("WindowNewMess/messContainer/ChatMess/chatName \"Программирование\"", 20);
                app.act("click WindowNewMess/messContainer/ChatMess/btnClick");
                app.see("MessPanel/chatMenu/chatName \"Беседа : Программирование\"");
                app.see("ChatsText/ChatMess/messText \"Контрольная в пятницу\"");
                // Opening the chat from the pop-up must also close the pop-up.
                Assert.DoesNotContain("WindowNewMess", app.show());
            }
        }

        [Fact]
        public void ATeacherCreatesAChatForAGroupThenEditsItsSettingsLogoAndGroups()
        {
            using (var app = new AppRun())
            {
                app.login(T, "teacher1");
                app.acts("click MainPanel/btnChats", "click ChatsPanel/btnAddChat", "type WindowEditChat/name Проектная группа",
                    "type WindowEditChat/desc Курсовые проекты", "click WindowEditChat/btnAddGroup");
                // The group is chosen in a second window. Its name is shown back in the edit
                // window before saving.
                app.acts("click " + app.row("Name \"1-ИС\"") + "/onSelect", "click WindowChatGroups/btn_ok");
                app.see("WindowEditChat/listGroup \"1-ИС\"");
                app.act("click WindowEditChat/btn_ok");
                app.acts("click " + app.row("chatName \"Проектная группа\"") + "/btnClick", "click MessPanel/chatMenu/btnSett");
                // The new chat is #3, after the two seeded chats, and its creator is its
                // administrator.
                app.see("WindowEditChat/txtStatus \"в этой беседе (#3) ваш статус Администратор\"");
                app.acts("type WindowEditChat/desc Курсовые проекты 1 и 2 курса", "click WindowEditChat/btnImage");
                app.see("WindowGetImage/imgList/7/btnClick");
                app.acts("click WindowGetImage/imgList/7/btnClick", "click WindowEditChat/btnAddGroup");
                app.acts("click " + app.row("Name \"2-ПР\"") + "/onSelect", "click WindowChatGroups/btn_ok");
                // A second group is appended to the list shown, separated by a comma.
                app.see("WindowEditChat/listGroup \"1-ИС, 2-ПР\"");
                app.acts("select WindowEditChat/chatStatus 3", "click WindowEditChat/toggleMess/btnToggle", "click WindowEditChat/btn_ok");
                // Saving closes the window only after the server replies. idle then waits out any
                // remaining requests before the tables are read.
                Assert.True(app.until(() => !app.show().Contains("WindowEditChat")), app.show());
                app.idle();
                var chat = rows(app, "chats").Last();
                // The stored groups are joined with '#', e.g. "1-ИС#2-ПР". After option 3 is
                // selected in chatStatus, the stored status is expected to be 2.
                Assert.Equal(new object[] { 3, "Курсовые проекты 1 и 2 курса", 7, "1-ИС#2-ПР", 2 }, new object[] { (int)chat["id"], (string)chat["desc"], (int)chat["img"], (string)chat["group"], (int)chat["status"] });
                var me = rows(app, "chatusers").Last();
                // The creator's member row has status 100, message notifications on and task
                // notifications off.
                Assert.True((int)me["user"] == 2 && (int)me["status"] == 100 && (int)me["mess"] == 1 && (int)me["mtask"] == 0);
            }
        }

        [Fact]
        public void AnAdminCreatesAnEventWithItsPanelSizes()
        {
            using (var app = new AppRun())
            {
                app.login("admin@college.test", "admin1");
                app.acts("click MainPanel/btnEvents", "click EventsPanel/btnAddChat", "type WindowEditChat/name День открытых дверей",
                    "type WindowEditChat/contSize 300", "type WindowEditChat/taskSize 200", "click WindowEditChat/btn_ok");
                app.acts("click ChatEvent/btnClick", "click ContentEventPanel/chatMenu/btnSett");
                // Panel sizes typed at creation must come back unchanged when the event's settings
                // are reopened.
                Assert.Contains("WindowEditChat/taskSize [input] \"200\"", app.see("WindowEditChat/contSize [input] \"300\""));
            }
        }

        [Fact]
        public void AMemberChangesOnlyTheirOwnNotifications()
        {
            using (var app = new AppRun())
            {
                openChat(app, S, CH);
                app.act("click MessPanel/chatMenu/btnSett");
                var shown = app.see("WindowEditChat/txtStatus \"в этой беседе (#2) ваш статус Студент\"");
                Assert.Contains("WindowEditChat/txtChatStatus \"Статус : Активен с регистрацией\"", shown);
                // A member's settings show their own role and the chat's status but no delete
                // button.
                Assert.DoesNotContain("btnDelete", shown);
                app.acts("click WindowEditChat/toggleMess/btnToggle", "click WindowEditChat/toggleMessTask/btnToggle", "click WindowEditChat/btn_ok");
                // Saving is asynchronous, so the test waits for the member row's mess flag to
                // reach 0 before checking mtask.
                Assert.True(app.until(() => (int)rows(app, "chatusers")[3]["mess"] == 0), app.show());
                Assert.Equal(0, (int)rows(app, "chatusers")[3]["mtask"]);
                // Index 1 is chat 2. Its description must stay as seeded, because a member's save
                // changes only their own notifications.
                Assert.Equal("Беседа группы 1-ИС", (string)rows(app, "chats")[1]["desc"]);
            }
        }

        [Fact]
        public void AChatAdminAddsAMemberAndAGroupChangesARoleAndRemovesAMember()
        {
            using (var app = new AppRun())
            {
                openChat(app, T, CH);
                app.act("click MessPanel/btnChatUsers");
                var shown = app.see("ChatUser[1]/UserStatus \"Администратор\"");
                Assert.Contains("ChatUser[2]/UserName \"Петров Пётр Петрович\"", shown);
                Assert.Contains("ChatUserInactive[1]/UserName \"Сидорова Анна Сергеевна\"", shown);
                app.act("click WindowChatUsers/btnAddUser");
                app.see("WindowFindUser/searchField [input]");
                app.acts("type WindowFindUser/searchField Гость", "click WindowFindUser/userScroll/GlobalUserFind/onSelect");
                Assert.True(app.until(() => !app.show().Contains("WindowFindUser")), app.show());
                var guest = app.row("UserName \"Гость Гостевой\"");
                app.acts("click " + guest + "/onMenu", "click " + guest + "/onSetGuest");
                app.see(guest + "/UserStatus \"Гость\"");
                var student = app.row("UserName \"Петров Пётр Петрович\"");
                // Cancelling the confirmation must leave the member in place; only the second
                // attempt, confirmed, removes them.
                app.acts("click " + student + "/onMenu", "click " + student + "/onDelete", "click WindowInfo/btn_cancel");
                app.acts("click " + student + "/onMenu", "click " + student + "/onDelete", "click WindowInfo/btn_ok");
                Assert.True(app.until(() => !app.show().Contains("UserName \"Петров")), app.show());
                // Member rows of chat 2 in table order: the admin at 100, the removed student at
                // -1, the added guest at 50.
                Assert.Equal(new[] { 100, -1, 50 }, rows(app, "chatusers").Where(u => (int)u["chat"] == 2).Select(u => (int)u["status"]));
                app.acts("click WindowChatUsers/btn_close", "click MessPanel/chatMenu/btnSett", "click WindowEditChat/btnAddUsers");
                app.see("WindowEditChat/cntUsers \"Активных участников : 3\"");
                // Adding the chat's users from settings is expected to bring row 4, the removed
                // student, back at status 30, with three active members shown.
                Assert.Equal(30, status(app, "chatusers", 4));
            }
        }

        [Fact]
        public void AChatAdminClearsMessagesRemovesStudentsAndDeletesTheChatEachAfterConfirming()
        {
            using (var app = new AppRun())
            {
                openChat(app, T, CH);
                app.acts("click MessPanel/chatMenu/btnSett", "click WindowEditChat/btnClearChat");
                app.see("WindowInfo/header \"Удалить сообщения\"");
                app.act("click WindowInfo/btn_ok");
                // The check runs over the whole message table, so it relies on the cleared chat
                // holding the only messages.
                Assert.True(app.until(() => !rows(app, "chatstext").Any()), app.show());
                app.acts("click MessPanel/chatMenu/btnSett", "click WindowEditChat/btnClearStudent", "click WindowInfo/btn_ok");
                Assert.True(app.until(() => status(app, "chatusers", 4) == -1), app.show());
                app.idle();
                app.act("click MessPanel/chatMenu/btnSett");
                app.see("WindowEditChat/cntUsers \"Активных участников : 1\"");
                app.act("click WindowEditChat/btnExitChat");
                // Exiting as the only remaining admin raises a warning first.
                app.see("WindowInfo/text \"Беседа\\n Если вы выйдите, то не будет администратора\"");
                app.acts("click WindowInfo/btn_ok", "click WindowEditChat/btnDelete");
                app.see("WindowInfo/header \"Выход из беседы\"");
                app.act("click WindowInfo/btn_ok");
                Assert.True(app.until(() => !app.show().Contains("Кураторский")), app.show());
                // Deleting marks the chat's row -1, and the chat vanishes from the list.
                Assert.Equal(-1, status(app, "chats", 2));
            }
        }

        [Fact]
        public void AStudentLeavesAChatFromItsMemberList()
        {
            using (var app = new AppRun())
            {
                openChat(app, S, CH);
                app.act("click MessPanel/btnChatUsers");
                var me = app.row("UserName \"Петров Пётр Петрович\"");
                app.acts("click " + me + "/onMenu", "click " + me + "/onDelete");
                // A student removing their own row gets a leave prompt instead of a delete prompt.
                app.see("WindowInfo/header \"Покинуть чат\"");
                app.act("click WindowInfo/btn_ok");
                Assert.True(app.until(() => !app.show().Contains("Кураторский")), app.show());
                // Leaving marks only the student's row -1; the chat itself keeps status 1.
                Assert.Equal(new[] { -1, 1 }, new[] { status(app, "chatusers", 4), status(app, "chats", 2) });
            }
        }
    }
}
