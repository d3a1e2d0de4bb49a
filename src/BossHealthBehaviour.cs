using UnityEngine;

public class BossHealthBehaviour : MonoBehaviour {
    public Renderer Bar;
    public Renderer BarLerp;
    public float Progress {
        get;
        set;
    }

    float lerpPos;

    /// <summary>
    /// Loads the prefab from Resources on each call, so every call creates a new bar.
    /// </summary>
    public static BossHealthBehaviour Init() {
        GameObject g = Instantiate(Resources.Load("Missions/BossHealth/prefab")) as GameObject;
        BossHealthBehaviour behaviour = g.GetComponent<BossHealthBehaviour>();
        return behaviour;
    }

    void Awake() {
        // Parenting to the main camera keeps the bar on screen; this fails if no camera is tagged
        // MainCamera.
        transform.parent = Camera.main.transform;
    }

    void Update() {
        // The trailing bar snaps up at once when progress rises, and only falls behind when
        // progress drops, moving 0.2 per second toward it.
        if (Progress > lerpPos) {
            lerpPos = Progress;
        }
        lerpPos = GUIPlus.Lerp(lerpPos, Progress, Time.deltaTime * 0.2f);
        // Both values are clamped to 0..1 before going to the shader, so Progress may run outside
        // that range.
        Bar.material.SetFloat("_progress", Mathf.Clamp01(Progress));
        BarLerp.material.SetFloat("_progress", Mathf.Clamp01(lerpPos));
    }
}
