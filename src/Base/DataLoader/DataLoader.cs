/*
 * Runs app startup as a chain of promise-returning steps: build the model, sign in from stored
 * prefs or through the login window, refresh the cached user directories when needed, fetch user
 * info again, register a push token, fetch a study plan, then load translations and refresh the
 * HUD. Each step moves the chain on by resolving its deferred. Several steps resolve before their
 * server replies arrive, so those replies are handled while later steps run. Shared state lives in
 * statics such as Main.User, Settings and PlayerPrefs, and a failure in the chain is only logged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Logic;
using ExternalScripts;


namespace Base.DataLoader
{
	public class DataLoader
	{
		private static ExternalScripts.Logger log = LogContext.getLogger (typeof(DataLoader));

		protected SimpleJSON.JSONObject parameters;

		protected DataLoader(SimpleJSON.JSONObject parameters)
		{
			this.parameters = parameters;
		}

		protected RSG.IPromise<object> startLoad ()
		{
			// Order matters: GetUserInfoFromServer needs the model from LoadModel, and later steps
			// branch on the login state that it sets.
			var res = CSharpDeferred.Deferred.Sequence
				(new Func<RSG.IPromise<object>> (LoadModel),
					new Func<RSG.IPromise<object>> (GetUserInfoFromServer),
					new Func<RSG.IPromise<object>> (GetDataFromServer),
					new Func<RSG.IPromise<object>> (GetChatsUsers),
					new Func<RSG.IPromise<object>> (updateMessToken),
					new Func<RSG.IPromise<object>> (LoadDop),
					new Func<RSG.IPromise<object>> (InitAudio),
					new Func<RSG.IPromise<object>> (OnComplete)
				);

			// Catch only logs, and callers get the chain itself, not a recovered promise.
			res.Catch (OnRejected);

			return res;
		}

		protected RSG.IPromise<object> LoadModel ()
		{
			WindowLoading.show ("WindowLoading");

			return Logic.Main.Static.init ();
		}

		protected RSG.IPromise<object> GetUserInfoFromServer ()
		{
			var deff = new CSharpDeferred.Deferred ();

			Settings.loadSett();
			// Auto-login needs both uid and authKey stored. Without them the login window is
			// shown, and this step waits until its callback resolves.
			if (PlayerPrefs.HasKey ("uid") && PlayerPrefs.HasKey ("authKey")) {
				Main.Instance.showLog ("GetUserInfoFromServer");
				Main.User.initFromPrefs ();
				WindowLoading.setText ("запрос данных пользователя");

				Queries.getInfo (
					(SimpleJSON.JSONNode data) => 
					{
						WindowLoading.setText ("обработка данных пользователя");
				Main.Instance.showLog (" - GetUserInfoFromServer update1", true);
				Model.userInited = true;
						// isSeller is read before update(data), so it reflects the user state
						// loaded from prefs.
						if(Main.User.isSeller){
							Settings.SHOW_MARKET = true;
						}
						Main.User.update(data);
				Main.Instance.showLog (" - GetUserInfoFromServer update2", true);
						Main.Hud.init();
				Main.Instance.showLog (" - GetUserInfoFromServer update3", true);

						// Resolved before the optional server message and widget setup below,
						// which run after the chain has been released.
						deff.resolve(null);
				Main.Instance.showLog (" - GetUserInfoFromServer update4", true);

						if (data ["dranovio_mess"] != null) {
							WindowInfo.showInfo ("Информация", (string)data ["dranovio_mess"], "Ok", "WindowInfo");
						}
						Assets.Scripts.Logic.Shedule.initWidjet();
					}
					,
					(string data) => 
					{
						// On an auth key error the stored credentials are cleared and the login
						// window is shown, but the step still resolves at once. The login callback
						// only triggers loadUsers, and any other error just resolves.
						if(data == "Auth key error"){
							WindowLoading.hide ("WindowLoading");
							Main.User.reset (true);
							Main.User.clearPrefs();
							WindowLogin.show("", 
								() => {
									loadUsers (null);
								},
								"WindowLogin"
							);
						}
						deff.resolve(null);
					}
                    , false, true
				);
		}
		else{
				Settings.setSettings();
			WindowLoading.hide ("WindowLoading");
			WindowLogin.show("", 
				() => {
					deff.resolve(null);
				},
				"WindowLogin"
			);
		}

			return deff.promise;
		}

		protected RSG.IPromise<object> GetDataFromServer ()
		{
			Main.Hud.btnCalendar.interactable = false;

			var deff = new CSharpDeferred.Deferred ();

			Settings.loadSett();
			Settings.setSettings();

			if(Main.User.isLogined){
				bool load = false;
				// The "1c_group" pref stores Unix seconds of the last directory load. For example,
				// 86400 gives 1970-01-02, which differs from today and forces a reload. A reload
				// also happens when either cache file is missing.
				int lastLoad = Main.User.getIntPref("1c_group");
				DateTime lastLoadDate = new DateTime(1970, 1, 1, 0, 0, 0, 0);
				lastLoadDate = lastLoadDate.AddSeconds(lastLoad);

				if(!BaseUtils.FileExists (Settings.allusersFile, true)){
					load = true;
				}
				if(!BaseUtils.FileExists (Settings.globalusersFile, true)){
					load = true;
				}
				if(lastLoadDate.Date != DateTime.Today){
					load = true;
				}
				if(load){
					WindowLoading.setText ("получение данных");
						Main.Instance.showLog ("updateDataFromServer");
					// The stamp is saved before the request, so the date check passes for the rest
					// of today whatever the request returns.
					Main.User.setPref ("1c_group", User.getTimeNow());
					loadUsers(() =>{
						deff.resolve (null);
					});
				}
				else{
					// Cached path: after 0.1 s the step resolves, then both lists are read from
					// file, and if either is empty a fresh load starts without a callback. The
					// calendar button, disabled on entry, is re-enabled here.
					Main.Instance.Delay(0.1f, () => {
						WindowLoading.setText ("загрузка данных");
						deff.resolve (null);
						AllUser.loadFromFile();
						GlobalUser.loadFromFile();
						if(Logic.Main.User.allUsers.Count == 0 || Logic.Main.User.globalUsers.Count == 0){
							loadUsers();
						}
						Main.Hud.btnCalendar.interactable = true;
					});
				}
			}
			else{
				deff.resolve (null);
			}

			return deff.promise;
		}

		/// <summary>
		/// Fetches the group data, then global users from 0 to 10000. The callback runs once in
		/// each outcome (both succeed, the second fails, the first fails), so callers' deferreds
		/// are never left pending.
		/// </summary>
		public void loadUsers(Action callback = null){
			Queries.get1cGroup(
				(SimpleJSON.JSONNode data) => {
					Main.User.update (data);
					AllUser.parceAllUsers (data);
					Main.Hud.btnCalendar.interactable = true;

					Queries.getUsers(0, 10000,
						(SimpleJSON.JSONNode d) => {
							Main.User.updateGlobalUsers(d);
							GlobalUser.saveAllUsers ();

							if (callback != null) {
								callback ();
							}
						},
						(string e) => {
							if (callback != null) {
								callback ();
							}
						}
					);
				},
				(string data) => {
					Debug.LogException (new Exception (data));
					if (callback != null) {
						callback ();
					}
				}
			);
		}

		/// <summary>
		/// When logged in, it resolves right after sending getInfo, and the reply later updates the
		/// user and hides the loading window. Otherwise it waits for the login window.
		/// </summary>
		protected RSG.IPromise<object> GetChatsUsers ()
		{
			var deff = new CSharpDeferred.Deferred ();

			if (Main.User.isLogined) {
				WindowLoading.setText ("запрос материалов");
					Main.Instance.showLog("GetChatsUsers");
				Queries.getInfo (
					(SimpleJSON.JSONNode data) => {
						Main.User.update(data);
						Main.Hud.init();
						WindowLoading.hide ("WindowLoading");
					},
					(string data) => {
						if(data == "Auth key error"){
							WindowLoading.hide ("WindowLoading");
							Main.User.reset (true);
							Main.User.clearPrefs();
							WindowLogin.show("", 
								() => {
									loadUsers (null);
								},
								"WindowLogin"
							);
						}
					},
					true, false
				);

				deff.resolve (null);
			}
			else {
				WindowLogin.show("", 
					() => {
						WindowLoading.hide ("WindowLoading");

						loadUsers(null);

						deff.resolve (null);
					},
					"WindowLogin"
				);
			}

			return deff.promise;
		}

		protected RSG.IPromise<object> updateMessToken ()
		{
			var deff = new CSharpDeferred.Deferred ();

			if(Main.User.isLogined){
				if(Main.OneSignal != null){
						Main.Instance.showLog("updateMessToken");
					
					// The push id is sent to the server only when it is non-empty and differs from
					// the stored token. This step does not wait for it and resolves below in every
					// case.
					Main.OneSignal.InitOneSignal ("user" + Main.User.id, () =>
					{
						if (Main.OneSignal.pushUserId != "" && Main.OneSignal.pushUserId != Main.User.token) {
							Dictionary<string, string> parameters = new Dictionary<string, string>();
							parameters.Add ("id", Main.User.id.ToString());
							parameters.Add ("token", Main.OneSignal.pushUserId);

								Main.Instance.showLog("UpdUser token =" + Main.OneSignal.pushUserId);
							Queries.UserUpd (parameters,
								(SimpleJSON.JSONNode data) => {
									Main.User.update(data);
								},
								(string data) => {
								}
							);
						}
					});
				}
				else
				{
						Main.Instance.showLog ("OneSignal not inited");
				}
			}
			deff.resolve (null);
			return deff.promise;
		}

		protected RSG.IPromise<object> LoadDop ()
		{
			var deff = new CSharpDeferred.Deferred ();

			if (Main.User.isLogined) {
				if (Main.User.isLinked1C && Main.User.isStudent) {
					// The plan is requested only when loadPlan returns null, and the reply is fed
					// to Main.User.update without the step waiting for it.
					if (Main.User.plans.loadPlan (Main.User.plan) == null) {
						Queries.get1cPlan (Main.User.plan,
							(SimpleJSON.JSONNode data) => {
								Main.User.update (data);
							},
							(string data) => {
							}
						);
					}
				}
			}
			deff.resolve (null);
			return deff.promise;
		}

		protected RSG.IPromise<object> DownloadMain ()
		{
			var deff = new CSharpDeferred.Deferred ();

			deff.resolve (null);

			return deff.promise;
		}

		protected RSG.IPromise<object> InitAudio ()
		{
			return CSharpDeferred.Deferred.Resolve (null);
		}

		protected RSG.IPromise<object> DownloadAudio ()
		{
			var deff = new CSharpDeferred.Deferred ();

			deff.resolve (null);

			return deff.promise;
		}

		/// <summary>
		/// Final step: translations are loaded, guests see the tutorial, and the HUD is refreshed
		/// through OnCompleted.
		/// </summary>
		protected RSG.IPromise<object> OnComplete ()
		{
			Translate.initFromFiles();
			if (Main.User.isGuest) {
				WindowTutor1.show(null, "WindowTutor1");
			}

			log.info ("App Loaded");

			OnCompleted();

			return CSharpDeferred.Deferred.Resolve (null);
		}

		/// <summary>
		/// No retry or user-facing message, only a logged exception.
		/// </summary>
		private void OnRejected (Exception ex)
		{
			UnityEngine.Debug.LogException (ex);
		}

		protected void OnCompleted ()
		{
			Main.Hud.Refresh ();
		}
	}
}
