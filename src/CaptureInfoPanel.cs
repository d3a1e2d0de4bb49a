/*
 * Holds inspector references to red and blue text meshes and icon renderers; Start and Update do
 * nothing.
 */
using UnityEngine;

public class CaptureInfoPanel : MonoBehaviour
{
	public TextMesh RedText;
	
	public TextMesh BlueText;
	
	public Renderer[] Icons;
	
	private void Start()
	{
	}
	
	private void Update()
	{
	}
}
