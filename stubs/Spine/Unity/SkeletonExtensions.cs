// Stand-in for spine-unity's SkeletonExtensions (Spine.Unity): tinting a whole skeleton with a
// Unity Color (kept on the skeleton; nothing is drawn).
using UnityEngine;

namespace Spine.Unity
{
	public static class SkeletonExtensions
	{
		public static void SetColor(this Skeleton skeleton, Color color)
		{
			skeleton.r = color.r;
			skeleton.g = color.g;
			skeleton.b = color.b;
			skeleton.a = color.a;
		}
	}
}
