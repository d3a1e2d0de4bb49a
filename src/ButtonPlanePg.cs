/*
 * Plane-mesh button whose own material switches between a normal and an active texture on push and
 * release, and whose shader _progress value follows the reload progress from InputControls.
 */
using UnityEngine;

public class ButtonPlanePg : ButtonPlane
{
    /// <summary>
    /// Builds the button from a prefab and names it after the active texture. Each button gets its
    /// own copy of the material, so texture and progress changes stay local to it. It starts
    /// released and not continuous.
    /// </summary>
    public static ButtonPlanePg InitButton(Texture2D normalTexture, Texture2D activeTexture)
    {
        var b = Instantiate(Resources.Load("PlaneButtons/default_prefab")) as GameObject;
        var h = b.AddComponent<ButtonPlanePg>();
        b.name = activeTexture.name;
        h.normalTexture = normalTexture;
        h.activeTexture = activeTexture;
        h.background = b.AddComponent<MeshRenderer>();
        h.background.sharedMaterial = new Material(Resources.Load("_soul/reload") as Material);
        h.background.sharedMaterial.mainTexture = normalTexture;
        h.Continuously = false;
        h.Release();
        return h;
    }
    public override void Push(int id)
    {
        GUISound.PlayClick();
        background.sharedMaterial.mainTexture = activeTexture;
        pushed = true;
        // The action runs only when something has subscribed to it.
        if (actionEvent != null) actionEvent();
    }
    public override void Release(int id = -1)
    {
        background.sharedMaterial.mainTexture = normalTexture;
        pushed = false;
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();
        // Shows the clamped reload progress only while the button is shown and progress is
        // nonzero; otherwise _progress is set to 1.
        if (NeedShow() && InputControls.Instance != null && InputControls.Instance.reloadProgress != 0)
            background.sharedMaterial.SetFloat("_progress",Mathf.Clamp01(InputControls.Instance.reloadProgress));
        else
            background.sharedMaterial.SetFloat("_progress", 1);
    }
}
