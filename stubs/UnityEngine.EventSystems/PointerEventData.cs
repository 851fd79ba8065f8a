// Stand-in for UnityEngine.EventSystems.PointerEventData and RaycastResult (Unity UI): pointer event data for
// UI raycasts.
namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
		public PointerEventData(EventSystem eventSystem) { }

		public Vector2 position { get; set; }
	}

	public struct RaycastResult { }
}
