/*
 * Draws a grenade's predicted arc. Init loads the line object and stores the launch speed and step
 * count, and must run before Draw or StopDraw. Draw samples the ballistic path in 0.2-second steps
 * and raycasts each segment against level and players to find where the line stops. StopDraw hides
 * the line.
 */
using UnityEngine;

internal class GrenadeLine : MonoBehaviour
{
	public void Init(float speed, int accuracy)
	{
		this.grenadeLine = (Instantiate(Resources.Load("grenade_line/grenade_line_p", typeof(GameObject))) as GameObject);
		this.grenadeLine.renderer.material.SetFloat("_all_mult", speed);
		this.speed = speed;
		this.accuracy = accuracy;
	}
	
	public void Draw(Vector2 position, Vector2 direction)
	{
		this.grenadeLine.transform.position = position;
		this.grenadeLine.renderer.material.SetVector("_vector2kick", direction);
		float length = 0f;
		for (int i = 0; i < this.accuracy; i++)
		{
			float time = i * 0.2f;
			float nextTime = (i + 1) * 0.2f;
			// Position at time t is origin plus speed*t*direction, minus a 9.81*t²/2 gravity drop.
			// For speed 10, direction (1,0) and t=0.2, the offset is (2, -0.196). The first
			// segment starts exactly at the origin.
			Vector2 start = (i != 0) ? new Vector2(position.x + this.speed * time * direction.x, position.y + this.speed * time * direction.y - 9.81f * time * time / 2f) : position;
			Vector2 end = new Vector2(position.x + this.speed * nextTime * direction.x, position.y + this.speed * nextTime * direction.y - 9.81f * nextTime * nextTime / 2f);
			RaycastHit raycastHit;
			if (Physics.Raycast(start, (end - start).normalized, out raycastHit, Vector2.Distance(start, end), Helper.GetLayerMask(new LayerEnum[]
			{
				LayerEnum.Level,
				LayerEnum.Player
			})))
			{
				// The shader length is the path walked before this segment plus the distance to
				// the hit, scaled by 0.12. Only a hit turns the renderer on.
				this.grenadeLine.renderer.material.SetFloat("_lenght", (length + Vector2.Distance(start, raycastHit.point)) * 0.12f);
				Helper.UpdateEnabled(this.grenadeLine.renderer, true);
				return;
			}
			length += Vector2.Distance(start, end);
		}
		// With no hit within accuracy steps, the length is fixed at 2 and the renderer's
		// visibility is left as it was.
		this.grenadeLine.renderer.material.SetFloat("_lenght", 2f);
	}
	
	public void StopDraw()
	{
		Helper.UpdateEnabled(this.grenadeLine.renderer, false);
	}
	
	private GameObject grenadeLine;
	
	private Transform parent;
	
	private float speed;
	
	private int accuracy;
}
