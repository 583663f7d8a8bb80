using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using SimpleJSON;
using UnityEngine;
using ExternalScripts;

namespace Logic
{
	/// <summary>
	/// The app's link to the server. A request is a POST to url + entryPoint: the first map goes in
	/// the query string, the second as form fields, and the user's uid and auth key are added so the
	/// server knows the caller. The reply is JSON; a reply holding "error" goes to the error callback
	/// with that text. Callbacks run on the main loop, from a coroutine of Main.
	/// </summary>
	public class Networking
	{
		private static ExternalScripts.Logger log = LogContext.getLogger(typeof(Networking));
		private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		private string url;
		private string entryPoint;

		public Networking(string url, string entryPoint, string secret)
		{
			this.url = url;
			this.entryPoint = entryPoint;
		}

		private string query(Dictionary<string, string> urlPars)
		{
			var pars = new Dictionary<string, string>(urlPars);
			if (Main.User.isLogined)
			{
				pars["uid"] = Main.User.id.ToString();
				pars["auth"] = Main.User.authKey;
			}
			return string.Join("&", pars.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
		}

		public string getUrl(Dictionary<string, string> urlPars, bool cache)
		{
			var pars = new Dictionary<string, string>(urlPars);
			// Without cache the address changes every second, so nothing keeps an old copy.
			if (!cache)
			{
				pars["rnd"] = GameTimer.get().ToString();
			}
			return url + entryPoint + "?" + query(pars);
		}

		public void Request(Dictionary<string, string> urlPars, Dictionary<string, string> pars, Action<JSONNode> complete, Action<string> error)
		{
			var content = new FormUrlEncodedContent(pars ?? new Dictionary<string, string>());
			send(url + entryPoint + "?" + query(urlPars), content, complete, error);
		}

		public void uploadFile(Dictionary<string, string> urlPars, byte[] bytes, Action<JSONNode> complete, Action<string> error)
		{
			send(url + entryPoint + "?" + query(urlPars), new ByteArrayContent(bytes ?? new byte[0]), complete, error);
		}

		public RSG.IPromise<object> TextLoadJson(string path)
		{
			var promise = new RSG.Promise<object>();
			Main.Instance.StartCoroutine(load(url + path, res => promise.Resolve(System.Text.Encoding.UTF8.GetString(res)), promise.Reject));
			return promise;
		}

		public RSG.IPromise<object> BinaryLoadZipFile(string path)
		{
			var promise = new RSG.Promise<object>();
			Main.Instance.StartCoroutine(load(url + path, res => promise.Resolve(res), promise.Reject));
			return promise;
		}

		private void send(string address, HttpContent content, Action<JSONNode> complete, Action<string> error)
		{
			Main.Instance.StartCoroutine(request(address, content, complete, error));
		}

		private IEnumerator request(string address, HttpContent content, Action<JSONNode> complete, Action<string> error)
		{
			// In cache mode nothing is sent: the callers fall back to their saved copies.
			if (Main.useCache)
			{
				yield return null;
				error("cache");
				yield break;
			}
			var task = client.PostAsync(address, content);
			// The reply comes in a later frame, as an engine request's does, even when it is already there:
			// never while the caller is still running (a panel's Start comes first).
			do
			{
				yield return null;
			}
			while (!task.IsCompleted);
			string text = reply(task);
			if (text == null)
			{
				error("Server does not respond");
				yield break;
			}
			JSONNode data;
			try
			{
				data = JSON.Parse(text);
			}
			catch (Exception e)
			{
				log.warning("Bad reply: " + e.Message);
				error("Bad reply");
				yield break;
			}
			if (data["error"] != null)
			{
				error((string)data["error"]);
			}
			else if (complete != null)
			{
				complete(data);
			}
		}

		private IEnumerator load(string address, Action<byte[]> complete, Action<Exception> error)
		{
			var task = client.GetAsync(address);
			while (!task.IsCompleted)
			{
				yield return null;
			}
			if (reply(task) == null)
			{
				error(new Exception("Server does not respond: " + address));
				yield break;
			}
			complete(task.Result.Content.ReadAsByteArrayAsync().Result);
		}

		/// <summary>
		/// The reply's text, or null when the server can't be reached (WindowNoInternet) or is closed
		/// for technical works (503, WindowTechnicalWork).
		/// </summary>
		private string reply(Task<HttpResponseMessage> task)
		{
			if (task.IsFaulted || task.IsCanceled)
			{
				log.warning("No connection: " + (task.Exception != null ? task.Exception.GetBaseException().Message : "timeout"));
				WindowNoInternet.show();
				return null;
			}
			if (task.Result.StatusCode == HttpStatusCode.ServiceUnavailable)
			{
				WindowTechnicalWork.show();
				return null;
			}
			if (!task.Result.IsSuccessStatusCode)
			{
				log.warning("Server error: " + (int)task.Result.StatusCode);
				return null;
			}
			return task.Result.Content.ReadAsStringAsync().Result;
		}
	}
}
