// Stand-in for spine-csharp's SkeletonData, Skeleton and Bone (Spine). Skeleton data holds the named
// animations (a blank skeleton asset holds none) and no bones; with no timelines nothing poses a
// skeleton, so resetting to the setup pose changes nothing here.
namespace Spine
{
	public class SkeletonData
	{
		public ExposedList<Animation> Animations = new ExposedList<Animation>();

		/// <summary>The animation of that name, or null.</summary>
		public Animation FindAnimation(string animationName)
		{
			for (int i = 0; i < Animations.Count; i++)
				if (Animations.Items[i].Name == animationName)
					return Animations.Items[i];
			return null;
		}
	}

	public class Bone
	{
		public float WorldX { get; private set; }
		public float WorldY { get; private set; }
	}

	public class Skeleton
	{
		internal readonly SkeletonData m_data;
		internal float r = 1f, g = 1f, b = 1f, a = 1f; // tint, set by SkeletonExtensions.SetColor

		internal Skeleton(SkeletonData data)
		{
			m_data = data;
		}

		public void SetToSetupPose()
		{
		}

		public void SetSlotsToSetupPose()
		{
		}

		/// <summary>The bone of that name: none, since the skeleton data holds no bones (there is no art).</summary>
		public Bone FindBone(string boneName)
		{
			return null;
		}
	}
}
