using System.Linq;
using System.Xml;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using Xunit;

// Issue 7: rules the filled gaps carry where the match and the web calls rest on them.
public class OwnGapsTests
{
	[Fact]
	public void PlayerAndRoomPropertiesAreSetSyncedAndReadBack()
	{
		TestWorld.Reset();
		PluginManager.Init();
		Client.Init(Client.PhotonRegionEnum.Europe, "app", "18"); // GameRoom.Service asks it who is master
		LoadBalancingClient a = new LoadBalancingClient { AutoJoinLobby = true }, b = new LoadBalancingClient { AutoJoinLobby = true };
		a.Connect();
		b.Connect();
		TestWorld.RunUntil(() => { a.Service(); b.Service(); return b.State == ClientState.JoinedLobby && a.State == ClientState.JoinedLobby; });
		a.OpCreateRoom("props", true, true, 4, null, null);
		TestWorld.RunUntil(() => { a.Service(); return a.CurrentRoom != null; });
		b.OpJoinRoom("props");
		TestWorld.RunUntil(() => { b.Service(); return b.CurrentRoom != null; });

		BasePlayer player = a.LocalPlayer;
		player.SetCustomProperty("Team", (int)BasePlayer.TeamEnum.Red);
		player.AddEffectProperty(5);
		player.AddEffectProperty(5);
		player.AddEffectProperty(7);
		player.RemoveEffectProperty(5);
		a.CurrentRoom.SetCustomProperty("StopBot", true);
		TestWorld.Frames(1);
		b.Service();

		BasePlayer seen = b.CurrentRoom.Players[player.ID];
		Assert.Equal((int)BasePlayer.TeamEnum.Red, seen.GetCustomProperty<int>("Team"));
		Assert.Equal(new[] { 7 }, seen.GetCustomProperty<int[]>("Effects"));
		Assert.Equal("none", seen.GetCustomProperty<string>("Team", "none"));
		Assert.True(b.CurrentRoom.GetCustomProperty<bool>("StopBot"));
		Assert.Equal(-1L, b.CurrentRoom.GetCustomProperty<long>("StopBot", -1L));
		a.Disconnect();
		b.Disconnect();
	}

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

		PlayerPrefs.SetString("WebServer", "http://127.0.0.1:1");
		Request("/api/get_stuff", out success, out result, out resultCalled);
		Assert.False(success.Value);
		Assert.False(resultCalled);
		www = new WWW(Options.WebServer + "/api/login", new WWWForm());
		Assert.True(TestWorld.RunUntil(() => www.isDone));
		Assert.Equal(RequestStatusEnum.ErrorInRequest, WebClient.ReadResult(www));
	}
}
