// Stand-in for UnityEngine.Camera (Unity engine): an orthographic camera; Camera.main is the first enabled
// camera in the scene, or one made on demand (kept across scene loads).
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5f;

		static Camera s_made;

		public static Camera main
		{
			get
			{
				foreach (GameObject go in Engine.s_objects.ToArray())
				{
					if (go.m_destroyed || !go.activeInHierarchy || go.IsAsset) continue;
					Camera c = go.GetComponent<Camera>();
					if (c != null && c.enabled && !ReferenceEquals(c, s_made)) return c;
				}
				if (s_made == null)
				{
					GameObject made = new GameObject("Main Camera");
					made.m_dontDestroy = true;
					made.m_transform.m_localPosition = new Vector3(0f, 0f, -10f);
					s_made = made.AddComponent<Camera>();
				}
				return s_made;
			}
		}

		float UnitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

		/// <summary>Screen pixels (origin bottom-left) -> world point; z is the distance in front of the camera.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			float k = UnitsPerPixel;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * k, c.y + (p.y - Screen.height / 2f) * k, c.z + p.z);
		}
	}
}
