// Stand-in for UnityEngine.Canvas (Unity engine): the UI root; only the camera it renders with.
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
	}
}
