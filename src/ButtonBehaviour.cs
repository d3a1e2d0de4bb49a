/*
 * Forwards trigger enter and exit to onCollision as true or false, together with the other
 * collider's game object.
 */
using UnityEngine;

public class ButtonBehaviour : MonoBehaviour {

    public event System.Action<bool, GameObject> onCollision;
    
    public Animation animaButton; 
        
	void Start () 
	{

	}
	
	void Update () 
	{

	}
	 
    void OnTriggerEnter(Collider other) 
	{
        onCollision(true, other.collider.gameObject);
    }
    
    void OnTriggerExit(Collider other) 
	{
        onCollision(false, other.collider.gameObject);
    }
}
