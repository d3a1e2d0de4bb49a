using ExitGames.Client.Photon;
using UnityEngine;

/// <summary>
/// Holds the left and right text meshes and the icon of a battle message; Start and Update do
/// nothing.
/// </summary>
public class BattleTextBehaviour : MonoBehaviour
{
	public TextMesh leftText;
	public TextMesh rightText;
	public Renderer icon;
	void Start ()
	{
	}
	
	void Update ()
	{
	}
}
