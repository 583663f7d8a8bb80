using System;
using System.Collections;
using RSG;
using UnityEngine;

namespace ExternalScripts
{
	/// <summary>
	/// Promise helpers that run on the main container's coroutines; Main sets the container at
	/// start.
	/// </summary>
	public static class Utils
	{
		private static MonoBehaviour mainContainer;

		public static void setMainContainer (MonoBehaviour container)
		{
			mainContainer = container;
		}

		/// <summary>
		/// Resolves after the given seconds of game time. Zero or less resolves at once; without a
		/// main container the promise is rejected, as there is nothing to wait on.
		/// </summary>
		public static IPromise<object> wait (float seconds)
		{
			Promise<object> promise = new Promise<object> ();
			if (seconds <= 0) {
				promise.Resolve (null);
			} else if (mainContainer == null) {
				promise.Reject (new InvalidOperationException ("Utils.wait: no main container"));
			} else {
				mainContainer.StartCoroutine (waitCoroutine (seconds, promise));
			}
			return promise;
		}

		private static IEnumerator waitCoroutine (float seconds, Promise<object> promise)
		{
			yield return new WaitForSeconds (seconds);
			promise.Resolve (null);
		}
	}
}
