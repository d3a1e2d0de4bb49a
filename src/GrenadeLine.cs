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
		float num = 0f;
		for (int i = 0; i < this.accuracy; i++)
		{
			float num2 = (float)i * 0.2f;
			float num3 = (float)(i + 1) * 0.2f;
			Vector2 vector = (i != 0) ? new Vector2(position.x + this.speed * num2 * direction.x, position.y + this.speed * num2 * direction.y - 9.81f * num2 * num2 / 2f) : position;
			Vector2 b = new Vector2(position.x + this.speed * num3 * direction.x, position.y + this.speed * num3 * direction.y - 9.81f * num3 * num3 / 2f);
			RaycastHit raycastHit;
			if (Physics.Raycast(vector, (b - vector).normalized, out raycastHit, Vector2.Distance(vector, b), Helper.GetLayerMask(new LayerEnum[]
			{
				LayerEnum.Level,
				LayerEnum.Player
			})))
			{
				this.grenadeLine.renderer.material.SetFloat("_lenght", (num + Vector2.Distance(vector, raycastHit.point)) * 0.12f);
				Helper.UpdateEnabled(this.grenadeLine.renderer, true);
				return;
			}
			num += Vector2.Distance(vector, b);
		}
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
