using UnityEngine;

/// <summary>
/// Holds the text mesh, image renderer and background renderer that display a banner.
/// </summary>
public class BattleBannerBehaviour : MonoBehaviour
{
	public TextMesh text;
	public Renderer image;
	public Renderer background;

}
