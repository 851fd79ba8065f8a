// Stand-in for UnityEngine.UI.ScrollRect (Unity UI): a scroll view; the horizontal scroll position is kept as data (0..1).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		internal float m_horizontal;

		public float horizontalNormalizedPosition { get { return m_horizontal; } set { m_horizontal = Mathf.Clamp01(value); } }
	}
}
