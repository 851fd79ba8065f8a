// Stand-in for DOTween's TweenerCore<T1, T2, TPlugOptions> (DG.Tweening.Core): the typed tweener that
// DOLocalPath returns. It plays like any Tweener.
namespace DG.Tweening.Core
{
	public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
	{
		internal T2 m_plugValue;
		internal TPlugOptions m_plugOptions;
	}
}
