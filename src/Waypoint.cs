/*
 * Holds a destination object for other code; Start and Update are empty.
 */
using UnityEngine;

public class Waypoint : MonoBehaviour
{
    public GameObject destination;

    void Start()
    {
	
    }
	
    void Update()
    {
	
    }
}
