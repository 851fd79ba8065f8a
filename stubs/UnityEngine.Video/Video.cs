// Stand-in for UnityEngine.Video (Unity engine): the namespace only (imported by the game, nothing used).
namespace UnityEngine.Video
{
	internal static class VideoNamespace { }
}
