/*
 * Unit tests for the command and menu managers, driven straight through their static members
 * without the player. Commands reach objects registered by name, so each test registers its own
 * Target before building UCommands. The menu test builds a small tree, runs its points one by one
 * and checks which keys are current after each step. It also checks the index and menu-change
 * events that the runs raise.
 */
using System;
using System.Collections.Generic;
using ULIB;
using ULIB.Models;
using Xunit;

public class CommandMenuTests
{
	/// <summary>
	/// Records what commands do to it: a field and a property to set, and a method that logs its
	/// two arguments joined, so ("a", 1) gives "a1".
	/// </summary>
	public class Target
	{
		public string field = "";
		public int Property { get; set; }
		public List<object> calls = new List<object>();
		public void Method(string text, int number) { calls.Add(text + number); }
	}

	/// <summary>
	/// Every command built here aims at the name "t". Parameters and value stay null unless given.
	/// </summary>
	private static UCommand Command(string member, object[] parameters = null, object value = null)
	{
		return new UCommand { target = "t", member = member, parameters = parameters, value = value };
	}

	[Fact]
	public void CommandsCallMethodsAndSetFieldsAndPropertiesOfTheLastTarget()
	{
		// Two objects are registered under the same name, and the test expects only the later one
		// to receive the commands.
		Target old = new Target(), target = new Target();
		CommandManager.AddTarget("t", old);
		CommandManager.AddTarget("t", target);
		CommandManager.Execute(new List<UCommand> { Command("Method", new object[] { "a", 1 }), Command("field", value: "set"), Command("Property", value: 7) });
		Assert.Equal(new object[] { "a1" }, target.calls);
		Assert.Equal("set", target.field);
		Assert.Equal(7, target.Property);
		Assert.Empty(old.calls);
		// A member the target lacks is expected to throw MissingMemberException.
		Assert.Throws<MissingMemberException>(() => CommandManager.Execute(new List<UCommand> { Command("Nothing") }));
	}

	[Fact]
	public void MenuRunsItsPointsEntersASubmenuAndComesBack()
	{
		Target target = new Target();
		CommandManager.AddTarget("t", target);
		// The menu manager is registered as a target too, so a menu point's command can set its
		// Index.
		CommandManager.AddTarget("menu", MenuManager.GetInstance());
		CommandManager.AddCommands(new Dictionary<int, UCommand> { { 1, Command("Method", new object[] { "kept", 1 }) } }, true);
		// Both calls use id 1. Since point 2 later logs only "kept1", adding with false is
		// expected to leave the existing command in place.
		CommandManager.AddCommands(new Dictionary<int, UCommand> { { 1, Command("Method", new object[] { "not kept", 2 }) } }, false);
		List<int> changes = new List<int>(), indexes = new List<int>();
		// The handlers are kept in variables so that the same delegates can be removed after the
		// last run.
		Action<int> onMenu = changes.Add, onIndex = indexes.Add;
		MenuManager.OnChangeMenu += onMenu;
		MenuManager.OnChangeIndex += onIndex;
		// Points 2 and 3 are children of point 1. Point 2 runs stored command 1 by id plus its own
		// command, and point 3 sets the menu Index back to 0.
		MenuManager.Menu = new Dictionary<int, UMenu>
		{
			{ 1, new UMenu { id = 1, parent = 0, label = "sub" } },
			{ 2, new UMenu { id = 2, parent = 1, label = "run", commandIds = new List<int> { 1 }, commands = new List<UCommand> { Command("field", value: "own") } } },
			{ 3, new UMenu { id = 3, parent = 1, label = "back", commands = new List<UCommand> { new UCommand { target = "menu", member = "Index", value = 0 } } } }
		};
		// Id 1 already exists and is expected to be skipped, so its label stays "sub", while point
		// 4 joins the top level.
		MenuManager.AddPoints(new Dictionary<int, UMenu> { { 1, new UMenu { id = 1, label = "ignored" } }, { 4, new UMenu { id = 4, label = "added" } } }, false);
		Assert.Equal(new[] { 1, 4 }, MenuManager.GetCurrentMenu().Keys);
		Assert.Equal("sub", MenuManager.Menu[1].label);

		MenuManager.Run(MenuManager.Menu[1]);
		Assert.Equal(new[] { 2, 3 }, MenuManager.GetCurrentMenu().Keys);
		MenuManager.Run(MenuManager.Menu[2]);
		Assert.Equal(new object[] { "kept1" }, target.calls);
		Assert.Equal("own", target.field);
		MenuManager.Run(MenuManager.Menu[3]);
		MenuManager.OnChangeMenu -= onMenu;
		MenuManager.OnChangeIndex -= onIndex;
		Assert.Equal(new[] { 1, 4 }, MenuManager.GetCurrentMenu().Keys);
		// The index is expected to go to 1 on entering the submenu and back to 0, with two menu
		// changes in all.
		Assert.Equal(new[] { 1, 0 }, indexes);
		Assert.Equal(2, changes.Count);
	}
}
