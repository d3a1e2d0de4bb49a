/*
 * InitButton creates a button from a prefab, adds a MeshRenderer with a new Transparent/Diffuse
 * material showing the normal texture, and stores both textures on the button.
 */
using UnityEngine;

public class SimpleButton : ButtonPlane
{

	public Renderer Content {get;set;}

	public static SimpleButton InitButton(Texture2D normalTex, Texture2D activeTex)
	{
		GameObject go = Instantiate(Resources.Load("PlaneButtons/default_prefab")) as GameObject;
		
		SimpleButton btn = go.AddComponent<SimpleButton>();
		
		go.name = normalTex.name;
		
		btn.background = go.AddComponent<MeshRenderer>();
		
		// Each button gets its own material, so changing one button's texture leaves the others
		// alone.
		btn.background.sharedMaterial = new Material(Shader.Find("Transparent/Diffuse"));
		btn.background.sharedMaterial.mainTexture = normalTex;
		
		btn.normalTexture = normalTex;
		btn.activeTexture = activeTex;

		return btn;
	}

}
