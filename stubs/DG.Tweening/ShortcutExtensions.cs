// Stand-in for DOTween's shortcut extensions (DG.Tweening.ShortcutExtensions): Transform tweens of
// local position, path, jump, rotation, scale and shake, and the per-target DOKill/DOPlay/DOPause of
// any Component. Each tween takes its start values on its first step.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		private static readonly System.Random s_random = new System.Random();

		internal static T make<T>(T t, object target, float duration) where T : Tweener
		{
			t.m_target = target;
			t.m_duration = duration;
			return DOTween.add(t);
		}

		internal static Tweener make(object target, float duration)
		{
			return make(new Tweener(), target, duration);
		}

		// A Vector3 tween from the getter's value to end (start + end when relative); Incremental
		// loops add the change once per finished loop.
		private static Tweener vector(object target, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 end)
		{
			Tweener t = make(target, duration);
			Vector3 from = Vector3.zero, change = Vector3.zero;
			t.m_startup = () =>
			{
				from = get();
				change = t.m_relative ? end : end - from;
			};
			t.m_render = (k, loop) => set(from + change * (k + loop));
			return t;
		}

		// The same for one number.
		internal static Tweener number(object target, float duration, Func<float> get, Action<float> set, float end)
		{
			Tweener t = make(target, duration);
			float from = 0f, change = 0f;
			t.m_startup = () =>
			{
				from = get();
				change = t.m_relative ? end : end - from;
			};
			t.m_render = (k, loop) => set(from + change * (k + loop));
			return t;
		}

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
		{
			return vector(target, duration, () => target.localPosition, v => target.localPosition = v, endValue);
		}

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
		{
			return number(target, duration, () => target.localPosition.y, y =>
			{
				Vector3 p = target.localPosition;
				p.y = y;
				target.localPosition = p;
			}, endValue);
		}

		/// <summary>Moves along the waypoints, starting from the current local position.</summary>
		public static TweenerCore<Vector3, Path, PathOptions> DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType, PathMode pathMode, int resolution)
		{
			TweenerCore<Vector3, Path, PathOptions> t = make(new TweenerCore<Vector3, Path, PathOptions>(), target, duration);
			t.m_plugOptions.mode = pathMode;
			Vector3 offset = Vector3.zero;
			t.m_startup = () =>
			{
				Vector3 start = target.localPosition;
				Vector3[] points = new Vector3[path.Length + 1];
				points[0] = start;
				for (int i = 0; i < path.Length; i++)
					points[i + 1] = t.m_relative ? start + path[i] : path[i];
				t.m_plugValue = new Path(pathType, points, resolution);
				offset = points[points.Length - 1] - start;
			};
			t.m_render = (k, loop) => target.localPosition = t.m_plugValue.point_at(k) + offset * loop;
			return t;
		}

		/// <summary>Moves to endValue while hopping numJumps times, each hop rising jumpPower above
		/// the straight line.</summary>
		public static Tweener DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration)
		{
			Tweener t = make(target, duration);
			Vector3 from = Vector3.zero, change = Vector3.zero;
			int jumps = Math.Max(1, numJumps);
			t.m_startup = () =>
			{
				from = target.localPosition;
				change = t.m_relative ? endValue : endValue - from;
			};
			t.m_render = (k, loop) =>
			{
				float hop = k * jumps - (float)Math.Floor(k * jumps);
				if (k >= 1f)
					hop = 0f;
				Vector3 p = from + change * (k + loop);
				p.y += jumpPower * 4f * hop * (1f - hop);
				target.localPosition = p;
			};
			return t;
		}

		/// <summary>FastBeyond360: turns by the whole difference from the current angles, past
		/// 360 degrees when asked.</summary>
		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
		{
			return vector(target, duration, () => target.eulerAngles, v => target.eulerAngles = v, endValue);
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return vector(target, duration, () => target.localScale, v => target.localScale = v, endValue);
		}

		public static Tweener DOScaleY(this Transform target, float endValue, float duration)
		{
			return number(target, duration, () => target.localScale.y, y =>
			{
				Vector3 v = target.localScale;
				v.y = y;
				target.localScale = v;
			}, endValue);
		}

		/// <summary>Shakes the local position in the XY plane through vibrato * duration random
		/// offsets of up to strength (shrinking to nothing when fadeOut), each turned about 180
		/// degrees (give or take randomness) from the last, and ends where it started.</summary>
		public static Tweener DOShakePosition(this Transform target, float duration, float strength, int vibrato, float randomness, bool snapping, bool fadeOut)
		{
			Tweener t = make(target, duration);
			t.m_ease = Ease.Linear;
			Vector3 origin = Vector3.zero;
			Vector3[] offsets = null;
			t.m_startup = () =>
			{
				origin = target.localPosition;
				int count = Math.Max(2, (int)(vibrato * duration));
				offsets = new Vector3[count + 1]; // first and last stay zero
				double angle = s_random.NextDouble() * 360.0;
				for (int i = 1; i < count; i++)
				{
					float amplitude = fadeOut ? strength * (1f - (float)(i - 1) / (count - 1)) : strength;
					angle += 180.0 + (s_random.NextDouble() * 2.0 - 1.0) * randomness;
					double rad = angle * Math.PI / 180.0;
					offsets[i] = new Vector3((float)Math.Cos(rad) * amplitude, (float)Math.Sin(rad) * amplitude, 0f);
				}
			};
			t.m_render = (k, loop) =>
			{
				float f = Mathf.Clamp(k, 0f, 1f) * (offsets.Length - 1);
				int i = Math.Min((int)f, offsets.Length - 2);
				Vector3 p = origin + offsets[i] + (offsets[i + 1] - offsets[i]) * (f - i);
				if (snapping)
					p = new Vector3((float)Math.Round(p.x), (float)Math.Round(p.y), (float)Math.Round(p.z));
				target.localPosition = p;
			};
			return t;
		}

		/// <summary>Kills the tweens whose target is this component; returns how many.</summary>
		public static int DOKill(this Component target, bool complete = false)
		{
			return DOTween.for_target(target, t => t.Kill(complete));
		}

		public static int DOPlay(this Component target)
		{
			return DOTween.for_target(target, t => t.m_playing = true);
		}

		public static int DOPause(this Component target)
		{
			return DOTween.for_target(target, t => t.m_playing = false);
		}
	}
}
