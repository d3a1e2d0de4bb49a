/*
 * Gives each ragdoll bone its physics and gore. On Awake a BodyRagdoll records its collider and
 * rigidbody as ComponentInfo and destroys them. RigidbodySwitch rebuilds or re-strips those
 * components. StartRagdoll then adds and configures a CharacterJoint or ConfigurableJoint, or
 * tears the joints down and hides fractures. When a joint breaks, every MeatObject fracture is
 * shown with a random start and looped effect, blood is spawned at it, and a local killer is
 * credited once. Joints connect to connectedObject's rigidbody, so the neighbour's rigidbody must
 * be restored before StartRagdoll(true).
 */
using System;
using UnityEngine;

[Serializable]
public class MeatObject
{
    public Renderer MeatRenderer;
    public GameObject StartEffects;
    public GameObject LoopedEffects;

    /// <summary>
    /// Within each effect group that has children, deactivates every child and then activates one
    /// at random. Random.Range with int bounds excludes the maximum, so with 3 children the index
    /// is 0, 1 or 2.
    /// </summary>
    public void Enable()
    {
        if (MeatRenderer != null)
            MeatRenderer.enabled = true;
        
        if (StartEffects != null && StartEffects.transform.childCount>0)
        {

            foreach ( Transform t in StartEffects.transform )
                t.gameObject.SetActive(false);

            StartEffects.transform.GetChild( UnityEngine.Random.Range(0, StartEffects.transform.childCount) ).gameObject.SetActive(true);
        }

        if (LoopedEffects != null && LoopedEffects.transform.childCount > 0)
        {
            foreach (Transform t in LoopedEffects.transform)
                t.gameObject.SetActive(false);

            LoopedEffects.transform.GetChild( UnityEngine.Random.Range(0, LoopedEffects.transform.childCount) ).gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Hides the renderer and deactivates every effect child without choosing a replacement.
    /// </summary>
    public void Disable()
    {
        if (MeatRenderer != null)
            MeatRenderer.enabled = false;

        if (StartEffects != null && StartEffects.transform.childCount > 0)
        {
            foreach (Transform t in StartEffects.transform)
                t.gameObject.SetActive(false);
        }

        if (LoopedEffects != null && LoopedEffects.transform.childCount > 0)
        {
            foreach (Transform t in LoopedEffects.transform)
                t.gameObject.SetActive(false);
        }
    }
}

public class BodyRagdoll : MonoBehaviour
{
    public JointTypeEnum JointType;
    public Rigidbody ConnectedBody;

    /// <summary>
    /// The inspector range applies only to the serialized value; the ConfigurableJoint branch of
    /// StartRagdoll can still use 0.001 or infinity instead.
    /// </summary>
    [Range(0.001f, float.PositiveInfinity)]
    public float breakForce = 20f;
    public MeatObject[] fractures;

    //Settings:
    public float lowTwistLimit;

    public float highTwistLimit;

    public float swing1Limit;
    public float swing2Limit;

    public ConfigurableJointMotion xMotion;
    public ConfigurableJointMotion yMotion;
    public ConfigurableJointMotion zMotion;
    public ConfigurableJointMotion angularxMotion;
    public ConfigurableJointMotion angularyMotion;
    public ConfigurableJointMotion angularzMotion;

    public JointProjectionMode projectionMode;
    public float projectionDistance;
    public float projectionAngle;

    //END Settings


    public BasePlayer Killer;

    /// <summary>
    /// Keeps the neighbour's GameObject, because the Rigidbody that ConnectedBody points to can be
    /// destroyed by StoreComponent; StartRagdoll reads the rigidbody again from this object.
    /// </summary>
    public GameObject connectedObject;

    public string colliderInfoType;
    public string rigidbodyInfoType;

    //Generic components
    ComponentInfo colliderInfo;

    ComponentInfo rigidbodyInfo;

    /// <summary>
    /// connectedObject must be captured before StoreComponent runs, since storing destroys the
    /// rigidbodies that ConnectedBody refers to.
    /// </summary>
    protected virtual void Awake()
    {
        if (ConnectedBody != null)
            connectedObject = ConnectedBody.gameObject;

        StoreComponent(collider, ref colliderInfo);
        StoreComponent(rigidbody, ref rigidbodyInfo);
    }

    /// <summary>
    /// Snapshots the component through Helper.GetComponentInfo and then destroys it. A null
    /// component leaves info untouched, so an earlier snapshot survives repeated calls.
    /// </summary>
    void StoreComponent(Component component, ref ComponentInfo info)
    {
        if (component == null)
            return;

        info = Helper.GetComponentInfo(component);
        Destroy(component);
    }

    void RestoreComponent(ComponentInfo info)
    {
        if (info == null)
            return;

        Helper.RestoreComponent(info, gameObject);

    }

    /// <summary>
    /// Enabling restores only components that are absent, rigidbody first and then collider, and
    /// makes the body dynamic with gravity. Disabling snapshots and destroys both again.
    /// </summary>
    public void RigidbodySwitch(bool enable)
    {
        if (enable)
        {
            if (rigidbody == null)
                RestoreComponent(rigidbodyInfo);

            if (collider == null)
                RestoreComponent(colliderInfo);

            if (rigidbody != null)
            {
                rigidbody.isKinematic = false;
                rigidbody.useGravity = true;
            }
        }
        else
        {
            StoreComponent(collider, ref colliderInfo);
            StoreComponent(rigidbody, ref rigidbodyInfo);
        }
    }
    
    public void StartRagdoll(bool enable, bool weakBones)
    {
        gameObject.layer = enable ? 11 : 8;

        if (enable)
        {
            if (JointType == JointTypeEnum.CharacterJoint)
            {
                CharacterJoint targetJoint = gameObject.GetComponent<CharacterJoint>();

                if (targetJoint == null)
                    targetJoint = gameObject.AddComponent<CharacterJoint>();

                // This branch always uses breakForce for both force and torque; weakBones and the
                // blood option affect only the ConfigurableJoint branch.
                targetJoint.breakForce = breakForce;
                targetJoint.breakTorque = breakForce;

                if (connectedObject != null)
                {
                    targetJoint.connectedBody = connectedObject.rigidbody;
                    ConnectedBody = connectedObject.rigidbody;
                }
                // Exceptions while setting limits are logged and not rethrown, so the joint keeps
                // the connection already made.
                try
                {
                    targetJoint.lowTwistLimit = new SoftJointLimit() { limit = lowTwistLimit };
                    targetJoint.highTwistLimit = new SoftJointLimit() { limit = highTwistLimit };

                    // Swing limits are clamped to 0..180, so 200 becomes 180; twist limits are
                    // passed through unclamped.
                    targetJoint.swing1Limit = new SoftJointLimit() { limit = Mathf.Clamp(swing1Limit, 0, 180) };
                    targetJoint.swing2Limit = new SoftJointLimit() { limit = Mathf.Clamp(swing2Limit, 0, 180) };
                }
                catch (Exception e) { Debug.LogException(e); }
            }

            if (JointType == JointTypeEnum.ConfigurableJoint)
            {
                ConfigurableJoint targetJoint = gameObject.GetComponent<ConfigurableJoint>();
				
                if (targetJoint == null)
                    targetJoint = gameObject.AddComponent<ConfigurableJoint>();

                if (connectedObject != null)
                {
                    targetJoint.connectedBody = connectedObject.rigidbody;
                    ConnectedBody = connectedObject.rigidbody;
                }

                targetJoint.xMotion = xMotion;
                targetJoint.yMotion = yMotion;
                targetJoint.zMotion = zMotion;	
                targetJoint.angularXMotion = angularxMotion;
                targetJoint.angularYMotion = angularyMotion;
                targetJoint.angularZMotion = angularzMotion;
				
                targetJoint.projectionMode = projectionMode;
                targetJoint.projectionDistance = projectionDistance;
                targetJoint.projectionAngle = projectionAngle;
				
                // Later checks override earlier ones: with weakBones true and blood disabled the
                // result is infinity, so the joint never breaks and no fractures appear.
                float force = breakForce;

                if (weakBones)
                    force = 0.001f;

                if (!Options.IsBloodEnabled)
                    force = float.PositiveInfinity;

                targetJoint.breakForce = force;
                targetJoint.breakTorque = force;
            }
        }
        else
        {
			// Fractures are hidden before the joints are destroyed; the loop reads fractures, so
			// the array must be assigned.
			foreach (var item in fractures)
				item.Disable();
				
            Destroy(gameObject.GetComponent<ConfigurableJoint>());
            Destroy(gameObject.GetComponent<CharacterJoint>());
        }
    }

    /// <summary>
    /// Unity sends this when a joint on this object breaks. Every fracture is shown and blood is
    /// placed at its meat renderer.
    /// </summary>
    private void OnJointBreak(float breakForce)
    {
		foreach (var item in fractures)
		{
			item.Enable();
			SpawnProjector( item.MeatRenderer.gameObject );
		}
		
		// Killer is cleared after ApplyCoolDeath, so a later joint break on the same bone does not
		// call it again.
		if (Killer != null && Killer is LocalPlayer)
		{
			((LocalPlayer)Killer).ApplyCoolDeath();
			Killer = null;
		}
    }

    /// <summary>
    /// Places a blood decal at the parent's x and y with z fixed at 2; null parents are skipped,
    /// and subclasses may override this to spawn nothing.
    /// </summary>
    protected virtual void SpawnProjector(GameObject parent)
    {
        if (parent == null)
            return;
        
        EffectPool.Instance.SpawnBloodOnWall(new Vector3(parent.transform.position.x, parent.transform.position.y, 2f));
    }
}
