/*
 * Plays the pickup visuals: Collect swaps the spawn effect for the take effect and stops particle
 * emission, and Update then eases the cube's scale toward zero every frame.
 */
using UnityEngine;

public class CollectObject : MonoBehaviour
{
    public GameObject Cube;
    public ParticleSystem[] Particles;
    public GameObject TakeEffect;
    public GameObject SpawnEffect;

    float scale;
    bool collected;

    public void Collect()
    {
        // Shrinking starts from the cube's current x scale.
        scale = Cube.transform.localScale.x;
        collected = true;
        SpawnEffect.SetActive(false);
        TakeEffect.SetActive(true);
        foreach(ParticleSystem system in Particles)
            system.enableEmission = false;
    }

    void Update()
    {
        if(collected)
        {
            scale = GUIPlus.Lerp(scale, 0, Time.deltaTime*3);
            Cube.transform.localScale = Vector3.one * scale;
        }
    }
}
