/*
 * Runs a wearable shell made of IronShellParts. AttachAvatar removes the marker arrow and sends
 * every part toward the target avatar. Once Update sees all parts attached, it hides the avatar's
 * renderers tagged "bodyRenderer", makes the animator always animate and sets scale factor 0.22.
 * DetachAvatar, also called from Awake at the origin, spawns a green arrow, moves the shell to the
 * drop point and frees the parts. It also undoes the avatar changes, using scale factor 0.2. While
 * the arrow exists, ArrowsUpdate points it from the local player toward the shell whenever the
 * shell is off screen.
 */
using UnityEngine;
using System.Linq;

public class IronShellBody : MonoBehaviour
{
	public bool IsAttached { get; set; }
	GamePlayer HolderPlayer
	{
		get { return (GamePlayer)HolderAvatar.Player; }
	}
	public AvatarBase HolderAvatar { get; set; }
	public IronShellParts[] parts;
	
	GameObject arrowObject;
	
	public void AttachAvatar(AvatarBase target)
	{
		if (arrowObject != null)
		{
			Destroy(arrowObject);
			arrowObject = null;
		}
		
		HolderAvatar = target;
		
		foreach (var item in parts)
			item.AttachAvatar(HolderAvatar);
	}
	
	void Awake()
	{
		DetachAvatar( Vector3.zero );
	}
	
	public void DetachAvatar (Vector3 dropPosition)
	{
		
		if (arrowObject != null)
		{
			Destroy(arrowObject);
		}
		
		arrowObject = Instantiate( Resources.Load("PlaneButtons/arrow_prefab") ) as GameObject;
		arrowObject.renderer.material.color = Color.green;
		
		// Parts save their world position before the root moves and restore it afterwards, so they
		// stay where they were. Their rest target then becomes dropPosition.
		foreach (var item in parts)
			item.SavePos();
		
		transform.position = dropPosition;
		
		foreach (var item in parts)
		{
			item.LoadPos();
			item.MoveDefaulPos(dropPosition);
			item.DetachAvatar();
		}

		IsAttached = false;

		if (HolderAvatar != null)
		{
			HolderAvatar.LocalScaleFactor = 0.2f;

			foreach (var item in HolderAvatar.gameObject.GetComponentsInChildren<Renderer>())
			{
				if (item.tag == "bodyRenderer")
					Helper.UpdateEnabled(item, true);
			}
			HolderAvatar.Animator.cullingType = AnimationCullingType.BasedOnRenderers;
			HolderAvatar = null;
		}
	}
	
	void ArrowsUpdate()
	{
		if (Client.Instance == null || Client.Instance.LocalPlayer == null || Client.Instance.LocalPlayer.AttachedAvatar == null)
			return;
		
		float arrow_size = Screen.height * 0.1f;
		
		var screenPoint = (Vector2)Camera.main.WorldToScreenPoint(transform.position);
		var screenPos = (Vector2)Camera.main.WorldToScreenPoint(Client.Instance.LocalPlayer.AttachedAvatar.transform.position + Vector3.up);
		
		Vector2 direction = Vector2.ClampMagnitude( screenPoint - screenPos, Screen.height * 0.3f );
		
		Vector3 newScreenPos = screenPos + direction;
		
		bool inscreen = GUIPlus.ScreenRect.Contains( screenPoint );
		
		// The arrow is shown only while the shell's screen point lies outside GUIPlus.ScreenRect.
		Helper.UpdateEnabled( arrowObject.renderer, !inscreen );
		
		var arrowRect = new Rect(newScreenPos.x, newScreenPos.y, arrow_size, arrow_size);
		
		Helper.ScreenToWorld(arrowObject.transform, arrowRect, -0.99f);
		
		arrowObject.transform.up = direction.normalized;
	}
	
	void Update()
	{
		if (arrowObject != null)
		{
			ArrowsUpdate();
		}
		
		if (HolderAvatar == null)
		 	return;

		// All returns true for an empty parts array, so a shell with no parts counts as attached
		// at once.
		var all_attached = parts.All( o => o.Attached );
		
		// The IsAttached guard makes the renderer and scale switch run once per attach rather than
		// every frame.
		if (!IsAttached && all_attached)
		{
			foreach (var item in HolderAvatar.gameObject.GetComponentsInChildren<Renderer>())
			{
				if (item.tag == "bodyRenderer")
					Helper.UpdateEnabled(item, false);
			}

			IsAttached = true;
			HolderAvatar.Animator.cullingType = AnimationCullingType.AlwaysAnimate;
			HolderAvatar.LocalScaleFactor = 0.22f;
		}
	}
}
