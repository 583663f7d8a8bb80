using UnityEngine;

namespace ExternalScripts
{
	/// <summary>
	/// Writes through UnityEngine.Debug, each line prefixed with the name of the class it was made
	/// for, e.g. "[Model] start load model". Get one from LogContext.getLogger.
	/// </summary>
	public class Logger
	{
		private readonly string name;

		public Logger (string name)
		{
			this.name = name;
		}

		public void info (string message)
		{
			Debug.Log (format (message));
		}

		public void warning (string message)
		{
			Debug.LogWarning (format (message));
		}

		public void error (string message)
		{
			Debug.LogError (format (message));
		}

		private string format (string message)
		{
			return "[" + name + "] " + message;
		}
	}
}
