/*
 * Sends the message to Unity's error, warning or plain log, by its ULogType.
 */
using UnityEngine;

namespace ULIB.Tools
{
	static class ULog
	{
		public static void Log(string message, ULogType type)
		{
			if (type == ULogType.Error) Debug.LogError(message);
			else if (type == ULogType.Warning) Debug.LogWarning(message);
			else Debug.Log(message);
		}
	}
}
