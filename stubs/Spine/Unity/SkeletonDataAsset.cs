// Stand-in for spine-unity's SkeletonDataAsset (Spine.Unity): the skeleton asset a Spine component
// plays. The art is not in the repository, so an asset here is a blank placeholder whose skeleton
// data starts empty (no animations, no bones); a test can fill it through GetSkeletonData.
namespace Spine.Unity
{
	public class SkeletonDataAsset : UnityEngine.ScriptableObject
	{
		private SkeletonData m_skeletonData;

		public SkeletonData GetSkeletonData(bool quiet)
		{
			if (m_skeletonData == null)
				m_skeletonData = new SkeletonData();
			return m_skeletonData;
		}
	}

	// The skeleton and animation state a Spine component builds from its asset. Kept per owning
	// component and per asset: a component copied by Instantiate (or given another asset) builds
	// its own.
	internal sealed class SkeletonInstance
	{
		internal object m_owner;
		internal SkeletonDataAsset m_asset;
		internal Skeleton m_skeleton;
		internal AnimationState m_state;

		internal static SkeletonInstance of(ref SkeletonInstance instance, object owner, SkeletonDataAsset asset, bool overwrite)
		{
			if (asset == null)
				asset = null; // a destroyed asset counts as none
			if (overwrite || instance == null || instance.m_owner != owner || instance.m_asset != asset)
			{
				instance = new SkeletonInstance();
				instance.m_owner = owner;
				instance.m_asset = asset;
				if (asset != null)
				{
					SkeletonData data = asset.GetSkeletonData(true);
					instance.m_skeleton = new Skeleton(data);
					instance.m_state = new AnimationState(data);
				}
			}
			return instance;
		}
	}
}
