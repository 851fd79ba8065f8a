// Stand-in for spine-csharp's SkeletonData, Skeleton, Bone and BoneData (Spine). Skeleton data holds
// the named animations and bones (a blank skeleton asset holds none). A bone keeps the setup position
// its data gives, in skeleton space; with no timelines nothing poses it, so resetting to the setup
// pose changes nothing here.
namespace Spine
{
	public class SkeletonData
	{
		public ExposedList<Animation> Animations = new ExposedList<Animation>();
		public ExposedList<BoneData> Bones = new ExposedList<BoneData>();

		/// <summary>The animation of that name, or null.</summary>
		public Animation FindAnimation(string animationName)
		{
			for (int i = 0; i < Animations.Count; i++)
				if (Animations.Items[i].Name == animationName)
					return Animations.Items[i];
			return null;
		}
	}

	public class BoneData
	{
		public BoneData(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
		public float X { get; set; }
		public float Y { get; set; }
	}

	public class Bone
	{
		internal Bone(BoneData data)
		{
			Data = data;
		}

		public BoneData Data { get; private set; }
		public float WorldX { get { return Data.X; } }
		public float WorldY { get { return Data.Y; } }
	}

	public class Skeleton
	{
		internal readonly SkeletonData m_data;
		private readonly System.Collections.Generic.Dictionary<string, Bone> m_bones = new System.Collections.Generic.Dictionary<string, Bone>();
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

		/// <summary>The bone of that name, or null when the skeleton data holds none.</summary>
		public Bone FindBone(string boneName)
		{
			Bone bone;
			if (m_bones.TryGetValue(boneName, out bone))
				return bone;
			for (int i = 0; i < m_data.Bones.Count; i++)
			{
				if (m_data.Bones.Items[i].Name == boneName)
				{
					bone = new Bone(m_data.Bones.Items[i]);
					m_bones[boneName] = bone;
					return bone;
				}
			}
			return null;
		}
	}
}
