// Stand-in for spine-unity's SkeletonRenderer and SkeletonAnimation (Spine.Unity): the Spine
// component on a world object. It builds its skeleton and animation state from skeletonDataAsset
// on first use, and each frame advances the state by Time.deltaTime times timeScale (raising the
// animations' events and Complete). Nothing is drawn. Unity would have the prefab's asset set; the
// art is missing here, so a component starts with a blank asset (empty skeleton data).
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonRenderer : MonoBehaviour
	{
		public SkeletonDataAsset skeletonDataAsset = new SkeletonDataAsset();

		internal SkeletonInstance m_instance;

		public virtual void Initialize(bool overwrite)
		{
			SkeletonInstance.of(ref m_instance, this, skeletonDataAsset, overwrite);
		}

		public Skeleton skeleton
		{
			get
			{
				Initialize(false);
				return m_instance.m_skeleton;
			}
		}
	}

	public class SkeletonAnimation : SkeletonRenderer
	{
		public float timeScale = 1f;

		public AnimationState state
		{
			get
			{
				Initialize(false);
				return m_instance.m_state;
			}
		}

		/// <summary>Name of the animation playing on track 0, or null.</summary>
		public string AnimationName
		{
			get
			{
				TrackEntry entry = state == null ? null : state.current(0);
				return entry == null ? null : entry.animation.Name;
			}
		}

		private void Update()
		{
			if (state != null)
				state.update(Time.deltaTime * timeScale);
		}
	}
}
