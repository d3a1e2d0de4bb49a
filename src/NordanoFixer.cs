using UnityEngine;

public class NordanoFixer : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Scales the shader by the x scale of the ancestor eleven levels up; it throws if the
		// hierarchy has fewer levels than that.
		renderer.material.SetFloat("_scale", transform.parent.parent.parent.parent.parent.parent.parent.parent.parent.parent.parent.localScale.x);
	}
}
