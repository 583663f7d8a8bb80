/*
 * Picks the server URL by build target (mobile URL on iOS or Android, _serverurl in the editor),
 * logs it, and starts the load chain from the constructor, so creating an instance begins loading.
 */
using Logic;
using ExternalScripts;

namespace Base.DataLoader
{
	public class DataLoaderMobile : DataLoader
	{
		private static Logger log = LogContext.getLogger (typeof(DataLoaderMobile));

		public DataLoaderMobile (SimpleJSON.JSONObject parameters)
			: base (parameters)
		{
			if (Main.BUILD_IOS || Main.BUILD_ANDROID) {
				Settings.setServerUrl (Settings.serverurlMobile);
			} else if (Main.BUILD_UNITY_EDITOR) {
				Settings.setServerUrl (Settings._serverurl);
			}
			log.info ("server api " + Settings._serverurl);

			startLoad();
		}
	}
}
