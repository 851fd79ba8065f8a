// Stand-in for UnityEngine.UI.CanvasScaler (Unity UI): how the canvas scales to the screen, kept as data.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class CanvasScaler : UIBehaviour
	{
		public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1 }

		public ScreenMatchMode screenMatchMode { get; set; }
	}
}
