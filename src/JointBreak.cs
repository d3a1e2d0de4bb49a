/*
 * On Awake, creates a hidden effect from effectPrefab, or from a default resource, at effectPos in
 * local space and parents it to this object. When a joint on the object breaks, the effect is
 * shown and destroyed after one second. JointInfo simply pairs a joint with an object.
 */
using UnityEngine;

[System.Serializable]
public class JointInfo
{
    public Joint joint;
    public GameObject obj;
}

public class JointBreak : MonoBehaviour
{
    public Vector3 effectPos;
    public GameObject effectPrefab;

    GameObject effect;

    void Awake()
    {
        if (effectPrefab == null)
        {
            effectPrefab = Resources.Load("Effects/garbage_destroy/default_prefab") as GameObject;
        }

        effect = Instantiate(effectPrefab) as GameObject;
        effect.transform.localRotation = Quaternion.identity;
        effect.transform.position = transform.TransformPoint(effectPos);
        effect.transform.parent = transform;
        effect.SetActive(false);
    }

    void Update()
    {
        // sqrMagnitude 10000 means more than 100 units from the world origin; past that the object
        // destroys itself.
        if (transform.position.sqrMagnitude > 10000)
        {
            Destroy(gameObject);
        }
    }

    void OnJointBreak(float breakForce)
    {
        if (effect != null)
        {
            effect.SetActive(true);
            Destroy(effect, 1.0f);
        }
    }
}
