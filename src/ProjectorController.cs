/*
 * Shows a quad child in front of this object that grows toward a target size and then fades out.
 * Its material is borrowed from MaterialPool and gets the current level's mask textures. When its
 * randomised lifetime ends, it returns the material, destroys the quad and itself, and leaves the
 * current room's projector list.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProjectorController : MonoBehaviour
{
    /// <summary>
    /// Lifetime counts down from lifeTimeStart, so this is true during roughly the first 0.3
    /// seconds.
    /// </summary>
    public bool IsNew { get { return lifeTimeStart - lifetime < 0.3f; } }

    public bool autodestruct;

    public Material materialExample;
    public float startSize;
    public float endSize;

    public float lifetime;
    public float shadeDuration;

    GameObject plane;
    float lifeTimeStart;

    private void Start()
    {
        // Stretches the lifetime randomly by 1 to 1.5 times; for example, 10 becomes 10 to 15
        // seconds.
        lifeTimeStart = lifetime * (Random.value * 0.5f + 1);
        lifetime = lifeTimeStart;

        shadeDuration *= Random.value * 0.5f + 1;

        plane = GameObject.CreatePrimitive(PrimitiveType.Quad);
        Destroy(plane.collider);
        // Starting at zero scale keeps the quad invisible until Update grows it.
        plane.transform.localScale = Vector3.zero;
        plane.transform.parent = transform;

        plane.transform.localPosition = Vector3.forward * 2;
        plane.transform.rotation = Quaternion.Euler(0, 0, Random.value * 360);

        plane.renderer.sharedMaterial = MaterialPool.Instance.GetMaterialInstance(materialExample);
        Color c = plane.renderer.sharedMaterial.color;
        // Alpha is reset because a pooled material may come back already faded.
        c.a = 1f;
        plane.renderer.sharedMaterial.color = c;

        if (Level.Instance != null)
        {
            plane.renderer.sharedMaterial.SetTexture("_cut_mask", Level.Instance.MaskTexture);
            plane.renderer.sharedMaterial.SetTexture("_shadow_mask", Level.Instance.ShadowTexture);
            plane.renderer.sharedMaterial.SetVector("_transform_cut", Level.Instance.MaskVector);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // startSize is reused as the current size, so it moves toward endSize each frame at a rate
        // that scales with endSize.
        startSize = GUIPlus.Lerp(startSize, endSize, Time.deltaTime * endSize * 3);
        Helper.UpdateLocalScale(plane.transform, Vector3.one * startSize);
        
        lifetime -= Time.deltaTime;

        // The quad fades only in the last shadeDuration seconds; for example, shadeDuration 2 and
        // lifetime 1 give alpha 0.5.
        float alpha = Mathf.Clamp01(lifetime / shadeDuration);
        if (alpha < 1)
        {
            Color c = plane.renderer.sharedMaterial.color;
            c.a = alpha;
            plane.renderer.sharedMaterial.color = c;
        }

        if (lifetime < 0)
        {
            MaterialPool.Instance.ReturnMaterialInstance(materialExample, plane.renderer.sharedMaterial);
            Destroy(plane);
            // This destroys only the component; the whole object is destroyed only when
            // autodestruct is set.
            Destroy(this);
            Client.Instance.CurrentRoom.Projectors.Remove(this);

            if (autodestruct)
                Destroy(gameObject);
        }
    }
}
