// Stand-in for UnityEngine.UI.GraphicRaycaster (Unity UI): UI hit testing. Nothing is drawn here, so a raycast
// finds nothing.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class GraphicRaycaster : UIBehaviour
	{
		public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
	}
}
