using System;
using System.Collections.Generic;

namespace ExternalScripts
{
	/// <summary>
	/// Hands out one logger per class; classes keep it in a static field.
	/// </summary>
	public static class LogContext
	{
		private static readonly Dictionary<Type, Logger> loggers = new Dictionary<Type, Logger> ();

		public static Logger getLogger (Type type)
		{
			lock (loggers) {
				Logger logger;
				if (!loggers.TryGetValue (type, out logger)) {
					logger = new Logger (type.Name);
					loggers.Add (type, logger);
				}
				return logger;
			}
		}
	}
}
