// Stand-in for UnityEngine.RectTransform (Unity engine): a Transform with a size. Every GameObject here
// carries one, so `(RectTransform)transform` works on any object. rect is centred (pivot 0.5, 0.5).
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		internal Vector2 m_sizeDelta = new Vector2(100f, 100f);

		public Vector2 sizeDelta { get { return m_sizeDelta; } set { m_sizeDelta = value; } }

		public Rect rect { get { return new Rect(-m_sizeDelta.x / 2f, -m_sizeDelta.y / 2f, m_sizeDelta.x, m_sizeDelta.y); } }
	}
}
