using Logic;
using ExternalScripts;

namespace Base.DataLoader
{
	public class DataLoaderSocial : DataLoader
	{
		private static Logger log = LogContext.getLogger (typeof(DataLoaderSocial));

		public DataLoaderSocial (SimpleJSON.JSONObject parameters)
			: base (parameters)
		{
			// The page's init object may name the server; otherwise the configured one stays.
			if (parameters != null && parameters ["server"] != null && parameters ["server"].Value != "") {
				Settings.setServerUrl (parameters ["server"].Value);
			}
			log.info ("server api " + Settings._serverurl);

			startLoad();
		}
	}
}
