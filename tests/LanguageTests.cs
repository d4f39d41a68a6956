/*
 * Tests for loading translations from the local file and from the server, and for labels that
 * change with the language. Each test first restarts the player at scene 0 so the language starts
 * as "en".
 */
using System.Collections.Generic;
using System.Linq;
using ULIB;
using Xunit;

public class LanguageTests
{
	[Fact]
	public void LocalFileLoadsWithinInitAndLabelsFollowTheRules()
	{
		Fixture.Play(0);
		List<string> raised = new List<string>();
		System.Action<string> handler = raised.Add;
		LanguageManager.TranslationChanged += handler;
		// Loading from the local file is expected to raise TranslationChanged with "en" before
		// Init returns.
		LanguageLoader.Init(true);
		LanguageManager.TranslationChanged -= handler;
		Assert.Equal(new[] { "en" }, raised);
		Assert.Equal(new[] { "en", "es" }, LanguageManager.Translations);

		Dictionary<string, string> auth = LanguageManager.GetKeyList("auth");
		Assert.Equal(5, auth.Count);
		Assert.All(auth.Keys, key => Assert.StartsWith("auth", key));
		// An empty prefix is expected to match every key.
		Assert.True(LanguageManager.GetKeyList("").Count > auth.Count);
		Assert.Equal("Login", LanguageManager.GetLabel("authLogin"));
		// A key with no translation comes back unchanged.
		Assert.Equal("WINDOWS MESSAGE", LanguageManager.GetLabel("WINDOWS MESSAGE"));
		Assert.Equal("Saved 3 figures.", LanguageManager.GetReplacedLabel("spawnexsaved", "3"));
	}

	[Fact]
	public void ServerLoadActivatesALanguageOnceTheReplyComes()
	{
		Fixture.Play(0);
		Gateway.Init(Fixture.Url, "/ulib/", "gateway.php");
		List<string> raised = new List<string>();
		System.Action<string> handler = raised.Add;
		LanguageManager.TranslationChanged += handler;
		LanguageLoader.Init(false);
		// A server load raises nothing until the player settles and the reply is handled.
		Assert.Empty(raised);
		Player.Settle();
		LanguageManager.TranslationChanged -= handler;
		Assert.Equal(new[] { "en" }, raised);
	}

	[Fact]
	public void LanguageButtonChangesEveryLabel()
	{
		string spanish = Fixture.Play(2, "click es");
		Assert.Contains("button \"Ejecutar\"", spanish);
		Assert.Contains("label \"Borra la lista.\"", spanish);
		Assert.Contains("button \"Guardar\"", spanish);
		Assert.DoesNotContain("Clears the list.", spanish);
		Player.Execute("click en");
		Assert.Contains("button \"Run\"", Player.Screen());
	}
}
