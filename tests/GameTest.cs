using System;
using System.IO;
using System.Net;
using System.Net.Http;
using Prime31;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the README's start does: the server stand-in on this machine, the game's HTTP
/// pointed at it through the proxy setting, the splash scene, then the title screen.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected static readonly GameServer.Server server = new GameServer.Server(Path.Combine(AppContext.BaseDirectory, "products.json"));
	readonly StringWriter log = new StringWriter();

	static GameTest()
	{
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + server.Start(0));
	}

	protected GameTest()
	{
		Console.SetOut(log);
		Host.Start(null);
		Wait(5);
	}

	public void Dispose()
	{
		FacebookAndroid.logout();
		Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
	}

	protected string Log { get { return log.ToString(); } }
	protected static void Tap(string name) { Host.Tap(name); }
	protected static void Wait(float seconds) { Engine.Run(seconds); }
	protected static string Show() { return Host.Show(); }
	protected static T Find<T>(string name) { return GameObject.Find(name).GetComponent<T>(); }

	/// <summary>Runs frames until the condition holds, failing after the given game time.</summary>
	protected static void WaitFor(Func<bool> condition, float seconds = 60)
	{
		for (float t = 0; t < seconds && !condition(); t += Engine.FrameTime)
			Engine.Step();
		Assert.True(condition());
	}
}
