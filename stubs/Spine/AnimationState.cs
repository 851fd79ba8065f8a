// Stand-in for spine-csharp's AnimationState and TrackEntry (Spine): plays named animations of a
// skeleton's data on numbered tracks, on the frame clock (its owner advances it each frame by
// Time.deltaTime times its timeScale). Complete is raised at the end of each loop (once for a
// non-looping animation); Event is there for the game to subscribe to, and nothing raises it here.
// AddAnimation queues an animation to start `delay` seconds into the previous one's play time, a
// delay of 0 or less counting from the end of the previous one's current loop. A name the skeleton
// data does not hold plays as an empty animation of duration 0 (Spine itself would
// throw, but the art here is a blank placeholder).
using System;
using System.Collections.Generic;

namespace Spine
{
	public delegate void TrackEntryDelegate(TrackEntry trackEntry);
	public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Spine.Event e);

	public class TrackEntry
	{
		public Animation animation;

		internal bool m_loop;
		internal float m_time;        // play time since the entry started
		internal float m_last = -1f;  // play time already passed on to Complete
		internal float m_wait;        // a first entry added to an empty track waits this long
		internal float m_delay;       // a queued entry starts when the previous one's time reaches this
		internal TrackEntry m_next;
	}

	public class AnimationState
	{
		private readonly SkeletonData m_data;
		private readonly List<TrackEntry> m_tracks = new List<TrackEntry>();

		public event TrackEntryEventDelegate Event;
		public event TrackEntryDelegate Complete;

		internal AnimationState(SkeletonData data)
		{
			m_data = data;
		}

		internal TrackEntry current(int trackIndex)
		{
			return trackIndex < m_tracks.Count ? m_tracks[trackIndex] : null;
		}

		private TrackEntry new_entry(int trackIndex, string animationName, bool loop)
		{
			while (m_tracks.Count <= trackIndex)
				m_tracks.Add(null);
			TrackEntry entry = new TrackEntry();
			entry.animation = m_data.FindAnimation(animationName) ?? new Animation(animationName, 0f);
			entry.m_loop = loop;
			return entry;
		}

		/// <summary>Plays the animation now on the track, dropping what played and was queued there.</summary>
		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			TrackEntry entry = new_entry(trackIndex, animationName, loop);
			m_tracks[trackIndex] = entry;
			return entry;
		}

		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			TrackEntry entry = new_entry(trackIndex, animationName, loop);
			TrackEntry last = m_tracks[trackIndex];
			if (last == null)
			{
				entry.m_wait = Math.Max(0f, delay);
				m_tracks[trackIndex] = entry;
				return entry;
			}
			while (last.m_next != null)
				last = last.m_next;
			if (delay <= 0f)
			{
				float duration = last.animation.duration;
				if (duration <= 0f)
					delay += last.m_time;
				else if (last.m_loop)
					delay += duration * (1 + (int)(last.m_time / duration));
				else
					delay += Math.Max(duration, last.m_time);
			}
			entry.m_delay = Math.Max(0f, delay);
			last.m_next = entry;
			return entry;
		}

		public void ClearTrack(int trackIndex)
		{
			if (trackIndex < m_tracks.Count)
				m_tracks[trackIndex] = null;
		}

		/// <summary>Advances every track by delta seconds, raising Complete on the way and
		/// moving on to queued entries when their time comes.</summary>
		internal void update(float delta)
		{
			for (int i = 0; i < m_tracks.Count; i++)
			{
				TrackEntry entry = m_tracks[i];
				if (entry == null)
					continue;
				float d = delta;
				if (entry.m_wait > 0f)
				{
					float used = Math.Min(entry.m_wait, d);
					entry.m_wait -= used;
					d -= used;
					if (entry.m_wait > 0f)
						continue;
				}
				while (true)
				{
					float end = entry.m_time + d;
					TrackEntry next = entry.m_next;
					bool switching = next != null && end >= next.m_delay;
					float to = switching ? Math.Max(next.m_delay, entry.m_time) : end;
					entry.m_time = to;
					raise(entry, entry.m_last, to);
					entry.m_last = to;
					if (!switching || m_tracks[i] != entry)
						break;
					d = end - to;
					m_tracks[i] = next;
					entry = next;
				}
			}
		}

		// Raises the entry's Complete for play times in (from, to].
		private void raise(TrackEntry entry, float from, float to)
		{
			float duration = entry.animation.duration;
			if (entry.m_loop && duration > 0f)
			{
				int first = from < 0f ? 0 : (int)(from / duration);
				int lastLoop = (int)(to / duration);
				for (int k = first; k <= lastLoop; k++)
				{
					float loopEnd = (k + 1) * duration;
					if (loopEnd > from && loopEnd <= to)
						raise_complete(entry);
				}
				return;
			}
			if ((entry.m_loop && duration <= 0f) || (duration > from && duration <= to))
				raise_complete(entry);
		}

		private void raise_complete(TrackEntry entry)
		{
			if (Complete != null)
				Complete(entry);
		}
	}
}
