// Stand-in for the game server (not the real one): an HTTP listener on the loopback URL it is
// given that answers the calls the scenes make. Each request is a Hashtable {module, function,
// parameter, sessionid} written by the project's Serializer, and each reply one value it writes.
// State is kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ULIB;
using ULIB.Models;
using UnityEngine;

namespace GameServer
{
	public class Server
	{
		public const string Data = "./Assets/UnityPHPGateway/Example/Data/";
		private readonly HttpListener _listener = new HttpListener();
		private readonly Serializer _serializer = new Serializer();
		private readonly Dictionary<string, Mesh> _meshes = new Dictionary<string, Mesh>();
		private Dictionary<int, MySpawn> _spawns = new Dictionary<int, MySpawn>();
		private readonly List<ScoreLine> _scores = new List<ScoreLine>
		{
			new ScoreLine { Name = "Zoe", Value = 420 }, new ScoreLine { Name = "Adam", Value = 150 },
			new ScoreLine { Name = "Mia", Value = 990 }, new ScoreLine { Name = "Leo", Value = 275 }
		};

		public Server(string prefix)
		{
			_listener.Prefixes.Add(prefix);
			Mesh tower = (Mesh)_serializer.Decode(File.ReadAllBytes(Data + "tower.unp"));
			_meshes[tower.name] = tower;
		}

		public static void Main(string[] args)
		{
			string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/";
			new Server(prefix).Start();
			Console.WriteLine("Gateway stand-in listening on " + prefix);
			Thread.Sleep(Timeout.Infinite);
		}

		public void Start()
		{
			_listener.Start();
			Task.Run(Listen);
		}

		public void Stop()
		{
			_listener.Stop();
		}

		private async Task Listen()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await _listener.GetContextAsync(); }
				catch (Exception) { return; }
				byte[] reply;
				try
				{
					MemoryStream body = new MemoryStream();
					context.Request.InputStream.CopyTo(body);
					Hashtable request = (Hashtable)_serializer.Decode(body.ToArray());
					reply = _serializer.Encode(Answer((string)request["module"] + "." + request["function"], request["parameter"]));
				}
				catch (Exception e)
				{
					context.Response.StatusCode = 500;
					reply = System.Text.Encoding.UTF8.GetBytes(e.Message);
				}
				context.Response.OutputStream.Write(reply, 0, reply.Length);
				context.Response.Close();
			}
		}

		private object Answer(string call, object parameter)
		{
			switch (call)
			{
				case "Auth.CheckCaptcha":
					Dictionary<string, string> form = (Dictionary<string, string>)parameter;
					if (form["login"] == "ulib" && form["pass"] == "ulib") return "AnyVerifyHere";
					return new Texture2D(128, 32) { name = "captcha" };
				case "ScoreTable.LoadScore":
					IEnumerable<ScoreLine> sorted = (bool)parameter ? _scores.OrderByDescending(s => s.Value) : _scores.OrderBy(s => s.Name, StringComparer.Ordinal);
					return sorted.Select((s, i) => new { s, i }).ToDictionary(x => x.i + 1, x => x.s);
				case "MyObject.ServerToClient":
					return Value((string)parameter);
				case "MyObject.ClientToServer":
					return parameter == null ? "null" : parameter.GetType().FullName + ": " + parameter;
				case "MyObject.GetCommands":
					return new List<UCommand>
					{
						new UCommand { id = 0, label = "Server0", target = "script", member = "ShowMessage", parameters = new object[] { "commexwinserver" } },
						new UCommand { id = 1, label = "Server1", target = "script", member = "SpawnPlayer", parameters = new object[] { new Vector3(-2f, 0f, 4f) } },
						new UCommand { id = 2, label = "Server2", target = "script", member = "message", value = "commexruned" }
					};
				case "MyObject.SaveMesh":
					Mesh mesh = (Mesh)parameter;
					_meshes[mesh.name] = mesh;
					return mesh.name;
				case "MyObject.LoadMesh":
					return _meshes.ContainsKey((string)parameter) ? _meshes[(string)parameter] : null;
				case "Spawn.Save":
					_spawns = (Dictionary<int, MySpawn>)parameter;
					return _spawns.Count;
				case "Spawn.Load":
					return _spawns;
				case "MenuManager.LoadMenu":
					return SendMenu();
				case "MenuManager.ReadMenu":
					return ReadMenu((bool)parameter);
				case "Language.Load":
					return File.ReadAllText(LanguageLoader.FilePath);
			}
			throw new ArgumentException("No function " + call);
		}

		private object Value(string kind)
		{
			switch (kind)
			{
				case "false": return false;
				case "true": return true;
				case "int": return 42;
				case "float": return 3.5f;
				case "string": return "Hello from the server";
				case "array": return new[] { 1, 2, 3 };
				case "arraylist": return new ArrayList { 1, "two", 3f };
				case "hashtable": return new Hashtable { { "level", 3 }, { "name", "ulib" } };
				case "list": return new List<string> { "red", "green", "blue" };
				case "dictionary": return new Dictionary<string, int> { { "gold", 100 }, { "wood", 50 } };
				case "vec2": return new Vector2(1f, 2f);
				case "vec3": return new Vector3(1f, 2f, 3f);
				case "vec4": return new Vector4(1f, 2f, 3f, 4f);
				case "color": return new Color(1f, 0.5f, 0f, 1f);
				case "mesh": return _meshes["tower"];
				case "texture2d": return new Texture2D(64, 64) { name = "server" };
			}
			throw new ArgumentException("No value of kind " + kind);
		}

		/// <summary>MainGUI's points under 99: each sends one value of another type.</summary>
		private static Dictionary<int, UMenu> SendMenu()
		{
			object[] values = { 7, 2.5f, "text", true, new Vector3(1f, 1f, 1f), new Color(0f, 1f, 0f, 1f) };
			string[] labels = { "sendint", "sendfloat", "sendstring", "sendbool", "sendvec3", "sendcolor" };
			return Enumerable.Range(0, values.Length).ToDictionary(i => 100 + i, i => new UMenu
			{
				id = 100 + i, parent = 99, label = labels[i],
				commands = new List<UCommand> { new UCommand { target = "script", member = "SendValue", parameters = new[] { values[i] } } }
			});
		}

		/// <summary>The Data menu file; without the database its points carry their commands themselves.</summary>
		private Hashtable ReadMenu(bool fromDataBase)
		{
			Hashtable file = (Hashtable)_serializer.Decode(File.ReadAllBytes(Data + "gamemenu.unp"));
			if (fromDataBase) return file;
			Dictionary<int, UCommand> commands = (Dictionary<int, UCommand>)file["commands"];
			Dictionary<int, UMenu> menu = (Dictionary<int, UMenu>)file["menu"];
			foreach (UMenu point in menu.Values)
			{
				point.commands.AddRange(point.commandIds.Select(id => commands[id]));
				point.commandIds.Clear();
			}
			return new Hashtable { { "menu", menu } };
		}
	}
}
