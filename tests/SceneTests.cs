/*
 * End-to-end tests that drive each example scene through Fixture.Play, which starts the player,
 * moves to a scene and replays text lines such as click, type, set and mouse, then assert on the
 * screen text it returns. A test often calls Play more than once, and each call starts the scene
 * over. Saves land in the working copy that Fixture makes, so one test can read back a file that
 * another step wrote. Where an assertion follows Player.Execute alone, the scene keeps its state
 * from the earlier lines.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Each scene as a user runs it from the player, through the real scripts and the server stand-in.</summary>
public class SceneTests
{
	/// <summary>
	/// This path is relative to the working directory, which Fixture sets to its temporary copy, so
	/// the source Assets stay untouched.
	/// </summary>
	private const string Data = "./Assets/UnityPHPGateway/Example/Data/";

	[Fact]
	public void AuthGUIAsksForACaptchaAfterAWrongLoginAndLoadsScene1AfterTheRightOne()
	{
		string wrong = Fixture.Play(0, "type 5 bob", "type 7 abc", "click Send");
		// The password field masks each character, so "abc" shows as three mask characters. After
		// a wrong login, a captcha texture and an empty captcha field are expected to follow it.
		Assert.Contains("[7] password \"***\"", wrong);
		Assert.Contains("[8] texture \"captcha\"", wrong);
		Assert.Contains("[9] textfield \"\"", wrong);
		string right = Fixture.Play(0, "type 5 ulib", "type 7 ulib", "click Send");
		Assert.StartsWith("== scene 1 MainGUI", right);
	}

	[Fact]
	public void MainGUISendsValuesGetsEveryKindAndShowsItsLog()
	{
		// Each name is appended to "Get " to click the button with that label.
		string[] gets = { "false", "true", "int", "float", "string", "Array", "ArrayList", "Hashtable", "List", "Dictionary", "Color", "Mesh", "Texture2D" };
		string screen = Fixture.Play(1, "click Send int", "click Send Color");
		Assert.Contains("label \"System.Int32: 7\"", screen);
		Assert.Contains("label \"UnityEngine.Color: RGBA(0.000, 1.000, 0.000, 1.000)\"", screen);
		foreach (string get in gets) Player.Execute("click Get " + get);
		foreach (string get in new[] { "V2", "V3", "V4" }) Player.Execute("click " + get);
		screen = Player.Screen();
		// The expected replies follow the order of the clicks. Arrays and collections show their
		// .NET type names, because their ToString gives that.
		foreach (string reply in new[] { "False", "True", "42", "3.5", "Hello from the server", "System.Int32[]", "System.Collections.ArrayList", "System.Collections.Hashtable",
			"System.Collections.Generic.List`1[System.String]", "System.Collections.Generic.Dictionary`2[System.String,System.Int32]", "RGBA(1.000, 0.500, 0.000, 1.000)",
			"tower (UnityEngine.Mesh)", "TEXTURE", "(1.0, 2.0)", "(1.0, 2.0, 3.0)", "(1.0, 2.0, 3.0, 4.0)" })
			Assert.Contains("label \"" + reply + "\"", screen);
		Assert.Contains(" mesh tower 8", screen);
		// Expects the object named Target to no longer sit at the origin with the identity
		// rotation.
		Assert.DoesNotContain("Target pos (0.0, 0.0, 0.0) rot (0.00, 0.00, 0.00, 1.00)", screen);
		Player.Execute("click");
		Assert.Contains("label \"SendValue 7\"", Player.Screen());
	}

	[Fact]
	public void CommandExRunsSavesClearsAndLoadsFromFileAndServer()
	{
		string screen = Fixture.Play(2, "click Run");
		Assert.Contains("label \"A command opened this window.\"", screen);
		Assert.Contains("Player(Clone) pos (2.0, -1.0, -3.0)", screen);
		Assert.Contains("label \"The commands ran.\"", screen);
		screen = Fixture.Play(2, "click Compress", "click Save");
		Assert.Contains("label \"Commands saved.\"", screen);
		Assert.Equal(30, File.ReadAllBytes(Data + "commands.unp")[0]);
		// Each Play restarts the scene, so Clear followed by Run is expected to spawn nothing.
		screen = Fixture.Play(2, "click Clear", "click Run");
		Assert.DoesNotContain("Player(Clone)", screen);
		screen = Fixture.Play(2, "click Load", "click Run");
		Assert.Contains("Player(Clone) pos (2.0, -1.0, -3.0)", screen);
		// Turning off useLocalFile makes Load go to the server, which holds different commands
		// that place the clone elsewhere.
		screen = Fixture.Play(2, "set useLocalFile false", "click Load");
		Assert.Contains("label \"Commands loaded.\"", screen);
		Player.Execute("click Run");
		screen = Player.Screen();
		Assert.Contains("label \"A command from the server opened this window.\"", screen);
		Assert.Contains("Player(Clone) pos (-2.0, 0.0, 4.0)", screen);
	}

	[Fact]
	public void SaveLoadExampleSpawnsOnTheTerrainAndSavesClearsAndLoads()
	{
		// The same steps run once with the local file and once with the server.
		foreach (string path in new[] { "true", "false" })
		{
			// There are three clicks but only two figures are expected, so the click at 0 0 spawns
			// nothing.
			string screen = Fixture.Play(3, "set useLocalFile " + path, "mouse 512 384", "mouse 0 0", "mouse 612 434");
			Assert.Contains("label \"2\"", screen);
			Assert.Contains("(Clone) pos (0.0, 1.0, 0.0)", screen);
			Assert.Contains("(Clone) pos (10.0, 1.0, 5.0)", screen);
			Assert.Contains("label \"Saved 2 figures.\"", Fixture.Play(3, "set useLocalFile " + path, "mouse 512 384", "mouse 612 434", "click Save"));
			Player.Execute("click Clear");
			Assert.DoesNotContain("(Clone)", Player.Screen());
			Player.Execute("click Load");
			screen = Player.Screen();
			Assert.Contains("label \"Loaded 2 figures.\"", screen);
			Assert.Contains("(Clone) pos (10.0, 1.0, 5.0)", screen);
		}
	}

	[Fact]
	public void MeshLoadExampleLoadsSavesAndClearsLocallyAndOnTheServer()
	{
		// The file is kept so the test can check that Clear followed by Save leaves it byte for
		// byte the same.
		byte[] tower = File.ReadAllBytes(Data + "tower.unp");
		string screen = Fixture.Play(4, "click Clear", "click Save");
		Assert.DoesNotContain(" mesh ", screen);
		Assert.Equal(tower, File.ReadAllBytes(Data + "tower.unp"));
		Assert.DoesNotContain("Tower pos (0.0, 0.0, 0.0) rot (0.00, 0.00, 0.00, 1.00)", screen);
		Player.Execute("click Load");
		Assert.Contains(" mesh tower 8", Player.Screen());
		Player.Execute("click Save");
		Assert.Equal(30, File.ReadAllBytes(Data + "tower.unp")[0]);
		Player.Execute("click Clear");
		Player.Execute("click Load");
		Assert.Contains(" mesh tower 8", Player.Screen());
		// Clicking the toggle turns Local file off, and a Load from the server is expected to give
		// the same eight-vertex tower.
		screen = Fixture.Play(4, "click Local file", "click Load");
		Assert.Contains("toggle [ ] \"Local file\"", screen);
		Assert.Contains(" mesh tower 8", screen);
	}

	[Fact]
	public void HighScoreLoaderListsScoresByScoreOrByName()
	{
		string byScore = Fixture.Play(5, "click Load Score");
		// With no sort clicked, the expected order is Mia, Zoe, Adam. After the Sort By Score
		// button and another Load, the names are expected in alphabetical order.
		Assert.True(byScore.IndexOf("\"Mia\"") < byScore.IndexOf("\"Zoe\"") && byScore.IndexOf("\"Zoe\"") < byScore.IndexOf("\"Adam\""));
		Player.Execute("click Sort By Score");
		Player.Execute("click Load Score");
		string byName = Player.Screen();
		Assert.True(byName.IndexOf("\"Adam\"") < byName.IndexOf("\"Leo\"") && byName.IndexOf("\"Mia\"") < byName.IndexOf("\"Zoe\""));
	}

	[Fact]
	public void MenuSampleRunsItsCommandsEntersTheSubmenuAndChangesLanguage()
	{
		// The stub records a texture with its left edge, so "x 64" is the background's position as
		// first drawn.
		Assert.Contains("texture \"bg\" x 64", Fixture.Play(6));
		string screen = Fixture.Play(6, "click Start game", "click Score", "click Score", "click Message", "click Score");
		// After the clicks, the background is expected to have moved a little right, anywhere from
		// 65 to 69.
		Assert.InRange(int.Parse(Regex.Match(screen, "texture \"bg\" x (\\d+)").Groups[1].Value), 65, 69);
		Assert.Contains("label \"Hello from the menu\"", screen);
		Assert.Contains("label \"Game Score\"", screen);
		// Opening the Language submenu is expected to replace the main buttons.
		screen = Fixture.Play(6, "click Language");
		Assert.Contains("button \"Spanish\"", screen);
		Assert.DoesNotContain("button \"Score\"", screen);
		Player.Execute("click Spanish");
		Player.Execute("click Idioma");
		// After switching to Spanish and going back, the main menu buttons and the description
		// label are expected in Spanish.
		Player.Execute("click Volver");
		screen = Player.Screen();
		Assert.Contains("button \"Puntos\"", screen);
		Assert.Contains("label \"Un menú leído de un archivo o del servidor.\"", screen);
		// For each source, Hide windows is expected to close the Message window while Score still
		// opens afterwards.
		foreach (string source in new[] { "localLoad", "fromDataBase" })
		{
			screen = Fixture.Play(6, "set " + source + " true", "click PREV", "click NEXT", "click Message", "click Hide windows", "click Score");
			Assert.DoesNotContain("Hello from the menu", screen);
			Assert.Contains("label \"Game Score\"", screen);
		}
	}

	[Fact]
	public void NextAndPrevWalkTheScenesInBuildOrder()
	{
		Fixture.Play(0);
		foreach (string scene in new[] { "1 MainGUI", "2 CommandEx", "3 SaveLoadExample", "4 MeshLoadExample", "5 HighScoreLoader", "6 MenuSample" })
		{
			Player.Execute("click NEXT");
			Assert.StartsWith("== scene " + scene, Player.Screen());
		}
		// The last scene shows no NEXT button, and scene 0 shows no PREV.
		Assert.DoesNotContain("NEXT", Player.Screen());
		Player.Execute("click PREV");
		Assert.StartsWith("== scene 5 HighScoreLoader", Player.Screen());
		Assert.DoesNotContain("PREV", Fixture.Play(0));
	}
}
