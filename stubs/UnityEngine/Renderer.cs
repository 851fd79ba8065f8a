// Stand-in for UnityEngine.Renderer, SpriteRenderer, MeshRenderer and ParticleSystemRenderer (Unity engine):
// draw order and look are kept as data (nothing is drawn).
namespace UnityEngine
{
	public class Renderer : Component
	{
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
	}

	public class MeshRenderer : Renderer { }

	public class ParticleSystemRenderer : Renderer { }
}
