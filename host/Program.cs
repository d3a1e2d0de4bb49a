// The start: the engine player's part. Starts the game server stand-in, registers the scenes, loads
// "login" and runs frames on a fixed step, reading commands one a line from stdin or a file:
// screen | click <text or texture name> | touch <x> <y> [seconds] | drag <x1> <y1> <x2> <y2> [seconds] | type <text> |
// key <KeyCode> [seconds] | wait <seconds> | quit. A held touch or key lasts while the next commands run frames.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

static class Program
{
	static void Main(string[] args)
	{
		// The server stand-in keeps its accounts beside the preferences file between starts.
		string serverData = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(PlayerLoop.PrefsPath)), "gameserver.json");
		// With SERVERS_PORT set, the first start serves the web server on that port and Photon on the next one;
		// a later start, finding the port taken, uses both.
		int port;
		int.TryParse(Environment.GetEnvironmentVariable("SERVERS_PORT"), out port);
		var server = new GameServer.Server(port);
		server.Load(serverData);
		try { server.Start(); }
		catch (System.Net.HttpListenerException) { server = null; }
		if (server != null && port != 0) ExitGames.Client.Photon.LoopbackServer.Serve(port + 1);
		if (server == null) ExitGames.Client.Photon.LoopbackServer.RelayPort = port + 1;
		PlayerPrefs.SetString("WebServer", server != null ? server.Url : "http://127.0.0.1:" + port);
		Scenes.Register();
		Application.LoadLevel("login");
		Frames(1);

		TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
		var lines = new BlockingCollection<string>();
		new Thread(() => { string l; while ((l = input.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();

		while (!PlayerLoop.QuitRequested)
		{
			string line;
			if (lines.TryTake(out line)) Command(line.Trim());
			else if (lines.IsCompleted) Application.Quit();
			else Frames(1);
		}
		PlayerLoop.RunFrame();
		if (server == null) return;
		server.Stop();
		server.Save(serverData);
	}

	// Runs n frames, each at most as fast as the fixed step in real time.
	static void Frames(int n)
	{
		for (int i = 0; i < n && !PlayerLoop.QuitRequested; i++)
		{
			var watch = Stopwatch.StartNew();
			PlayerLoop.RunFrame();
			int left = (int)(PlayerLoop.FixedStep * 1000 - watch.ElapsedMilliseconds);
			if (left > 0) Thread.Sleep(left);
		}
	}

	static void Command(string line)
	{
		int sp = line.IndexOf(' ');
		string cmd = sp < 0 ? line : line.Substring(0, sp), arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
		switch (cmd)
		{
			case "": break;
			case "screen": Console.WriteLine(GUIScreen.Dump()); break;
			case "click": if (!GUIScreen.Click(arg)) Console.WriteLine("no control: " + arg); Frames(2); break;
			case "type": GUIScreen.Type(arg); Frames(2); break;
			case "touch": float[] t = Numbers(arg, 3); GUIScreen.Touch(new Vector2(t[0], t[1]), null, t[2]); Frames(2); break;
			case "drag": float[] d = Numbers(arg, 5); GUIScreen.Touch(new Vector2(d[0], d[1]), new Vector2(d[2], d[3]), d[4]); Frames(2); break;
			case "key": string[] k = arg.Split(' '); GUIScreen.Key((KeyCode)Enum.Parse(typeof(KeyCode), k[0], true), k.Length > 1 ? Numbers(k[1], 1)[0] : 0); Frames(2); break;
			case "wait": Frames((int)Math.Ceiling(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture) / PlayerLoop.FixedStep)); break;
			case "quit": Application.Quit(); break;
			default: Console.WriteLine("commands: screen, click <text>, touch <x> <y> [seconds], drag <x1> <y1> <x2> <y2> [seconds], type <text>, key <KeyCode> [seconds], wait <seconds>, quit"); break;
		}
	}

	// The numbers of an argument, missing ones 0.
	static float[] Numbers(string arg, int count)
	{
		string[] parts = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		var n = new float[count];
		for (int i = 0; i < count && i < parts.Length; i++) n[i] = float.Parse(parts[i], System.Globalization.CultureInfo.InvariantCulture);
		return n;
	}
}
