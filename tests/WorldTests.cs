using System.Linq;
using UnityEngine;
using Xunit;

// Issue 4: a bullet's ray (Bullet.Update) sees only the layers of its mask, and a hit on the Level
// layer is told apart from one on the Player layer.
public class WorldTests
{
	static GameObject Wall(string name, LayerEnum layer, float x)
	{
		GameObject go = new GameObject(name);
		go.layer = (int)layer;
		go.transform.position = new Vector3(x, 0, 0);
		go.AddComponent<BoxCollider>();
		return go;
	}

	[Fact]
	public void ABulletsRaySeesOnlyTheLayersOfItsMask()
	{
		TestWorld.Reset();
		Wall("glass", LayerEnum.Bullets, 2);
		Wall("player", LayerEnum.Player, 4);
		Wall("wall", LayerEnum.Level, 6);
		int mask = Helper.GetLayerMask(LayerEnum.Level, LayerEnum.Player, LayerEnum.Ragdoll, LayerEnum.Trash);

		Assert.Equal((1 << 8) | (1 << 9) | (1 << 10) | (1 << 11), mask);
		RaycastHit[] hits = Physics.RaycastAll(Vector3.zero, Vector3.right, 10f, mask);
		Assert.Equal(new[] { "player", "wall" }, hits.Select(h => h.transform.name).OrderBy(n => n).ToArray());
		Assert.True(hits.Single(h => h.transform.name == "wall").transform.gameObject.IsOnLayer(LayerEnum.Level));
		Assert.False(Helper.IsOnLayer(hits.Single(h => h.transform.name == "player"), LayerEnum.Level));

		RaycastHit hit;
		Assert.True(Physics.Raycast(Vector3.zero, Vector3.right, out hit, 10f, Helper.GetLayerMask(LayerEnum.Level)));
		Assert.Equal("wall", hit.transform.name);
		Assert.Equal(5.5f, hit.point.x, 3);
	}
}
