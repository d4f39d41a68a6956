using System;
using System.Collections;
using UnityEngine;

namespace ULIB
{
	/// <summary>
	/// Posts a call to Gateway.Gate: the body is a Hashtable {module, function, parameter,
	/// sessionid} written by the Serializer, and the reply is one value it decodes. The callback
	/// runs on a later frame, once the reply has come.
	/// </summary>
	public class WWWObject : RemoteObject
	{
		private static MonoBehaviour _runner;
		private readonly Serializer _serializer = new Serializer();

		private class Runner : MonoBehaviour { }

		protected override void Send(string module, string function, object parameter, Action<object> callback)
		{
			if (_runner == null)
			{
				GameObject holder = new GameObject("ULIB.Gateway");
				UnityEngine.Object.DontDestroyOnLoad(holder);
				_runner = holder.AddComponent<Runner>();
			}
			Hashtable request = new Hashtable
			{
				{"module", module}, {"function", function}, {"parameter", parameter}, {"sessionid", Gateway.SESSIONID}
			};
			if (Gateway.Debug) UnityEngine.Debug.Log("Gateway call " + module + "." + function + "(" + parameter + ") to " + Gateway.Gate);
			_runner.StartCoroutine(Wait(new WWW(Gateway.Gate, _serializer.Encode(request)), module + "." + function, callback));
		}

		private IEnumerator Wait(WWW www, string call, Action<object> callback)
		{
			yield return www;
			if (www.error != null)
			{
				UnityEngine.Debug.LogError("Gateway call " + call + " failed: " + www.error);
				yield break;
			}
			object reply = _serializer.Decode(www.bytes);
			if (Gateway.Debug) UnityEngine.Debug.Log("Gateway reply " + call + ": " + reply);
			if (callback != null) callback(reply);
		}
	}
}
