using System;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

// Drives the login's web calls as LoginGui does: PluginManager.Init makes the persistent objects
// (WebClient among them), then the catalogue, the login, the registration and the player's data.
static class Session
{
	public static void Start()
	{
		TestWorld.Reset();
		PluginManager.Init();
		L.Init(Options.Language.ToString());
		bool? stuff = null;
		// The catalogue loads first, in the login's order; a false answer fails the start.
		WebClient.Instance.StartCoroutine(WebClient.RequestStuff(ok => stuff = ok));
		Assert.True(TestWorld.RunUntil(() => stuff.HasValue) && stuff.Value);
	}

	public static string NewName()
	{
		// A capital P followed by the first 8 hex digits of a GUID, for example P1a2b3c4d: 9
		// characters, different on each call.
		return "P" + Guid.NewGuid().ToString("N").Substring(0, 8);
	}

	public static int CheckName(string name)
	{
		int? result = null;
		WebClient.Instance.StartCoroutine(WebClient.CheckNickname(name, r => result = r));
		Assert.True(TestWorld.RunUntil(() => result.HasValue));
		return result.Value;
	}

	public static RequestStatusEnum Register(string name)
	{
		RequestStatusEnum? result = null;
		WebClient.Instance.StartCoroutine(WebClient.Register(name, r => result = r));
		Assert.True(TestWorld.RunUntil(() => result.HasValue));
		return result.Value;
	}

	public static int Login()
	{
		int? result = null;
		WebClient.Instance.StartCoroutine(WebClient.Login(r => result = r));
		Assert.True(TestWorld.RunUntil(() => result.HasValue));
		return result.Value;
	}

	public static bool RequestData()
	{
		bool? result = null;
		WebClient.RequestData(ok => result = ok);
		Assert.True(TestWorld.RunUntil(() => result.HasValue));
		return result.Value;
	}

	// A new device registers under a fresh name and logs in with its data loaded.
	public static CharacterData NewPlayer()
	{
		Start();
		Assert.Equal(RequestStatusEnum.Ok, Register(NewName()));
		Assert.Equal(0, Login());
		Assert.True(RequestData());
		return WebClient.Instance.CharacterData;
	}
}

// The web client's rules every call rests on: the server's status and transport errors, and the game's
// errors sent to the server's log.
public class WebClientTests
{
	/// <summary>
	/// Records all three outcomes, so a test can tell a failed call that still delivered the
	/// server's XML from one whose result callback never ran.
	/// </summary>
	static void Request(string url, out bool? success, out XmlNode result, out bool resultCalled)
	{
		bool? s = null;
		XmlNode r = null;
		bool called = false;
		WebClient.Instance.StartCoroutine(WebClient.Request(false, url, null, ok => s = ok, node => { called = true; r = node; }));
		Assert.True(TestWorld.RunUntil(() => s.HasValue));
		success = s;
		result = r;
		resultCalled = called;
	}

	[Fact]
	public void WebRequestsReportTheServersStatusAndTransportErrors()
	{
		TestWorld.Reset();
		PluginManager.Init();
		// An empty session makes get_user_data fail with status 9 below.
		WebClient.session = string.Empty;
		bool? success;
		XmlNode result;
		bool resultCalled;

		Request("/api/get_stuff", out success, out result, out resultCalled);
		Assert.True(success.Value);
		Request("/api/get_user_data", out success, out result, out resultCalled); // no session
		Assert.False(success.Value);
		Assert.Equal(9, result.GetAttrInt("status"));

		WWW www = new WWW(Options.WebServer + "/api/check_nickname", new WWWForm());
		Assert.True(TestWorld.RunUntil(() => www.isDone));
		Assert.Equal((RequestStatusEnum)4, WebClient.ReadResult(www));

		// Options.WebServer follows this preference, so the next requests go to port 1 of the
		// local host, where the test expects no answer: success is false and the result callback
		// does not run.
		PlayerPrefs.SetString("WebServer", "http://127.0.0.1:1");
		Request("/api/get_stuff", out success, out result, out resultCalled);
		Assert.False(success.Value);
		Assert.False(resultCalled);
		www = new WWW(Options.WebServer + "/api/login", new WWWForm());
		Assert.True(TestWorld.RunUntil(() => www.isDone));
		Assert.Equal(RequestStatusEnum.ErrorInRequest, WebClient.ReadResult(www));
	}

	// A missing resource (the hangar, which CharScene instantiates) reaches the server's post_log.
	[Fact]
	public void AGameErrorReachesTheServersLog()
	{
		TestWorld.Reset();
		// Reset runs first because it fills ResourcesRoot when the value is empty, and that path
		// is the source for the copy made here.
		string original = PlayerLoop.ResourcesRoot, copy = Path.Combine(Path.GetTempPath(), "res-" + Guid.NewGuid().ToString("N"));
		foreach (string f in Directory.GetFiles(original, "*", SearchOption.AllDirectories))
		{
			string to = Path.Combine(copy, Path.GetRelativePath(original, f));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(f, to);
		}
		// Only the copy loses the hangar prefab, so CharScene fails to load it at start.
		File.Delete(Path.Combine(copy, "char_fon", "standart_hangar.prefab"));
		PlayerLoop.ResourcesRoot = copy;
		try
		{
			string uid = WebClient.GetUID();
			lock (TestWorld.Server.Accounts)
				TestWorld.Server.Accounts[uid] = new GameServer.Account { Id = 700, Uid = uid, Nickname = Session.NewName(), TutorStage = 303 };
			TestWorld.StartGame();
			// Each server log line begins with the account id, here 700.
			Assert.True(TestWorld.RunUntil(() => { lock (TestWorld.Server.Accounts) return TestWorld.Server.Logs.Any(l => l.StartsWith("700: ") && l.Contains("CharScene")); }, 20f));
		}
		finally
		{
			// Restored in finally so later tests read the real resources even when the wait fails.
			PlayerLoop.ResourcesRoot = original;
			Directory.Delete(copy, true);
		}
	}
}
