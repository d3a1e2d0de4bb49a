/*
 * Holds the two text meshes that TeamScoreManager fills with ally (blue) and enemy (red) frag
 * totals.
 */
using UnityEngine;

public class TeamScore : MonoBehaviour
{
    public TextMesh RedText;
    public TextMesh BlueText;
}
