/*
 * Fans out Unity's threaded log messages to registered callbacks. The static constructor
 * subscribes once to logMessageReceivedThreaded, and a lock on the list guards registration,
 * removal and dispatch, because messages may arrive on any thread.
 */
using System.Collections.Generic;
using UnityEngine;

public static class LogCallbackHandler
{
	private static readonly List<Application.LogCallback> callbacks;
	
	static LogCallbackHandler()
	{
		callbacks = new List<Application.LogCallback>();

		Application.logMessageReceivedThreaded += HandleLog;
	}

	public static void RegisterLogCallback(Application.LogCallback logCallback)
	{
		lock (callbacks)
		{
			if (!callbacks.Contains(logCallback)) callbacks.Add(logCallback);
		}
	}
	
	public static bool UnregisterLogCallback(Application.LogCallback logCallback)
	{
		lock (callbacks)
		{
			return callbacks.Remove(logCallback);
		}
	}
	
	private static void HandleLog(string condition, string stackTrace, LogType type)
	{
		lock (callbacks)
		{
			for (int c = 0; c < callbacks.Count; c++)
			{
				// Callbacks run in registration order while the lock is held.
				callbacks[c](condition, stackTrace, type);
			}
		}
	}
}
