// Stand-in for the CSharpDeferred library: a deferred that owns an RSG promise of object, and Sequence, which runs promise-returning steps one after another.
using System;
using RSG;

namespace CSharpDeferred
{
	public class Deferred
	{
		private readonly Promise<object> owned = new Promise<object> ();

		/// <summary>The promise that resolve settles; hand it to whoever waits.</summary>
		public IPromise<object> promise {
			get { return owned; }
		}

		public void resolve (object value)
		{
			owned.Resolve (value);
		}

		/// <summary>A promise already resolved with value.</summary>
		public static IPromise<object> Resolve (object value)
		{
			var d = new Deferred ();
			d.resolve (value);
			return d.promise;
		}

		/// <summary>
		/// Calls each step once the promise of the step before it has resolved, the first at once. The
		/// returned promise resolves with the last step's value (null for no steps) when the last step's
		/// promise resolves. At the first step that rejects, throws, or returns null, no further step is
		/// called and the returned promise rejects with that error.
		/// </summary>
		public static IPromise<object> Sequence (params Func<IPromise<object>>[] steps)
		{
			var result = new Promise<object> ();
			runFrom (steps, 0, null, result);
			return result;
		}

		private static void runFrom (Func<IPromise<object>>[] steps, int index, object last, Promise<object> result)
		{
			if (steps == null || index >= steps.Length) {
				result.Resolve (last);
				return;
			}

			IPromise<object> step;
			try {
				step = steps [index] ();
				if (step == null) {
					throw new InvalidOperationException ("Sequence step " + index + " returned no promise.");
				}
			} catch (Exception e) {
				result.Reject (e);
				return;
			}

			step.Then (
				v => runFrom (steps, index + 1, v, result),
				e => result.Reject (e)
			);
		}
	}
}
