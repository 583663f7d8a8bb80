/*
 * Holds one user's profile and keeps a static registry of such users in Main.User.globalUsers,
 * filled either from server JSON or from a local file of "#"-joined strings. Both update paths
 * copy the fields they receive, then look up the matching Main.User.allUsers entry by
 * AllUser.setCode(code, role), point that entry at this object and take group and subgroup from
 * it. toStr and the string form of update mirror each other, so saveAllUsers and loadFromFile
 * round-trip the same eight fields. Group and subgroup are not saved and come back only through
 * that lookup.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SimpleJSON;
using Assets.Scripts.Logic;
using ExternalScripts;

namespace Logic {
	public class GlobalUser {
        public int id;
        public string login;
		public string name = "";
		public string code = "";
		public string role = "";
        public string profil = "";
		public string gender = "";
		public string group;
        public string subgroup;
        public string photo = "";
		public string email = "";
        private static ExternalScripts.Logger log = LogContext.getLogger(typeof(Model));

		public GlobalUser(JSONNode data) {
            update(data);
		}

		public GlobalUser(int _id, string data) {
            update(_id, data);
		}

		/// <summary>
		/// id is read on every call; every other field keeps its previous value when its key is
		/// absent, so partial JSON merges into an existing user. Values read from "group" and "sgr"
		/// are overwritten whenever an allUsers entry matches.
		/// </summary>
		public void update(JSONNode data) {
			id = (int)data["id"];
			if (data["login"] != null) login = (string)data["login"];
			if (data["name"] != null) name = (string)data["name"];
			if (data["code"] != null) code = (string)data["code"];
			if (data["group"] != null) group = (string)data["group"];
            if (data["sgr"] != null) subgroup = (string)data["sgr"];
			if (data["role"] != null) role = (string)data["role"];
			if (data["profil"] != null) profil = (string)data["profil"];
			if (data["gender"] != null) gender = (string)data["gender"];
			if (data["photo"] != null) photo = (string)data["photo"];
			if (data["email"] != null) email = (string)data["email"];

			string users_key = AllUser.setCode(code, role);
			if (code != null && Main.User.allUsers.ContainsKey(users_key)) {
				Main.User.allUsers[users_key].user = this;
				group = Main.User.allUsers[users_key].group;
                subgroup = Main.User.allUsers[users_key].subgroup;
            }
		}

		/// <summary>
		/// Expects the toStr layout; index 0 is skipped because the id arrives separately. At least
		/// five parts are required, and gender, email and login stay unchanged for shorter strings,
		/// e.g. "5#p#n#c#r" sets only photo, name, code and role.
		/// </summary>
		public void update(int _id, string data) {
			List<string> parm = data.Split("#").ToList();
            id = _id;
			photo = parm[1];
			name = parm[2];
			code = parm[3];
			role = parm[4];
			if (parm.Count >= 6) gender = parm[5];
			if (parm.Count >= 7) email = parm[6];
            if (parm.Count >= 8) login = parm[7];

			string users_key = AllUser.setCode(code, role);
			if (Main.User.allUsers.ContainsKey(users_key)) {
				Main.User.allUsers[users_key].user = this;
				group = Main.User.allUsers[users_key].group;
                subgroup = Main.User.allUsers[users_key].subgroup;
            }
		}

        public string toStr() {
            return id + "#" + photo + "#" + name + "#" + code + "#" + role + "#" + gender + "#" + email + "#" + login;
        }

        public bool isStudent {
            get {
                if (role == AllTypes.ROLE_STUDENT) return true; else return false;
            }
        }

        public bool isPrepod {
            get {
                if (role == AllTypes.ROLE_PREPOD) return true; else return false;
            }
        }
              
        /// <summary>
        /// Keys are ids as strings; when globalUsers is empty nothing is written, so the previous
        /// file stays as it was.
        /// </summary>
        public static void saveAllUsers() {
            Dictionary<string, string> users = new Dictionary<string, string>();
            foreach (KeyValuePair<int, GlobalUser> row in Main.User.globalUsers) {
                users.Add(row.Value.id.ToString(), row.Value.toStr());
            }
            if (users.Count > 0) BaseUtils.SaveData(BaseUtils.DictionaryToJson(users), Settings.globalusersFile, false);
        }

		public static void loadFromFile() {
            JSONNode data = JSON.Parse(BaseUtils.LoadData(Settings.globalusersFile));          
            foreach (KeyValuePair<string, JSONNode> row in data) {
                // The id comes from the first "#" field of the stored value, not from the JSON
                // key.
                int iid = BaseUtils.toInt(((string)row.Value).Split("#")[0]);
                if (Main.User.globalUsers.ContainsKey(iid)) Main.User.globalUsers[iid].update(iid, (string)row.Value);
                else Main.User.globalUsers.Add(iid, new GlobalUser(iid, (string)row.Value));				
            }
            sortUsers();
            Main.Instance.showLog("Global users loadFromFile cnt=" + Main.User.globalUsers.Count);
		}

		public static void showInfo(GlobalUser user) {
			WindowUserInfo.show(user.id);
		}

        /// <summary>
        /// Rebuilds the dictionary from its entries ordered by name, descending.
        /// </summary>
        public static void sortUsers() {
            Main.User.globalUsers = Main.User.globalUsers.OrderByDescending(x => x.Value.name).ToDictionary(x => x.Key, x => x.Value);
        }
    }
}
