/*
 * Routes push-notification calls to the messaging helper chosen by Settings.MessType and stored on
 * Main.Instance. InitMessenger must run first, since it creates either the OneSignal or the
 * Firebase helper. The other methods call only the OneSignal helper, and do nothing while it is
 * null or when another messenger type is set.
 */
using System.Collections.Generic;
using Logic;

namespace Assets.Scripts.Push {
    public class PushNotification {
        public static void PauseNotification() {
            if (Settings.MessType == AllTypes.MESS_ONESIGNAL && Main.Instance.oneSignal != null) {
                Main.Instance.oneSignal.pauseNotification();
            }
        }

        public static void ActivateNotification() {
            if (Settings.MessType == AllTypes.MESS_ONESIGNAL && Main.Instance.oneSignal != null) {
                Main.Instance.oneSignal.activateNotification();
            }
        }
        /// <summary>
        /// Only one helper is created; the field for the other type is left untouched.
        /// </summary>
        public static void InitMessenger() {
            if(Settings.MessType == AllTypes.MESS_ONESIGNAL) {
                Main.Instance.oneSignal = new OneSignalUtility();
            } else if (Settings.MessType == AllTypes.MESS_FIREBASE) {
                Main.Instance.fireBase = new FireBaseUtility();
            }
        }

        /// <summary>
        /// The tags are passed unchanged to the OneSignal helper.
        /// </summary>
        public static void setGroup(Dictionary<string, string> tags) {
            if (Settings.MessType == AllTypes.MESS_ONESIGNAL && Main.Instance.oneSignal != null) {
                Main.Instance.oneSignal.setGroup(tags);
            }
        }

        public static void PushMessage(ChatData chat, string mess) {
            if (Settings.MessType == AllTypes.MESS_ONESIGNAL) {
                if (Main.Instance.oneSignal != null) {
                    Main.Instance.oneSignal.PushMessage(chat, mess);
                }
            } else if (Settings.MessType == AllTypes.MESS_FIREBASE) {


            }
        }

        public static void RemoveId() {
            if (Settings.MessType == AllTypes.MESS_ONESIGNAL) {
                if (Main.Instance.oneSignal != null) {
                    Main.Instance.oneSignal.removeId();
                }
            } else if (Settings.MessType == AllTypes.MESS_FIREBASE) {


            }
        }
    }
}
