// Stand-in for the engine's ParticleSystem (Unity 4 API as the game calls it): keeps its settings.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		public bool enableEmission = true;
		public float startSize = 1f;
	}
}
