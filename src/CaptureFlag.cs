/*
 * Holds inspector references to a capture flag's renderers and its gray, blue and red mark
 * objects.
 */
using UnityEngine;

public class CaptureFlag : MonoBehaviour
{
	public Renderer dress;
	
	public Renderer progress;
	
	public GameObject markGray;
	
	public GameObject markBlue;
	
	public GameObject markRed;
}
