// Stand-in for the RSG promise library: where exceptions thrown inside promise callbacks are reported.
using System;

namespace RSG
{
	public static class Promises
	{
		/// <summary>
		/// Hears an exception thrown by a Then or Catch callback when nothing waits on the chained promise
		/// that it rejects. Set to UnityEngine.Debug.LogException when the assembly loads (see
		/// PromiseUnityLog.cs); when null the exception is written to stderr.
		/// </summary>
		public static Action<Exception> onUnhandled;

		internal static void reportUnhandled (Exception e)
		{
			var report = onUnhandled;
			if (report != null) {
				report (e);
			} else {
				Console.Error.WriteLine ("Unhandled exception in a promise callback: " + e);
			}
		}
	}
}
