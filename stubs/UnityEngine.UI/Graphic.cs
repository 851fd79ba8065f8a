// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic (Unity UI): a drawable UI element; colour and
// rectangle kept as data.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		internal Color m_color = Color.white;

		public virtual Color color { get { return m_color; } set { m_color = value; } }
		public RectTransform rectTransform { get { return (RectTransform)transform; } }

		public virtual void SetNativeSize() { }
	}

	public abstract class MaskableGraphic : Graphic { }
}
