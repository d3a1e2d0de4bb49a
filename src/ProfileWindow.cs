/*
 * Shows a player's profile in the left half of the screen and their equipped character model in
 * the right half. Load stores the profile and picks the gear shown on the model. Update recomputes
 * the layout rectangles and hands the right half to GUIManager as the area where the model can be
 * rotated. Draw uses the rectangle and padding computed in Update.
 */
using UniLinq;
using UnityEngine;

public class ProfileWindow : Window {
    public ProfileInfo info;
    public ProfileWindow() {
    }

    public void Load(ProfileInfo info)
    {
        this.info = info;
        // For each slot this takes the highest-level item the player's level allows: with weapons
        // at levels 1, 5 and 10 and player level 7, the level-5 weapon is chosen.
        var w = info.Weapons.OrderByDescending(o => o.Level).FirstOrDefault(o => o.Level <= info.Level);
        var h = info.Armors.OrderByDescending(o => o.Level).FirstOrDefault(o => o.Slot == EquipItem.SlotEnum.Headgear && o.Level <= info.Level);
        var b = info.Armors.OrderByDescending(o => o.Level).FirstOrDefault(o => o.Slot == EquipItem.SlotEnum.Body && o.Level <= info.Level);
        var l = info.Armors.OrderByDescending(o => o.Level).FirstOrDefault(o => o.Slot == EquipItem.SlotEnum.Legs && o.Level <= info.Level);
        // If nothing qualifies, the lowest-level item of that slot from the global stock is used
        // instead. First throws if the stock has no such item.
        if (w == null)
            w = StuffManager.Instance.Guns.OrderBy(o => o.Level).First();
        if (h == null)
            h = StuffManager.Instance.Armors.OrderBy(o => o.Level).First(o => o.Slot == EquipItem.SlotEnum.Headgear);
        if (b == null)
            b = StuffManager.Instance.Armors.OrderBy(o => o.Level).First(o => o.Slot == EquipItem.SlotEnum.Body);
        if (l == null)
            l = StuffManager.Instance.Armors.OrderBy(o => o.Level).First(o => o.Slot == EquipItem.SlotEnum.Legs);
        CharScene.Instance.ShowCustomSkin(w, h, b, l);
    }


    public override void Draw()
    {
        Graphics.DrawTexture(scrollPos, Loader.GetTexture("0"), GUIManager.Instance.BackgroundMaterial);
        var s1 = new GUIStyle() { padding = GUIPlus.GetOffset(padd) };
        GUILayout.BeginArea(scrollPos, s1);
        GUILayout.Label(info.Name, GUIPlus.BigStyle("center"));
        GUILayout.Label(L._(info.IsPremium ? "account_premium_unlim" : "account_standard"), "center");
        GUILayout.Label(L._("player_level", info.Level), "center");
        // The "0.0%" format multiplies by 100, so 0.523 shows as 52.3%.
        DrawRow(L._("profiler_percent"), info.WinPercent.ToString("0.0%"));
        DrawRow(L._("profiler_games"), info.Games);
        DrawRow(L._("profiler_wins"), info.Wins);
        DrawRow(L._("profiler_kills"), info.Kills);
        DrawRow(L._("profiler_deaths"), info.Deaths);
        DrawRow(L._("profiler_assists"), info.Assists);


        DrawRow(L._("profile_headshot"), info.Headshots);
        Profile.Instance.DrawProfileLague(info);
        GUILayout.EndArea();
    }

    void DrawRow(string name, object text)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(name, "left");
        GUILayout.Label(text.ToString(), "right");
        GUILayout.EndHorizontal();
        // GetLastRect returns the horizontal group just closed, so the 3-pixel underline runs
        // along the bottom of the row.
        Rect lastRect = GUILayoutUtility.GetLastRect();
        GUI.DrawTexture(new Rect(lastRect.x, lastRect.yMax - 3, lastRect.width, 3), Loader.GetTexture("cs_underline"), ScaleMode.StretchToFill);
    }

    public override void Update()
    {
        padd = Screen.height * 0.02f;
        pos = new Rect(0, GUIManager.Instance.TopPanelSize, Screen.width, Screen.height - GUIManager.Instance.TopPanelSize);
        // The stats column takes the left half of the area below the top panel.
        scrollPos = new Rect(0, pos.y, pos.width * 0.5f, pos.height);
        GUIManager.Instance.RotateRect = new Rect(scrollPos.xMax, scrollPos.y, Screen.width - scrollPos.width, scrollPos.height);
        GUIManager.Instance.LockRotate = false;
    }


}
