/*
 * Shows or hides the Target object when Switch is called.
 */
using UnityEngine;

public class Enabler : MonoBehaviour {
    
    public GameObject Target;
	
	public void Switch(bool value) 
	{
		Target.SetActive(value);
	}
}
