// Stand-in for the RSG promise library: a promise settled once by Resolve or Reject, running its callbacks synchronously.
using System;
using System.Collections.Generic;

namespace RSG
{
	public class Promise<T> : IPromise<T>
	{
		private enum State { Pending, Resolved, Rejected }

		private State state = State.Pending;
		private T value;
		private Exception error;

		// Callbacks waiting for the promise to settle, in the order they were added.
		private List<KeyValuePair<Action<T>, Action<Exception>>> waiting = new List<KeyValuePair<Action<T>, Action<Exception>>> ();

		public Promise ()
		{
		}

		public void Resolve (T value)
		{
			settle (State.Resolved, value, null);
		}

		public void Reject (Exception error)
		{
			if (error == null) {
				throw new ArgumentNullException ("error");
			}
			settle (State.Rejected, default(T), error);
		}

		public IPromise<T> Then (Action<T> onResolved)
		{
			return Then (onResolved, null);
		}

		public IPromise<T> Then (Action<T> onResolved, Action<Exception> onRejected)
		{
			var next = new Promise<T> ();
			whenSettled (
				v => {
					if (onResolved != null && !next.run (() => onResolved (v))) {
						return;
					}
					next.Resolve (v);
				},
				e => {
					// Without an error callback the error is passed down the chain.
					if (onRejected == null) {
						next.Reject (e);
						return;
					}
					if (next.run (() => onRejected (e))) {
						next.Resolve (default(T));
					}
				}
			);
			return next;
		}

		public IPromise<T> Catch (Action<Exception> onRejected)
		{
			return Then (null, onRejected ?? (e => { }));
		}

		/// <summary>
		/// Runs a callback for this chained promise. If it throws, this promise is rejected with the
		/// exception, which is also reported when nothing is yet waiting on this promise to hear of it.
		/// Returns whether the callback returned normally.
		/// </summary>
		private bool run (Action callback)
		{
			try {
				callback ();
				return true;
			} catch (Exception e) {
				if (waiting.Count == 0) {
					Promises.reportUnhandled (e);
				}
				Reject (e);
				return false;
			}
		}

		private void whenSettled (Action<T> onValue, Action<Exception> onError)
		{
			switch (state) {
			case State.Resolved:
				onValue (value);
				break;
			case State.Rejected:
				onError (error);
				break;
			default:
				waiting.Add (new KeyValuePair<Action<T>, Action<Exception>> (onValue, onError));
				break;
			}
		}

		private void settle (State to, T v, Exception e)
		{
			if (state != State.Pending) {
				throw new InvalidOperationException ("The promise is already " + state.ToString ().ToLower () + "; it can't be " + to.ToString ().ToLower () + " again.");
			}
			state = to;
			value = v;
			error = e;

			var callbacks = waiting;
			waiting = new List<KeyValuePair<Action<T>, Action<Exception>>> ();
			foreach (var c in callbacks) {
				if (to == State.Resolved) {
					c.Key (v);
				} else {
					c.Value (e);
				}
			}
		}
	}
}
