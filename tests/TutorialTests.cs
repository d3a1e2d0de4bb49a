using System.Linq;
using UnityEngine;
using Xunit;

// The tutorial's first fight as a new player plays it, with held and dragged touches on the sticks and
// gear buttons (the points of the tutorial's command sequence): walk, shoot, gears, grenade, heal, the
// dummies; then back in char the shop step is offered.
public class TutorialTests
{
	static TutorialMain.StateEnum Stage { get { return GUIManager.Instance.Tutorial.State; } }

	// A touch at (x, y) dragged to (toX, toY) and held for seconds (screen pixels, top-left origin); then
	// frames until the touch is lifted and the tutorial is at the next stage.
	static void Touch(float x, float y, float toX, float toY, float seconds, TutorialMain.StateEnum next)
	{
		GUIScreen.Touch(new Vector2(x, y), new Vector2(toX, toY), seconds);
		Assert.True(TestWorld.RunUntil(() => Input.touchCount == 0 && Stage == next), next.ToString());
		TestWorld.Frames(30);
	}

	[Fact]
	public void NewPlayerPassesTheFirstFightWithTheSticksAndGetsBackToChar()
	{
		TestWorld.Reset();
		TestWorld.StartGame();
		TestWorld.Type("Learner");
		TestWorld.Click("Register");
		TestWorld.Click("Play");
		Touch(640, 360, 640, 360, 0, TutorialMain.StateEnum.Lesson2);
		Touch(640, 360, 640, 360, 0, TutorialMain.StateEnum.FirstPlay);
		TestWorld.Click("Start");
		TestWorld.Click("No");
		Assert.True(TestWorld.RunUntil(() => Stage == TutorialMain.StateEnum.MoveToWaypoint1, 20f));

		Touch(320, 504, 392, 504, 3, TutorialMain.StateEnum.MoveToWaypoint2);     // left stick to the right
		Touch(320, 504, 392, 504, 3, TutorialMain.StateEnum.MoveToWaypoint3);
		Touch(320, 504, 392, 504, 3, TutorialMain.StateEnum.Shoot1);
		Touch(960, 504, 1032, 504, 3, TutorialMain.StateEnum.OpenGears);           // right stick to the right
		Touch(1177, 288, 1177, 288, 0, TutorialMain.StateEnum.BuyGrenade);         // gear panel arrow
		Touch(1161, 202, 1161, 202, 0, TutorialMain.StateEnum.GrenadeThrow);       // grenade
		Touch(960, 504, 1032, 504, 0.5f, TutorialMain.StateEnum.NeedHeal);         // grenade stick, let go
		Assert.True(Client.Instance.Player.CurrentHealth.Value < 100);
		Touch(1240, 360, 1240, 360, 0, TutorialMain.StateEnum.Practice1);          // health pack
		Assert.Equal(100, Client.Instance.Player.CurrentHealth.Value);
		Touch(960, 504, 1032, 504, 10, TutorialMain.StateEnum.EndTutorial1);       // shoot the two dummies

		Assert.True(TestWorld.RunUntil(() => Application.loadedLevelName == "char"
			&& GUIScreen.Controls.Any(c => c.Text == "Go to the shop" && c.Enabled), 20f));
	}
}
