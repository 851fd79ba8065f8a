// Stand-in for DOTween's UI and sprite module shortcuts (DG.Tweening.DOTweenModuleUI and
// DOTweenModuleSprite): fading a UI Graphic (Image, RawImage, Text) or a SpriteRenderer, and
// tweening an Image's fill amount.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class DOTweenModuleUI
	{
		public static Tweener DOFade(this Graphic target, float endValue, float duration)
		{
			return ShortcutExtensions.number(target, duration, () => target.color.a, a =>
			{
				Color c = target.color;
				c.a = a;
				target.color = c;
			}, endValue);
		}

		public static Tweener DOFillAmount(this Image target, float endValue, float duration)
		{
			return ShortcutExtensions.number(target, duration, () => target.fillAmount, f => target.fillAmount = f, Mathf.Clamp(endValue, 0f, 1f));
		}
	}

	public static class DOTweenModuleSprite
	{
		public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
		{
			return ShortcutExtensions.number(target, duration, () => target.color.a, a =>
			{
				Color c = target.color;
				c.a = a;
				target.color = c;
			}, endValue);
		}
	}
}
