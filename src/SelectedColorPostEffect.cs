/*
 * Full-screen image effect that renders each camera frame through a material built from shader,
 * passing progress to it.
 */
using UnityEngine;

public class SelectedColorPostEffect : MonoBehaviour
{

    public static bool Disabled;

    public float progress = 1f;
    public Shader shader;

    private Material material = null;

    private void Awake(){}

    private void Start()
    {

        // Without image effect support or a supported shader, the component turns itself off and
        // sets the shared Disabled flag, which this class only sets to true.
        if (!SystemInfo.supportsImageEffects)
        {
            enabled = false;
            Disabled = true;
            return;
        }

        if (!shader || !shader.isSupported)
        {
            enabled = false;
            Disabled = true;
            return;
        }

        if (material == null)
        {
            material = new Material(shader);
            material.hideFlags = HideFlags.HideAndDontSave;
        }

    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // Clamped into 0..1 each frame, so 1.4 is sent as 1, before being passed as _progress.
        progress = Mathf.Clamp01(progress);
        material.SetFloat("_progress", progress);

        Graphics.Blit(source, destination, material);
    }
}
