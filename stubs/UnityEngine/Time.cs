// Stand-in for UnityEngine.Time (Unity engine): the frame clock the host steps.
namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get { return EngineHost.frameTime; } }
	}
}
