/*
 * Draws editor gizmos for one waypoint object: a colored sphere marks its kind, and a yellow line
 * runs to each linked object. A larger red sphere flags any link whose ends are too close
 * together.
 */
using System.Collections.Generic;
using UnityEngine;

public class Edges : MonoBehaviour
{
    public bool isReaspawn = false;
    public bool isGround = false;
    public bool isPOI = false;

    public List<GameObject> edges = new List<GameObject>();

    void OnDrawGizmos()
    {
        // POI takes priority over respawn, and respawn over ground, when several flags are set.
        // With no flag set, no marker sphere is drawn.
        if (isPOI)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(transform.position, 0.2f);
        }
        else
            if (isReaspawn)
            {
                Gizmos.color = Color.cyan;
                Gizmos.DrawSphere(transform.position, 0.2f);
            }
            else
                if (isGround)
                {
                    Gizmos.color = Color.black;
                    Gizmos.DrawSphere(transform.position, 0.2f);
                }

        foreach (var edge in edges.ToArray())
        {
            Gizmos.color = Color.yellow;
            if (edge != null)
            {
                Gizmos.DrawLine(transform.position, edge.transform.position);
                // Links shorter than 0.5 units are flagged at this end.
                if (Vector3.Distance(edge.transform.position, transform.position) < 0.5f)
                {
                    Gizmos.color = Color.red;
                    Gizmos.DrawSphere(transform.position, 0.3f);
                }
            }
        }
    }
}
