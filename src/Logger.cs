using UnityEngine;

namespace Logger
{
	/// <summary>
	/// The game's log: formats a message with its arguments and writes it to the engine's log.
	/// </summary>
	public static class Log
	{
		public static void i(string format, params object[] args)
		{
			Debug.Log(Format(format, args));
		}

		public static void e(object message, params object[] args)
		{
			Debug.LogError(Format(message.ToString(), args));
		}

		private static string Format(string format, object[] args)
		{
			return args.Length == 0 ? format : string.Format(format, args);
		}
	}
}
