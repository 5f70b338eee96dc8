using UnityEngine;

namespace BeastBreaker
{
	/// <summary>
	/// Writes to Unity's log, each message marked with its LogFilter.
	/// </summary>
	public static class Logger
	{
		public static void Log(string message, LogFilter filter, Object context = null)
		{
			Debug.Log($"[{filter}] {message}", context);
		}

		public static void LogWarning(string message, LogFilter filter, Object context = null)
		{
			Debug.LogWarning($"[{filter}] {message}", context);
		}
	}
}
