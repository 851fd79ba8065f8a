// Stand-in for DOTween's tween types (DG.Tweening: Tween, Tweener, Sequence, TweenCallback and the
// setting enums). A tween runs on the engine clock: every frame it advances by Time.deltaTime times
// its own timeScale, takes its start values on its first step, plays its loops, eases, calls
// OnUpdate, and at the end calls OnComplete once and is killed.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
	public delegate void TweenCallback();
	public delegate void TweenCallback<in T>(T value);

	public enum Ease { Linear, OutQuad, OutBack }
	public enum LoopType { Restart, Yoyo, Incremental }
	public enum PathType { Linear, CatmullRom }
	public enum PathMode { Full3D, TopDown2D }
	public enum RotateMode { FastBeyond360 }
	public enum LogBehaviour { ErrorsOnly }

	public abstract class Tween
	{
		public float timeScale = 1f;

		internal object m_id;
		internal object m_target;
		internal float m_duration;
		internal Ease m_ease = Ease.OutQuad; // DOTween's default ease
		internal int m_loops = 1;             // -1 = infinite
		internal LoopType m_loopType = LoopType.Restart;
		internal bool m_relative;
		internal TweenCallback m_onComplete;
		internal TweenCallback m_onUpdate;
		internal float m_position;             // time played over all loops
		internal bool m_started;
		internal bool m_playing = true;
		internal bool m_active = true;         // false once killed or completed
		internal bool m_inSequence;            // driven by its Sequence, not by the clock

		// Time of all loops; infinite for infinite loops.
		internal float full_duration()
		{
			return m_loops < 0 ? float.PositiveInfinity : m_duration * m_loops;
		}

		// Shows the tween at that play time. Returns true when the time is at or past its end.
		internal abstract bool go_to(float position);

		internal bool target_destroyed()
		{
			UnityEngine.Object o = m_target as UnityEngine.Object;
			return !ReferenceEquals(o, null) && o == null;
		}

		// Advances by delta; at the end calls OnComplete once and the tween stops.
		internal void step(float delta)
		{
			bool done = go_to(m_position + delta);
			if (m_onUpdate != null)
				m_onUpdate();
			if (done && m_active)
			{
				m_active = false;
				if (m_onComplete != null)
					m_onComplete();
			}
		}

		public void Kill(bool complete = false)
		{
			if (!m_active)
				return;
			if (complete && m_loops >= 0)
			{
				go_to(full_duration());
				m_active = false;
				if (m_onComplete != null)
					m_onComplete();
			}
			m_active = false;
		}
	}

	/// <summary>A tween of one value: startup takes the start values, render shows an eased
	/// progress (0..1, beyond for OutBack) plus the number of finished Incremental loops.</summary>
	public class Tweener : Tween
	{
		internal Action m_startup;
		internal Action<float, int> m_render;

		internal override bool go_to(float position)
		{
			if (!m_started)
			{
				m_started = true;
				if (m_startup != null)
					m_startup();
			}
			m_position = position;
			bool done = m_duration <= 0f || (m_loops >= 0 && position >= full_duration());
			int loop;
			float t;
			if (done)
			{
				loop = Math.Max(m_loops, 1) - 1;
				t = 1f;
			}
			else
			{
				loop = (int)(position / m_duration);
				t = (position - loop * m_duration) / m_duration;
			}
			if (m_loopType == LoopType.Yoyo && loop % 2 == 1)
				t = 1f - t;
			m_render(ease(m_ease, t), m_loopType == LoopType.Incremental ? loop : 0);
			return done;
		}

		internal static float ease(Ease e, float t)
		{
			switch (e)
			{
				case Ease.Linear:
					return t;
				case Ease.OutBack:
					const float s = 1.70158f;
					t -= 1f;
					return t * t * ((s + 1f) * t + s) + 1f;
				default: // OutQuad
					return -t * (t - 2f);
			}
		}
	}

	/// <summary>Tweens and intervals played one after another. A sequence plays once; its tweens
	/// call their own OnUpdate and OnComplete.</summary>
	public sealed class Sequence : Tween
	{
		private readonly List<KeyValuePair<float, Tween>> m_items = new List<KeyValuePair<float, Tween>>();

		internal Sequence()
		{
			m_ease = Ease.Linear;
		}

		public Sequence Append(Tween t)
		{
			t.m_inSequence = true;
			m_items.Add(new KeyValuePair<float, Tween>(m_duration, t));
			m_duration += t.full_duration();
			return this;
		}

		public Sequence AppendInterval(float interval)
		{
			m_duration += interval;
			return this;
		}

		internal override bool go_to(float position)
		{
			m_started = true;
			m_position = position;
			foreach (KeyValuePair<float, Tween> item in m_items)
			{
				Tween t = item.Value;
				if (position < item.Key || !t.m_active || !t.m_playing)
					continue;
				if (t.target_destroyed())
				{
					t.m_active = false;
					continue;
				}
				t.step(Math.Min(position - item.Key, t.full_duration()) - t.m_position);
			}
			return position >= m_duration;
		}
	}
}
