// Stand-in for spine-unity's SkeletonGraphic (Spine.Unity): the Spine component drawn as a UI
// Graphic. It builds its skeleton and animation state from skeletonDataAsset on first use or on
// Initialize(true), and each frame advances the state by Time.deltaTime (raising the animations'
// events and Complete). Nothing is drawn, and skins are not rebuilt (initialSkinName is only kept).
// The art is missing here, so a component starts with a blank asset (empty skeleton data).
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonGraphic : UnityEngine.UI.MaskableGraphic
	{
		public SkeletonDataAsset skeletonDataAsset = new SkeletonDataAsset();
		public string initialSkinName;

		internal SkeletonInstance m_instance;

		public void Initialize(bool overwrite)
		{
			SkeletonInstance.of(ref m_instance, this, skeletonDataAsset, overwrite);
		}

		public SkeletonData SkeletonData
		{
			get { return Skeleton == null ? null : Skeleton.m_data; }
		}

		public Skeleton Skeleton
		{
			get
			{
				Initialize(false);
				return m_instance.m_skeleton;
			}
		}

		public AnimationState AnimationState
		{
			get
			{
				Initialize(false);
				return m_instance.m_state;
			}
		}

		private void Update()
		{
			if (AnimationState != null)
				AnimationState.update(Time.deltaTime);
		}
	}
}
