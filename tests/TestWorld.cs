using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in, the Photon loopback and the game's singletons are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts over for each test: empty PlayerPrefs, no objects, no Photon rooms, and the web server
// stand-in (one per run) set as the game's web server.
static class TestWorld
{
	static GameServer.Server server;

	public static GameServer.Server Server { get { return server; } }

	public static void Reset()
	{
		if (server == null)
		{
			server = new GameServer.Server();
			server.Start();
		}
		// Outputs built outside the tree (--artifacts-path) cannot find src/Resources upward: take it beside tests/.
		if (PlayerLoop.ResourcesRoot == "") PlayerLoop.ResourcesRoot = Path.GetFullPath(Path.Combine(Here(), "..", "src", "Resources"));
		NewProcess();
		PlayerLoop.PrefsPath = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".txt");
		PlayerPrefs.SetString("WebServer", server.Url);
		// The client refuses a match result within 30 s of the last one; a new process starts without it.
		typeof(WebClient).GetField("prevGameDataSend", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
	}

	static string Here([System.Runtime.CompilerServices.CallerFilePath] string file = "") { return Path.GetDirectoryName(file); }

	// A second start of the program on the same preferences file (saved as a quit saves them).
	public static void Restart()
	{
		PlayerPrefs.Save();
		string prefs = PlayerLoop.PrefsPath;
		NewProcess();
		PlayerLoop.PrefsPath = prefs;
	}

	// What a new process starts without: the engine's state, the loopback's rooms, the loaded catalogue
	// (with it the bots' waypoint maps) and the local account.
	static void NewProcess()
	{
		PlayerLoop.Reset();
		ExitGames.Client.Photon.LoopbackServer.Reset();
		typeof(StuffManager).GetProperty("Instance").SetValue(null, null);
		typeof(LocalAccount).GetField("inst", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
	}

	// An account past the tutorial on the server stand-in, for this device (a start then logs in to it).
	public static GameServer.Account Veteran(Action<GameServer.Account> setup = null)
	{
		var a = new GameServer.Account { Uid = WebClient.GetUID(), Nickname = Session.NewName(), Soft = 500, Hard = 50, Elo = 1000, TutorStage = 303,
			PremiumUntil = DateTime.UtcNow, QuestsUpdate = DateTime.UtcNow.AddDays(1), WheelNext = DateTime.UtcNow.AddDays(1) };
		a.Weapons.UnionWith(new[] { "rifle1", "melee1" });
		a.Armors.UnionWith(new[] { "head1", "body1", "legs1" });
		if (setup != null) setup(a);
		lock (server.Accounts)
		{
			a.Id = 1000 + server.Accounts.Count;
			server.Accounts[a.Uid] = a;
		}
		return a;
	}

	// The program's start: the scenes, then the first one.
	public static void StartGame()
	{
		Scenes.Register();
		Application.LoadLevel("login");
		Frames(1);
	}

	// Waits for an enabled control of that text, texture or style, clicks it, and runs the frames it reacts in.
	public static void Click(string what)
	{
		Press(c => c.Text == what || c.Texture == what || c.Style == what, c => Assert.True(GUIScreen.Click(what), what), what);
	}

	// Touches the centre of the first enabled control that fits (a row, a tab, one of two controls of a text).
	public static void Touch(Func<GUIScreen.Control, bool> fits)
	{
		Press(fits, c => GUIScreen.Touch(c.Rect.center), "control");
	}

	// A request that begins between two frames disables the menu for the frame that takes the press, which is then
	// lost, as on the device: the press is made again, as a user would.
	static void Press(Func<GUIScreen.Control, bool> fits, Action<GUIScreen.Control> press, string what)
	{
		do
		{
			GUIScreen.Control target = null;
			Assert.True(RunUntil(() => (target = GUIScreen.Controls.FirstOrDefault(c => c.Enabled && fits(c))) != null), what);
			press(target);
			Frames(1);
		}
		while (GUIScreen.Controls.Any(fits) && !GUIScreen.Controls.Any(c => c.Enabled && fits(c)));
		Frames(1);
	}

	// Presses the key until it has done what it should (a key pressed while a request runs is lost, too).
	public static void Key(KeyCode key, Func<bool> done)
	{
		Assert.True(RunUntil(() =>
		{
			GUIScreen.Key(key);
			Frames(3);
			return done();
		}), key.ToString());
	}

	// Types into the focused (or the only) text field, again until it shows the text (a disabled field drops it).
	public static void Type(string text)
	{
		Assert.True(RunUntil(() =>
		{
			if (GUIScreen.Controls.Any(c => c.Kind.StartsWith("Text") && c.Text == text)) return true;
			GUIScreen.Type(text);
			return false;
		}), text);
	}

	public static void Frames(int n)
	{
		for (int i = 0; i < n; i++) PlayerLoop.RunFrame();
	}

	// Runs frames until the condition holds; WWW answers arrive on other threads, so it waits a little.
	public static bool RunUntil(Func<bool> done, float seconds = 10f)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(seconds);
		while (!done())
		{
			if (DateTime.UtcNow > end) return false;
			PlayerLoop.RunFrame();
			System.Threading.Thread.Sleep(2);
		}
		return true;
	}
}
