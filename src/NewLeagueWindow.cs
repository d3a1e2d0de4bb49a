/*
 * Shows a popup for reaching a new league. Load must supply the score before Draw, which reads its
 * rank name, icon and rewards. The top 20% is the header and the next 50% the icon over a shine.
 * Only nonzero hard and soft rewards are listed, and the reward button closes the window.
 */
using UnityEngine;


public class NewLeagueWindow : Window {
	LadderScore info;

	public void Load(LadderScore score) {
		info = score;
	}

	public override void Draw() {
		base.Draw();
		Rect headerPos = new Rect(pos.x, pos.y, pos.width, pos.height * 0.2f);
		Rect iconPos = new Rect(pos.x, headerPos.yMax, pos.width, pos.height * 0.5f);
		GUI.Label(headerPos, string.Format("<color=#1bF><b>{0}</b></color>\r\n{1}", L._("new_league"), info.RankName), GUIPlus.BigStyle("center"));
		GUI.DrawTexture(Helper.Padd(iconPos, -Screen.height * 0.1f), Loader.GetTexture("shine"), ScaleMode.ScaleToFit);
		GUI.DrawTexture(iconPos, info.Icon, ScaleMode.ScaleToFit);
		GUILayout.BeginArea(Helper.Padd(descriptionPos, padd));
		GUILayout.FlexibleSpace();

		GUILayout.Label(L._("reward"), GUIPlus.BigStyle("left"));
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		// A reward of zero hides its amount and icon; the spacing follows the hard reward only.
		if(info.HardReward > 0) {
			GUILayout.Label(info.HardReward.ToString(), GUIPlus.BigStyle("center"));
			GUIPlus.DrawTexture(Loader.GetTexture("reward_hard"), GUIPlus.FontSizeBig);
			GUILayout.Space(Screen.height * 0.06f);
		}

		if(info.SoftReward > 0) {
			GUILayout.Label(info.SoftReward.ToString(), GUIPlus.BigStyle("center"));
			GUIPlus.DrawTexture(Loader.GetTexture("reward_soft"), GUIPlus.FontSizeBig);
		}

		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.EndArea();

		if(GUI.Button(actualButtonPos, L._("button_reward"), "green_button")) {
			CloseWindow();
		}
	}
}
