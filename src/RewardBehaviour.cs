/*
 * Shows a reward popup for three seconds after AddReward. Each frame, renderers and texts take an
 * alpha of Clamp01(progress), so they stay opaque until the last second. During the first second,
 * the numbers count from the current values toward the new ones. When the countdown runs out, the
 * renderers are hidden and all four values are reset to 0.
 */
using UnityEngine;

public class RewardBehaviour : MonoBehaviour {

    public TextMesh expMesh;
    public TextMesh softMesh;
    public TextMesh messageMesh;
    public Renderer[] renderers;

    float duration = 3.0f;
    float progress = 0;

    float currentExp = 0;
    float currentSoft = 0;
    float newExp = 0;
    float newSoft = 0;



	void Awake () 
    {
	}
	
	void Update () 
    {
        if (progress > 0)
        {
            progress -= Time.deltaTime;

            foreach (Renderer r in renderers)
            {
                Helper.UpdateEnabled(r, true);
                // Setting sharedMaterial's color changes every object that uses the same material.
                r.sharedMaterial.color = new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(progress));
            }

            expMesh.color = new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(progress));
            softMesh.color = new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(progress));
            messageMesh.color = new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(progress));

            // For example, k is 0 at progress 3, 0.5 at 2.5 and 1 from 2 downward. Counting starts
            // from currentExp and currentSoft, which this class only sets to 0.
            float k = 1 - Mathf.Clamp01(progress - 2.0f);

            expMesh.text = Mathf.RoundToInt(Mathf.Lerp(currentExp, newExp, k)).ToString();
            softMesh.text = Mathf.RoundToInt(Mathf.Lerp(currentSoft, newSoft, k)).ToString();
        }
        else
        {
            foreach (Renderer r in renderers)
            {
                Helper.UpdateEnabled(r, false);
            }
            currentExp = 0;
            currentSoft = 0;
            newExp = 0;
            newSoft = 0;
        }
	}

    /// <summary>
    /// A call while a popup is running restarts the countdown and replaces the target values.
    /// </summary>
    public void AddReward(int exp, int soft)
    {
        progress = duration;
        newExp = exp;
        newSoft = soft;
    }
}
