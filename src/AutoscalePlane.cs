/*
 * Every frame, sets x scale to y scale times the texture's width/height, so a 512×256 texture with
 * y scale 2 gives x scale 4.
 */
using UnityEngine;

public class AutoscalePlane : MonoBehaviour {
    void Update() {

        if (renderer.sharedMaterial == null || renderer.sharedMaterial.mainTexture == null)
            return;

        var texRatio = (float)renderer.sharedMaterial.mainTexture.width / renderer.sharedMaterial.mainTexture.height;
        Helper.UpdateLocalScale(transform, new Vector3(transform.localScale.y * texRatio, transform.localScale.y, transform.localScale.z));
    }
}
