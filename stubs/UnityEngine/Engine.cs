// Stand-in for the Unity engine (not Unity itself): the frame loop, scenes, coroutines, logging,
// input, a ground-plane raycast and WWW. The host program (the player or a test) registers the
// scenes, queues input and runs frames through Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>What the host does in the engine's place.</summary>
	public static class Engine
	{
		public const float FixedStep = 0.02f;
		public static List<GameObject> Scene = new List<GameObject>();
		internal static readonly List<GameObject> Persistent = new List<GameObject>();
		public static readonly List<Action> Scenes = new List<Action>();
		private static readonly List<IEnumerator> Coroutines = new List<IEnumerator>();
		private static readonly HashSet<MonoBehaviour> Started = new HashSet<MonoBehaviour>();
		internal static int? LevelToLoad;
		public static int Frames { get; private set; }

		/// <summary>True while a coroutine waits, as one does for a request.</summary>
		public static bool Pending { get { return Coroutines.Count > 0; } }

		/// <summary>Destroys the scripts of the current scene (OnDestroy), then builds scene index.</summary>
		public static void LoadScene(int index)
		{
			foreach (MonoBehaviour s in Scene.SelectMany(g => g.Components).OfType<MonoBehaviour>().ToList()) Call(s, "OnDestroy");
			Scene = new List<GameObject>();
			Application.loadedLevel = index;
			Scenes[index]();
		}

		internal static void StartCoroutine(IEnumerator routine)
		{
			if (Step(routine)) Coroutines.Add(routine);
		}

		private static bool Step(IEnumerator routine)
		{
			WWW waiting = routine.Current as WWW;
			if (waiting != null && !waiting.isDone) return true;
			try { return routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); return false; }
		}

		/// <summary>Start once, then FixedUpdate, Update, coroutines and OnGUI of every script; a level asked for loads at the end.</summary>
		public static void Frame()
		{
			List<MonoBehaviour> scripts = Scene.Concat(Persistent).SelectMany(g => g.Components).OfType<MonoBehaviour>().ToList();
			foreach (MonoBehaviour s in scripts.Where(s => Started.Add(s))) Call(s, "Start");
			Time.deltaTime = FixedStep;
			foreach (MonoBehaviour s in scripts) Call(s, "FixedUpdate");
			foreach (MonoBehaviour s in scripts) Call(s, "Update");
			foreach (IEnumerator routine in Coroutines.ToList())
				if (!Step(routine)) Coroutines.Remove(routine);
			GUI.BeginFrame();
			foreach (MonoBehaviour s in scripts) Call(s, "OnGUI");
			GUI.EndFrame();
			Input.EndFrame();
			Time.time += Time.deltaTime;
			Frames++;
			if (LevelToLoad.HasValue)
			{
				int level = LevelToLoad.Value;
				LevelToLoad = null;
				LoadScene(level);
			}
		}

		private static void Call(MonoBehaviour script, string method)
		{
			MethodInfo m = script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (m == null) return;
			try { m.Invoke(script, null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		internal static LogCallback Callback;
		public static bool isWebPlayer { get { return false; } }
		public static int loadedLevel { get; internal set; }
		public static void LoadLevel(int index) { Engine.LevelToLoad = index; }
		public static void RegisterLogCallback(LogCallback handler) { Callback = handler; }
	}

	public static class Screen
	{
		public static int width { get { return 1024; } }
		public static int height { get { return 768; } }
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
	}

	public static class Debug
	{
		private static void Write(LogType type, string message, string stackTrace)
		{
			Console.WriteLine("[" + type + "] " + message);
			if (Application.Callback != null) Application.Callback(message, stackTrace, type);
		}

		public static void Log(object message) { Write(LogType.Log, message + "", ""); }
		public static void LogWarning(object message) { Write(LogType.Warning, message + "", ""); }
		public static void LogError(object message) { Write(LogType.Error, message + "", ""); }
		public static void LogException(Exception e) { Write(LogType.Exception, e.GetType().FullName + ": " + e.Message, e.StackTrace ?? ""); }
	}

	public static class Input
	{
		private static Vector3? _click;
		public static Vector3 mousePosition { get; private set; }

		/// <summary>The host's mouse click at a screen point: button 0 is down in the next frame.</summary>
		public static void Click(float x, float y) { _click = mousePosition = new Vector3(x, y, 0f); }
		public static bool GetMouseButton(int button) { return button == 0 && _click.HasValue; }
		internal static void EndFrame() { _click = null; }
	}

	public static class Physics
	{
		/// <summary>Hits the ground plane of a terrain collider in the scene.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hit)
		{
			hit = new RaycastHit();
			foreach (TerrainCollider c in Engine.Scene.Select(g => g.GetComponent<TerrainCollider>()).Where(c => c != null))
			{
				Vector3 p = c.transform.position, size = c.transform.localScale;
				if (ray.direction.y == 0f) continue;
				float t = (p.y - ray.origin.y) / ray.direction.y;
				Vector3 point = ray.origin + ray.direction * t;
				if (t < 0f || point.x < p.x || point.x > p.x + size.x || point.z < p.z || point.z > p.z + size.z) continue;
				hit.point = point;
				hit.collider = c;
				return true;
			}
			return false;
		}
	}

	/// <summary>A real HTTP POST that runs while frames go on.</summary>
	public class WWW
	{
		private static readonly HttpClient Client = new HttpClient();
		private readonly Task _request;
		public string error { get; private set; }
		public byte[] bytes { get; private set; }
		public string text { get { return bytes == null ? "" : System.Text.Encoding.UTF8.GetString(bytes); } }
		public bool isDone { get { return _request.IsCompleted; } }

		public WWW(string url, byte[] postData)
		{
			_request = Task.Run(async () =>
			{
				try
				{
					HttpResponseMessage reply = await Client.PostAsync(url, new ByteArrayContent(postData));
					bytes = await reply.Content.ReadAsByteArrayAsync();
					if (!reply.IsSuccessStatusCode) error = (int)reply.StatusCode + " " + reply.ReasonPhrase;
				}
				catch (Exception e) { error = e.Message; }
			});
		}
	}
}
