/*
 * Drives a jetpack's fire and smoke particles. JetpackEnable sets the start size to power and
 * turns emission off at powers of 0.1 or below. RagdollForce(true) makes Update shrink both sizes
 * by 0.2 per second, clamped to 0..10, until the next JetpackEnable call clears the flag.
 */
using UnityEngine;

public class Jetpack : MonoBehaviour
{
	public Rigidbody ForceTarget;
	public ParticleSystem Fire;
	public ParticleSystem Smoke;
	bool force = false;
    // Use this for initialization
    void Start()
	{
	}
	
	void Update()
	{
		if ( force )
		{
			Fire.startSize = Mathf.Clamp( Fire.startSize - Time.deltaTime * 0.2f, 0, 10 );
			Smoke.startSize = Mathf.Clamp( Smoke.startSize - Time.deltaTime * 0.2f, 0, 10 );
		}
	}
	
	public void JetpackEnable(float power)
    {
		bool enable = power > 0.1f;
		
		Fire.enableEmission = enable;
		Smoke.enableEmission = enable;
		
        Fire.startSize = power;
        Smoke.startSize = power;
		
		force = false;
    }
	
	public void RagdollForce(bool enabled)
	{
		force = enabled;
	}
}
