// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI): the input event hub; current is the
// scene's one, or one made on demand and kept across scene loads.
namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		static EventSystem s_current;

		public int pixelDragThreshold { get; set; } = 10;

		public static EventSystem current
		{
			get
			{
				if (s_current != null) return s_current;
				foreach (GameObject go in Engine.s_objects.ToArray())
				{
					if (go.m_destroyed || !go.activeInHierarchy || go.IsAsset) continue;
					EventSystem e = go.GetComponent<EventSystem>();
					if (e != null && e.enabled) return s_current = e;
				}
				GameObject made = new GameObject("EventSystem");
				made.m_dontDestroy = true;
				return s_current = made.AddComponent<EventSystem>();
			}
		}
	}
}
