using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Options -> language, as a user drives it: the texts reload in the chosen language, and a restart keeps it.
public class LanguageTests
{
	static bool Shown(string text)
	{
		return GUIScreen.Controls.Any(c => c.Text == text);
	}

	[Fact]
	public void ChoosingFrenchReloadsTheTextsAndARestartKeepsIt()
	{
		TestWorld.Reset();
		TestWorld.Veteran();
		TestWorld.StartGame();
		TestWorld.Click("burger");
		TestWorld.Click("Options");
		Assert.True(Shown("English") && Shown("Coins"));
		TestWorld.Click("arrow_right");
		Assert.True(TestWorld.RunUntil(() => Shown("Français") && Shown("Langue") && Shown("Pièces")));

		TestWorld.Restart();
		TestWorld.StartGame();
		Assert.True(TestWorld.RunUntil(() => Shown("Jouer") && Shown("Armurerie"), 20f));
	}

	// A device language the game has no texts for (kept as its language setting) shows English, and opening the
	// Options switches nothing.
	[Fact]
	public void OpeningTheOptionsOnALanguageWithoutTextsKeepsIt()
	{
		TestWorld.Reset();
		const int japanese = 22; // the engine's SystemLanguage.Japanese
		TestWorld.Veteran(a => PlayerPrefs.SetInt("language", japanese));
		TestWorld.StartGame();
		TestWorld.Click("burger");
		TestWorld.Click("Options");
		Assert.True(TestWorld.RunUntil(() => Shown("English") && Shown("Coins")));
		Assert.Equal(japanese, PlayerPrefs.GetInt("language"));
	}
}
