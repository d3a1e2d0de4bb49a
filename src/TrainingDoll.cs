/*
 * Target dummy that takes damage and, when its hit points reach zero, turns into a ragdoll pushed
 * by the killing hit. Awake must run first: it fills the hit points, sets up a kinematic rigidbody
 * and the idle and hit animations that TakeDamage later plays and stops. IsDestroyed reads
 * currentHp, so every hit after the killing one returns early.
 */
using UnityEngine;

public class TrainingDoll : MonoBehaviour 
{
    public GameObject objectToDestroy;
    
    public float Hp = 160;
    
    public bool IsDestroyed
    {
        get { return currentHp == 0; }
    }

    
    private float currentHp;

    private Rigidbody rigidBody;

    private Animation anima;

    public void Awake()
    {
        currentHp = Hp;
        rigidBody = rigidbody;
        if (rigidBody == null)
        {
            rigidBody = gameObject.AddComponent<Rigidbody>();
        }

        // Kinematic and without gravity, the doll stays where it is placed until its parts become
        // a ragdoll.
        rigidBody.useGravity = false;
        rigidBody.isKinematic = true;
        rigidBody.drag = 0.5f;

        rigidBody.interpolation = RigidbodyInterpolation.Interpolate;
        rigidBody.collisionDetectionMode = CollisionDetectionMode.Continuous;
        rigidBody.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotation;

        anima = gameObject.GetComponentInChildren<Animation>();
        // The hit clip runs at four times speed on layer 2, above the idle clip on layer 1, so
        // playing it does not stop the idle.
        anima["maniken_take_damage"].speed = 4f;
        anima["maniken_no_weapon_idle"].layer = 1;
        anima["maniken_take_damage"].layer = 2;
       
        anima.Play("maniken_no_weapon_idle");
    }
    
    public void TakeDamage(float damage, Gun.MechEnum type, Vector3 vector)
    {
        if (IsDestroyed)
        {
            return;
        }
        
        anima.Play("maniken_take_damage");

        // Example with Hp 160: 30 left and 50 damage gives 0, so the doll dies; negative damage
        // heals, but never above Hp.
        currentHp = Mathf.Clamp(currentHp - damage, 0, Hp);
        if (currentHp == 0)
        {
            Destroy(objectToDestroy);
            rigidBody.isKinematic = true;
            
            this.collider.enabled = false;
            
            anima.Stop();
            anima.enabled = false;

            // Every part is switched to a rigidbody in a first pass, before the second pass
            // applies any force.
            foreach (var r in GetComponentsInChildren<BodyRagdoll>())
            {
                r.RigidbodySwitch(true);
            }

            foreach (var r in GetComponentsInChildren<BodyRagdoll>())
            {
                r.StartRagdoll(true,false);
                // Here vector is the explosion centre, lowered by half a unit; in the other branch
                // it is the impulse direction, scaled by 5.
                if (type == Gun.MechEnum.HandGrenade || type == Gun.MechEnum.Launcher || type == Gun.MechEnum.Melee)
                {
                    r.rigidbody.AddExplosionForce(500, vector - Vector3.up * 0.5f, 1);
                }
                else
                {
                    r.rigidbody.AddForce(vector*5, ForceMode.Impulse);
                }
            }
        }
    }
}
