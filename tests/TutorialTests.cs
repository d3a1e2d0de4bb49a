using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class TutorialTests
{
	readonly ITestOutputHelper o;
	public TutorialTests(ITestOutputHelper o) { this.o = o; }

	static TutorialMain.StateEnum Stage { get { return GUIManager.Instance.Tutorial.State; } }

	static void Click(string what)
	{
		Assert.True(TestWorld.RunUntil(() => GUIScreen.Controls.Any(c => c.Enabled && (c.Text == what || c.Texture == what || c.Style == what))), what);
		Assert.True(GUIScreen.Click(what), what);
		TestWorld.Frames(2);
	}

	void Show(int frames)
	{
		for (int i = 0; i < frames; i++)
		{
			TestWorld.Frames(1);
			if (i % 10 == 0) o.WriteLine(Stage + " " + (Soul.Instance == null ? "" : Soul.Instance.transform.position.ToString() + " a" + Client.Instance.Player.CurrentArmor.Value + " h" + Client.Instance.Player.CurrentHealth.Value + " max" + Client.Instance.Player.MaxArmor.Value + "/" + Client.Instance.Player.MaxHealth.Value
				+ " shoot" + Soul.Instance.Shooting + " ammo" + Client.Instance.Player.CurrentGunInfo.ElapsedBullets + " dolls " + string.Join(",", UnityEngine.Object.FindObjectsOfType<TrainingDoll>().Select(d => d.name + d.transform.position + typeof(TrainingDoll).GetField("currentHp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(d))) + " av" + Client.Instance.Player.AttachedAvatar.transform.position + " gun" + (Client.Instance.Player.AttachedAvatar.gunPrefabInfo == null ? "-" : Client.Instance.Player.AttachedAvatar.gunPrefabInfo.transform.position.ToString()) + " sv" + Soul.Instance.ShootingVector + " bullets " + string.Join(",", UnityEngine.Object.FindObjectsOfType<Bullet>().Where(b => b.Visible).Select(b => b.transform.position.ToString()))));
		}
	}

	[Fact]
	public void FirstFightIsPlayedThroughWithTheSticks()
	{
		TestWorld.Reset();
		Scenes.Register();
		Application.LoadLevel("login");
		TestWorld.Frames(1);
		Assert.True(TestWorld.RunUntil(() => GUIScreen.Controls.Any(c => c.Kind == "TextField")));
		GUIScreen.Type("Learner");
		Click("Register");
		Click("Play");
		GUIScreen.Touch(new Vector2(640, 360)); TestWorld.Frames(2);
		GUIScreen.Touch(new Vector2(640, 360)); TestWorld.Frames(2);
		Click("Start");
		Click("No");
		Assert.True(TestWorld.RunUntil(() => Application.loadedLevelName == "map" && GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.MoveToWaypoint1, 20f));
		foreach (var to in new[] { new Vector2(392, 504), new Vector2(392, 504), new Vector2(392, 504) })
		{
			var st = Stage;
			GUIScreen.Touch(new Vector2(320, 504), to, 10);
			Assert.True(TestWorld.RunUntil(() => Stage != st));
			Show(30);
		}
		GUIScreen.Touch(new Vector2(960, 504), new Vector2(1032, 504), 10);
		Show(100);
		var g = PlayerInterface.inst.GearButtonManager;
		o.WriteLine("gear arrow " + g.ArrowPosition);
		foreach (var kv in g.Slots) foreach (var b in kv.Value) o.WriteLine(kv.Key + " " + b.Gear.Key + " " + b.ScreenPosition);
		o.WriteLine("card arrow " + PlayerInterface.inst.PlayerCardManager.ArrowPosition);
		o.WriteLine("weapon " + PlayerInterface.inst.WeaponManager.ScreenPosition);
		foreach (var b in InputControls.buttons) o.WriteLine("button " + b.name + " " + b.Position() + " " + b.NeedShow());
		Assert.True(TestWorld.RunUntil(() => Stage == TutorialMain.StateEnum.OpenGears));
		TestWorld.Frames(20);
		GUIScreen.Touch(new Vector2(1177, 288)); 
		Show(20);
		GUIScreen.Touch(new Vector2(1161, 202));
		Show(40);
		o.WriteLine(GUIScreen.Dump());
		GUIScreen.Touch(new Vector2(960, 504), new Vector2(1032, 504), 1);
		Show(150);
		o.WriteLine(GUIScreen.Dump());
		Assert.True(TestWorld.RunUntil(() => Stage == TutorialMain.StateEnum.NeedHeal));
		TestWorld.Frames(30);
		foreach (var kv in g.Slots) foreach (var b in kv.Value) o.WriteLine(kv.Key + " " + b.Gear.Key + " " + b.ScreenPosition + " " + g.State);
		o.WriteLine(GUIScreen.Dump());
		GUIScreen.Touch(new Vector2(1240, 360));
		Assert.True(TestWorld.RunUntil(() => Stage == TutorialMain.StateEnum.Practice1));
		for (Transform t = Client.Instance.Player.AttachedAvatar.gunPrefabInfo.transform; t != null; t = t.parent) o.WriteLine("chain " + t.name + " " + t.localPosition + " " + t.localScale + " " + t.localRotation + " " + t.position);
		TestWorld.Frames(100);
		GUIScreen.Touch(new Vector2(960, 504), new Vector2(1032, 504), 15);
		Show(600);
		o.WriteLine(GUIScreen.Dump());
		o.WriteLine(GUIScreen.Dump());
	}
}
