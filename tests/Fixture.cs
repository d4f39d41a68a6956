using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One gateway stand-in on a free loopback port, and a working directory holding a copy of the
/// Data folder, for the whole run: the scripts and the engine stand-in keep static state.
/// </summary>
public static class Fixture
{
	public static readonly string Url;

	static Fixture()
	{
		string root = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(root, "Assets"))) root = Path.GetDirectoryName(root);
		string work = Path.Combine(Path.GetTempPath(), "ulib-tests-" + Guid.NewGuid().ToString("N"));
		foreach (string file in Directory.GetFiles(Path.Combine(root, "Assets"), "*", SearchOption.AllDirectories))
		{
			string copy = Path.Combine(work, Path.GetRelativePath(root, file));
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.Copy(file, copy);
		}
		Environment.CurrentDirectory = work;
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
		probe.Stop();
		new GameServer.Server(Url).Start();
	}

	/// <summary>Starts the player at scene 0, or jumps to a scene, and runs the lines; the screen after the last.</summary>
	public static string Play(int scene, params string[] lines)
	{
		if (ULIB.LanguageManager.Translations.Contains("en")) ULIB.LanguageManager.Language = "en";
		Player.Start(Url);
		if (scene > 0)
		{
			Engine.LoadScene(scene);
			Player.Settle();
		}
		foreach (string line in lines) Player.Execute(line);
		return Player.Screen();
	}
}
