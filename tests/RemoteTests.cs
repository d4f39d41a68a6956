using System.Collections.Generic;
using ULIB;
using UnityEngine;
using Xunit;

public class RemoteTests
{
	[Fact]
	public void CallReachesTheServerAndItsReplyComesOnALaterFrame()
	{
		Fixture.Play(0);
		Gateway.Init(Fixture.Url, "/ulib/", "gateway.php");
		object saved = null, loaded = null;
		// The frame counter is read before the calls so the test can show the reply arrives on a
		// later frame, not inside Call.
		int calledAt = Engine.Frames, repliedAt = -1;
		Gateway.GetSender().Call("Spawn", "Save", new Dictionary<int, MySpawn> { { 0, new MySpawn() }, { 1, new MySpawn() } }, reply => { saved = reply; repliedAt = Engine.Frames; });
		Gateway.GetSender().Call("MyObject", "LoadMesh", "tower", reply => loaded = reply);
		Assert.Null(saved);
		Player.Settle();
		Assert.Equal(2, saved);
		Assert.True(repliedAt > calledAt);
		Assert.Equal(8, ((Mesh)loaded).vertices.Length);
	}

	[Fact]
	public void RefusedConnectionIsLoggedAsAnError()
	{
		Fixture.Play(0);
		List<string> errors = new List<string>();
		Application.RegisterLogCallback((message, trace, type) => { if (type == LogType.Error) errors.Add(message); });
		// Nothing is expected to answer on port 1, so the callback never runs and an error is
		// logged instead.
		Gateway.Init("http://127.0.0.1:1", "/ulib/", "gateway.php");
		bool called = false;
		Gateway.GetSender().Call("ScoreTable", "LoadScore", true, reply => called = true);
		Player.Settle();
		Assert.False(called);
		Assert.Contains(errors, e => e.StartsWith("Gateway call ScoreTable.LoadScore failed"));
	}
}
