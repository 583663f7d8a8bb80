// Stand-in for the RSG promise library: routes exceptions from promise callbacks to the engine's log, as a Unity project hooks them.
using System.Runtime.CompilerServices;

namespace RSG
{
	internal static class PromiseUnityLog
	{
#pragma warning disable CA2255
		[ModuleInitializer]
		internal static void init ()
		{
			if (Promises.onUnhandled == null) {
				Promises.onUnhandled = e => UnityEngine.Debug.LogException (e);
			}
		}
#pragma warning restore CA2255
	}
}
