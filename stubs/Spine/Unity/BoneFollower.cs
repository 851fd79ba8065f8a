// Stand-in for spine-unity's BoneFollower (Spine.Unity): each frame puts its object at the named
// bone of the followed skeleton (bone position in the skeleton object's space). Bones have no
// rotation here, so followBoneRotation changes nothing.
using UnityEngine;

namespace Spine.Unity
{
	public class BoneFollower : MonoBehaviour
	{
		public bool followBoneRotation = true;
		public string boneName;

		private SkeletonRenderer m_skeletonRenderer;
		public SkeletonRenderer SkeletonRenderer
		{
			get { return m_skeletonRenderer; }
			set { m_skeletonRenderer = value; }
		}

		private void Update()
		{
			if (m_skeletonRenderer == null || string.IsNullOrEmpty(boneName) || m_skeletonRenderer.skeleton == null)
				return;
			Bone bone = m_skeletonRenderer.skeleton.FindBone(boneName);
			if (bone != null)
				transform.position = m_skeletonRenderer.transform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY, 0f));
		}
	}
}
