/*
 * Each frame, in edit mode too, turns this object to face Target, or its parent when Target is
 * unset, keeping world up.
 */
using UnityEngine;
 
[ExecuteInEditMode]
public class LookAtMe : MonoBehaviour 
{
 
    public GameObject Target;
 
    void Start () 
    {
      
    }
 
    // Update is called once per frame
    void Update () 
    {
        if (Target!=null)
        {
            transform.LookAt(Target.transform, Vector3.up);
        }
        else if (transform.parent!=null)
        {
            transform.LookAt(transform.parent, Vector3.up);
        }
        
    }
}
