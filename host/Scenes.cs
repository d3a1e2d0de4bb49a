// The scenes of the start: the objects each one holds that the code finds by name or needs wired;
// everything else the code creates itself.
using System;
using UnityEngine;

public static class Scenes
{
	/// <summary>
	/// Program calls this once, before Application.LoadLevel("login"); each builder below runs
	/// under the scene name it is registered with here.
	/// </summary>
	public static void Register()
	{
		PlayerLoop.RegisterScene("login", Login);
		PlayerLoop.RegisterScene("char", Char);
		PlayerLoop.RegisterScene("map", Map);
	}

	/// <summary>
	/// Creates a named object under parent when one is given, so a builder can nest paths such as
	/// fortune_wheel/segments in a single expression.
	/// </summary>
	static GameObject Make(string name, Transform parent = null)
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.parent = parent;
		return go;
	}

	/// <summary>
	/// The camera is tagged MainCamera; Login asks for a perspective camera, while Char and Map ask
	/// for orthographic ones.
	/// </summary>
	static Camera MainCamera(bool orthographic)
	{
		GameObject go = Make("Main Camera");
		go.tag = "MainCamera";
		Camera cam = go.AddComponent<Camera>();
		cam.orthographic = orthographic;
		return cam;
	}

	static void Login()
	{
		MainCamera(false);
		GameObject login = Make("Login");
		// Plane is created as a child of Login and assigned to the LoginGui's Plane field in the
		// same statement.
		login.AddComponent<LoginGui>().Plane = Make("Plane", login.transform).transform;
	}

	static void Char()
	{
		MainCamera(true);
		Make("CharScene").AddComponent<CharScene>();
		// The inner Make runs first, so pedestal is created as a child of pedestal_parent;
		// segments under fortune_wheel and text under fortune_arrow are built the same way.
		Make("pedestal", Make("pedestal_parent").transform);
		Make("blackFon");
		Transform segments = Make("segments", Make("fortune_wheel").transform).transform;
		// This creates ten bars, fortune_wheel0 to fortune_wheel9, all under segments.
		for (int i = 0; i < 10; i++) Bar("fortune_wheel" + i, segments);
		Make("text", Make("fortune_arrow").transform).AddComponent<TextMesh>();
	}

	static void Map()
	{
		MainCamera(true).gameObject.AddComponent<SelectedColorPostEffect>();
		GameObject scene = Make("MapScene");
		// MapScene is looked up by name in the assembly that holds LoginGui, and the component is
		// added by that Type rather than through a generic call.
		scene.AddComponent(typeof(LoginGui).Assembly.GetType("MapScene"));
		scene.AddComponent<BulletPool>();
		scene.AddComponent<MaterialPool>();

		Transform ui = Make("Interface").transform;
		PlayerInterface hud = ui.gameObject.AddComponent<PlayerInterface>();
		// The HUD's arrays and curves get empty values rather than being left unset.
		hud.bonusMaterials = new PlayerInterface.BonusMaterial[0];
		hud.battleStatusMaterials = new PlayerInterface.BattleStatus[0];
		hud.bannersCurve = new AnimationCurve();
		hud.bannerSizeCurve = new AnimationCurve();
		hud.winnerCurve = new AnimationCurve();
		hud.healthBar = Bar("healthBar", ui);
		hud.armorBar = Bar("armorBar", ui);
		hud.healthValue = Text("healthValue", ui);
		hud.armorValue = Text("armorValue", ui);
		hud.messageNoBullets = Text("messageNoBullets", ui);
		hud.stickBaseMove = Bar("stickBaseMove", ui);
		hud.stickBaseShoot = Bar("stickBaseShoot", ui);
		hud.stickMove = Bar("stickMove", ui);
		hud.stickShoot = Bar("stickShoot", ui);
		hud.FonLeftTop = Bar("FonLeftTop", ui);
		GameObject banner = Make("bannerSpree", ui);
		hud.bannerSpree = banner.AddComponent<BattleBannerBehaviour>();
		hud.bannerSpree.text = Text("text", banner.transform);
		// image and background take the MeshRenderer that Bar added, read through the GameObject's
		// renderer property.
		hud.bannerSpree.image = Bar("image", banner.transform).renderer;
		hud.bannerSpree.background = Bar("background", banner.transform).renderer;

		GameObject list = Make("ListPlayers", ui);
		list.AddComponent<PlayerCardsManager>();
		// ListPlayers and GearButtons each get their own child named ingame_arrow: the names
		// repeat, but the parents differ.
		Bar("ingame_arrow", list.transform);

		GameObject gear = Make("GearButtons", ui);
		gear.AddComponent<GearButtonsManager>();
		Bar("ingame_arrow", gear.transform);
		Transform bot = Make("botPanel", gear.transform).transform;
		Text("text", Make("hard", bot).transform);
		Text("text", Make("soft", bot).transform);

		GameObject select = Make("WeaponSelect", ui);
		select.AddComponent<WeaponSelectManager>();
		foreach (string n in new[] { "l_arrow", "r_arrow", "schroll", "Quad" }) Bar(n, select.transform);
		Text("text", select.transform);
	}

	// An object with a renderer and its material (whose shader properties the code sets).
	static GameObject Bar(string name, Transform parent)
	{
		GameObject go = Make(name, parent);
		// Every bar gets a MeshRenderer whose material is built from a null shader.
		go.AddComponent<MeshRenderer>().material = new Material((Shader)null);
		return go;
	}

	static TextMesh Text(string name, Transform parent)
	{
		// Text objects are built on Bar, so each one carries a MeshRenderer and material in
		// addition to its TextMesh.
		GameObject go = Bar(name, parent);
		return go.AddComponent<TextMesh>();
	}
}
