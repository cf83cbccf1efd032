using System.Net;
using System.Net.Sockets;
using Example;
using StubServer;
using UnityEngine;

/// <summary>
/// One start of the game against its own server stand-in: the same scenes and commands as the start
/// (example/), with frames ticked without sleeping and waits bounded in real time.
/// </summary>
public sealed class Session : IDisposable
{
	public const float FrameTime = 0.05f;

	public readonly GameServer Server;
	public readonly Options Options;
	public Player Player { get; private set; }

	public Session(GameServer sharedServer = null, Action<Options> configure = null)
	{
		if (sharedServer == null)
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			Server = new GameServer(port);
			Server.Start();
			owner = true;
		}
		else
		{
			Server = sharedServer;
		}
		BestHTTP.HTTPManager.ClearCookies();
		Options = new Options { Server = Server.Url, PrefsFile = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N") + ".prefs"), FirstScene = "Main", Quiet = true };
		configure?.Invoke(Options);
		Player = new Player(Options);
	}

	private readonly bool owner;

	/// <summary>
	/// Opens Main the way a player gets there: Main without the lock goes to Debug, and Go opens
	/// Main again.
	/// </summary>
	public Session StartMain()
	{
		Player.Start();
		Until(() => Engine.LoadedLevel == "Debug");
		Run("call DebugScreen OnGo");
		Until(() => Engine.LoadedLevel == "Main" && DrasaNia.Managers.GUIManager != null);
		Frames(1);
		return this;
	}

	/// <summary>
	/// A later start of the same device: the same prefs file, the same server.
	/// </summary>
	public Session Restart()
	{
		BestHTTP.HTTPManager.ClearCookies();
		Player = new Player(Options);
		return StartMain();
	}

	public string Run(string command)
	{
		var output = Player.Run(command);
		Frames(1);
		return output;
	}

	public string Screen()
	{
		return Player.Screen();
	}

	public string Map()
	{
		return Player.Map();
	}

	public void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			Player.Frame(FrameTime);
		}
	}

	/// <summary>
	/// Game seconds pass at once.
	/// </summary>
	public void Wait(float seconds)
	{
		Frames((int)Math.Ceiling(seconds / FrameTime));
	}

	/// <summary>
	/// Ticks frames until the condition holds; fails after the real-time limit.
	/// </summary>
	public void Until(Func<bool> condition, double seconds = 20, string what = null)
	{
		var end = DateTime.UtcNow.AddSeconds(seconds);
		while (!condition())
		{
			if (DateTime.UtcNow > end)
			{
				throw new TimeoutException("Timed out waiting for " + (what ?? "a condition") + "\n" + Screen());
			}
			Frames(1);
			Thread.Sleep(1);
		}
	}

	public void UntilScreenShows(string text, double seconds = 20)
	{
		Until(() => Screen().Contains(text), seconds, "'" + text + "' on screen");
	}

	public void Dispose()
	{
		Engine.Reset();
		if (owner)
		{
			Server.Dispose();
		}
		File.Delete(Options.PrefsFile);
	}
}
