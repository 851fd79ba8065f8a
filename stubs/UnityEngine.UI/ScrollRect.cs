// Stand-in for UnityEngine.UI.ScrollRect (Unity UI): a scroll view; the scroll positions are kept as data (0..1).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		internal float m_horizontal;
		internal float m_vertical = 1f;

		public RectTransform content { get; set; }
		public float horizontalNormalizedPosition { get { return m_horizontal; } set { m_horizontal = Mathf.Clamp01(value); } }
		public float verticalNormalizedPosition { get { return m_vertical; } set { m_vertical = Mathf.Clamp01(value); } }
	}
}
