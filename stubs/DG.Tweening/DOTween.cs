// Stand-in for DOTween's static entry points (DG.Tweening.DOTween, DOVirtual) and its tween manager.
// Live tweens advance once per engine frame (UnityEngine.EngineHost.Tick) by Time.deltaTime times
// their timeScale. As in DOTween's safe mode, a tween whose target was destroyed is killed, and an
// exception thrown by a tween's callback is logged and kills that tween only.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTween
	{
		private static readonly List<Tween> s_tweens = new List<Tween>();

		static DOTween()
		{
			EngineHost.Tick += update;
		}

		// Settings are DOTween's own business; here it only makes sure the clock drives tweens.
		public static void Init(bool recycleAllByDefault, bool useSafeMode, LogBehaviour logBehaviour)
		{
		}

		public static Sequence Sequence()
		{
			return add(new Sequence());
		}

		/// <summary>Kills every tween with this id or this target; returns how many.</summary>
		public static int Kill(object targetOrId, bool complete = false)
		{
			int count = 0;
			foreach (Tween t in s_tweens.ToArray())
			{
				if (t.m_active && (Equals(t.m_id, targetOrId) || Equals(t.m_target, targetOrId)))
				{
					t.Kill(complete);
					count++;
				}
			}
			return count;
		}

		/// <summary>The live tweens with this id (only the playing ones when playingOnly), or null
		/// when there are none.</summary>
		public static List<Tween> TweensById(object id, bool playingOnly = false)
		{
			List<Tween> list = s_tweens.FindAll(t => t.m_active && !t.m_inSequence && Equals(t.m_id, id) && (t.m_playing || !playingOnly));
			return list.Count > 0 ? list : null;
		}

		/// <summary>Kills every tween without completing it.</summary>
		public static void Clear(bool destroy = false)
		{
			foreach (Tween t in s_tweens)
				t.m_active = false;
			s_tweens.Clear();
		}

		internal static T add<T>(T tween) where T : Tween
		{
			s_tweens.Add(tween);
			return tween;
		}

		internal static int for_target(object target, Action<Tween> action)
		{
			int count = 0;
			foreach (Tween t in s_tweens.ToArray())
			{
				if (t.m_active && ReferenceEquals(t.m_target, target))
				{
					action(t);
					count++;
				}
			}
			return count;
		}

		private static void update()
		{
			float deltaTime = Time.deltaTime;
			foreach (Tween t in s_tweens.ToArray())
			{
				if (!t.m_active || t.m_inSequence || !t.m_playing)
					continue;
				if (t.target_destroyed())
				{
					t.m_active = false;
					continue;
				}
				try
				{
					t.step(deltaTime * t.timeScale);
				}
				catch (Exception e)
				{
					t.m_active = false;
					Debug.LogError("DOTween callback error: " + e);
				}
			}
			s_tweens.RemoveAll(t => !t.m_active || t.m_inSequence);
		}
	}

	public static class DOVirtual
	{
		/// <summary>Calls the callback once after delay seconds of game time. There is only the
		/// game clock here, so ignoreTimeScale changes nothing.</summary>
		public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
		{
			Tweener t = new Tweener();
			t.m_duration = delay;
			t.m_ease = Ease.Linear;
			t.m_render = (k, loop) => { };
			t.m_onComplete = callback;
			return DOTween.add(t);
		}

		/// <summary>Tweens a number from from to to, handing each value to onVirtualUpdate.</summary>
		public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
		{
			Tweener t = new Tweener();
			t.m_duration = duration;
			t.m_render = (k, loop) => onVirtualUpdate(from + (to - from) * (k + loop));
			return DOTween.add(t);
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetId<T>(this T t, object id) where T : Tween
		{
			t.m_id = id;
			return t;
		}

		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.m_ease = ease;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			t.m_loops = loops == 0 ? 1 : loops;
			t.m_loopType = loopType;
			return t;
		}

		public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
		{
			t.m_relative = isRelative;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.m_onComplete = action;
			return t;
		}

		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
		{
			t.m_onUpdate = action;
			return t;
		}
	}
}
