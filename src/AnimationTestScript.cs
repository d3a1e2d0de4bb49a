/*
 * Cross-fades two assigned clips from an on-screen slider. OnGUI shows both clip names and the
 * slider value, and Update turns that value into two weights that sum to 1. OnEnable puts six
 * named shooting and grenade states on layer 1 in blend mode at triple speed.
 */
using UnityEngine;

public class AnimationTestScript : MonoBehaviour {
    float blend = 0;
    /// <summary>
    /// Curve factor for the slider mapping. It stays 0 until the first OnGUI sets it to 0.125, so
    /// the mapping is linear until then.
    /// </summary>
    float magic;

    public AnimationClip clip1;
    public AnimationClip clip2;

    void OnEnable() {
        string[] names = { "shoot_front", "shoot_up", "shoot_down", "grenade_up", "grenade_front", "grenade_down" };
        foreach (string name in names) {
            animation[name].blendMode = AnimationBlendMode.Blend;
            animation[name].layer = 1;
            animation[name].speed = 3;
        }
    }

    void OnGUI() {
        GUIPlus.CheckFontSize();
        GUILayout.BeginArea(GUIPlus.ScreenRect);
        if (clip1 == null || clip2 == null) {
            GUILayout.Label("wrong names");
        } else {
            GUILayout.BeginHorizontal();
            GUILayout.Label(clip1.name, GUILayout.MinWidth(Screen.width * 0.2f));
            GUILayout.FlexibleSpace();
            GUILayout.Label(blend.ToString(), GUILayout.Width(Screen.width * 0.3f));
            GUILayout.FlexibleSpace();
            GUILayout.Label(clip2.name, GUILayout.MinWidth(Screen.width * 0.2f));
            GUILayout.EndHorizontal();

            magic = 0.125f;
            blend = GUILayout.HorizontalSlider(blend, 0, 1, GUILayout.Width(Screen.width));
            if (GUILayout.Button("restart")) {
                animation.Stop(clip1.name);
                animation.Stop(clip2.name);
            }
        }
        GUILayout.EndArea();
    }

    void Update() {
        if (clip1 != null && clip2 != null) {
            // clip2 gets b²·m + b·(1−m). With m 0.125 and b 0.5 that is 0.03125 + 0.4375 =
            // 0.46875, which leaves 0.53125 for clip1; b of 0 and 1 map to themselves.
            animation.Blend(clip2.name, blend * blend * magic + blend * (1 - magic), 0);
            animation.Blend(clip1.name, 1 - (blend * blend * magic + blend * (1 - magic)), 0);
        }
    }
}
