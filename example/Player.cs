// The player: does Unity's part for the seven demo scenes, in a terminal. It builds each scene
// (the script, its inspector values and the objects it needs), runs the frames of the engine
// stand-in and prints the screen; it reads clicks, typing, mouse clicks and inspector values
// from standard input.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

public static class Player
{
	public static readonly string[] SceneNames = { "AuthGUI", "MainGUI", "CommandEx", "SaveLoadExample", "MeshLoadExample", "HighScoreLoader", "MenuSample" };
	private static readonly Dictionary<string, string>[] Inspector = SceneNames.Select(n => new Dictionary<string, string>()).ToArray();
	private static string _serverUrl;

	public static void Main(string[] args)
	{
		Start(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("ULIB_SERVER") ?? "http://127.0.0.1:8080/");
		Console.Write(Screen());
		string line;
		while ((line = Console.ReadLine()) != null && Execute(line))
			Console.Write(Screen());
	}

	/// <summary>Registers the scenes in build order, loads scene 0 and runs it until it settles.</summary>
	public static void Start(string serverUrl)
	{
		_serverUrl = serverUrl;
		foreach (Dictionary<string, string> fields in Inspector) fields.Clear();
		Engine.Scenes.Clear();
		Engine.Scenes.Add(() => Script<AuthGUI>(0, s => { s.serverUrl = _serverUrl; s.languageListKey = "auth"; }));
		Engine.Scenes.Add(() =>
		{
			GameObject target = Target("Target");
			Script<MainGUI>(1, s => { s.serverUrl = _serverUrl; s.targetForMesh = target.transform; });
		});
		Engine.Scenes.Add(() =>
		{
			Transform[] prefabs = Prefabs("Player");
			Script<CommandEx>(2, s => { s.serverUrl = _serverUrl; s.Targets = prefabs; });
		});
		Engine.Scenes.Add(() =>
		{
			Transform[] prefabs = Prefabs("Cube", "Sphere", "Capsule");
			GameObject terrain = new GameObject("Terrain");
			terrain.AddComponent<TerrainCollider>();
			terrain.transform.localPosition = new Vector3(-50f, 0f, -50f);
			terrain.transform.localScale = new Vector3(100f, 1f, 100f);
			new GameObject("Main Camera").AddComponent<Camera>().transform.localPosition = new Vector3(0f, 50f, 0f);
			Script<SaveLoadExample>(3, s => { s.ServerUrl = _serverUrl; s.languageListKey = "spawnex"; s.Targets = prefabs; });
		});
		Engine.Scenes.Add(() =>
		{
			GameObject tower = Target("Tower");
			RotateObject rotate = tower.AddComponent<RotateObject>();
			rotate.speed = 2f;
			rotate.direction = new Vector3(0f, 90f, 0f);
			Script<MeshLoadExample>(4, s => { s.serverUrl = _serverUrl; s.target = tower.transform; });
		});
		Engine.Scenes.Add(() => Script<HighScoreLoader>(5, s => s.ServerUrl = _serverUrl));
		Engine.Scenes.Add(() => Script<MenuSample>(6, s => { s.gatewayServer = _serverUrl; s.bg = new Texture2D(256, 512) { name = "bg" }; }));
		Engine.LoadScene(0);
		Settle();
	}

	private static GameObject Target(string name)
	{
		GameObject target = new GameObject(name);
		target.AddComponent<MeshFilter>();
		target.AddComponent<MeshRenderer>();
		return target;
	}

	/// <summary>Prefabs are handed to the script, and are not part of the scene.</summary>
	private static Transform[] Prefabs(params string[] names)
	{
		Transform[] prefabs = names.Select(n => Target(n).transform).ToArray();
		foreach (Transform prefab in prefabs) Engine.Scene.Remove(prefab.gameObject);
		return prefabs;
	}

	private static void Script<T>(int scene, Action<T> inspector) where T : MonoBehaviour
	{
		T script = new GameObject(typeof(T).Name).AddComponent<T>();
		inspector(script);
		foreach (KeyValuePair<string, string> field in Inspector[scene]) Set(script, field.Key, field.Value);
	}

	private static void Set(object script, string name, string value)
	{
		FieldInfo field = script.GetType().GetField(name);
		if (field != null) field.SetValue(script, Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture));
	}

	/// <summary>Runs one line of input, then frames until no request is pending; false to quit.</summary>
	public static bool Execute(string line)
	{
		string[] words = line.Trim().Split(new[] { ' ' }, 2);
		string rest = words.Length > 1 ? words[1] : "";
		switch (words[0])
		{
			case "quit":
				return false;
			case "click":
				GUI.Click(rest);
				break;
			case "type":
				string[] field = rest.Split(new[] { ' ' }, 2);
				GUI.Type(int.Parse(field[0]), field.Length > 1 ? field[1] : "");
				break;
			case "mouse":
				float[] point = rest.Split(' ').Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
				Input.Click(point[0], point[1]);
				break;
			case "set":
				string[] pair = rest.Split(new[] { ' ' }, 2);
				string value = pair.Length > 1 ? pair[1] : "";
				Inspector[Application.loadedLevel][pair[0]] = value;
				foreach (MonoBehaviour script in Engine.Scene.Select(g => g.GetComponent<MonoBehaviour>()).Where(s => s != null))
					Set(script, pair[0], value);
				break;
			default:
				Console.WriteLine("Commands: click TEXT|NUMBER, type NUMBER TEXT, mouse X Y, set FIELD VALUE, quit");
				return true;
		}
		Settle();
		return true;
	}

	/// <summary>Runs a frame, more while a request is pending or a scene has just loaded (bounded), then one that draws the outcome.</summary>
	public static void Settle()
	{
		Stopwatch clock = Stopwatch.StartNew();
		List<GameObject> scene;
		do
		{
			scene = Engine.Scene;
			Engine.Frame();
			if (Engine.Pending) System.Threading.Thread.Sleep(5);
		} while ((Engine.Pending || scene != Engine.Scene) && clock.ElapsedMilliseconds < 10000);
		Engine.Frame();
	}

	/// <summary>The controls of the last frame, numbered, and the scene's objects.</summary>
	public static string Screen()
	{
		StringBuilder screen = new StringBuilder("== scene " + Application.loadedLevel + " " + SceneNames[Application.loadedLevel] + "\n");
		for (int i = 0; i < GUI.Controls.Count; i++) screen.AppendLine("[" + i + "] " + GUI.Controls[i]);
		foreach (GameObject go in Engine.Scene)
		{
			MeshFilter filter = go.GetComponent<MeshFilter>();
			string mesh = filter == null || filter.sharedMesh == null ? "" : " mesh " + filter.sharedMesh.name + " " + filter.sharedMesh.vertices.Length;
			screen.AppendLine("  " + go.name + " pos " + go.transform.position + " rot " + go.transform.rotation + mesh);
		}
		return screen.ToString();
	}
}
