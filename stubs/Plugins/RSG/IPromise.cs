// Stand-in for the RSG promise library: the promise interface the scripts type their asynchronous steps with.
using System;

namespace RSG
{
	/// <summary>
	/// A value of type T that arrives later, or an error instead. Callbacks run synchronously, in the order
	/// they were added; one added after the promise has settled runs at once.
	/// </summary>
	public interface IPromise<T>
	{
		/// <summary>
		/// Runs onResolved with the value. The returned promise resolves with the same value after
		/// onResolved returns, rejects with the exception onResolved throws, or rejects with this promise's
		/// error.
		/// </summary>
		IPromise<T> Then (Action<T> onResolved);

		/// <summary>
		/// Runs onResolved with the value or onRejected with the error. The returned promise resolves with
		/// the value after onResolved, or with default(T) once onRejected has handled the error; it rejects
		/// with whatever either callback throws.
		/// </summary>
		IPromise<T> Then (Action<T> onResolved, Action<Exception> onRejected);

		/// <summary>
		/// Runs onRejected with the error. The returned promise resolves with this promise's value, or with
		/// default(T) once onRejected has handled the error; it rejects with whatever onRejected throws.
		/// </summary>
		IPromise<T> Catch (Action<Exception> onRejected);
	}
}
