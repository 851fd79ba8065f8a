// Stand-in for spine-csharp's Animation, Event and EventData (Spine). An animation here holds only
// what the game's logic reads: its name, its length (the lower-case `duration` field, as the
// game's modified runtime exposes it) and its events, each at a time in seconds (a test can add
// them; a blank skeleton has none). The bone and slot timelines are not rebuilt: there is no art.
// `m_skill` is the game's own addition to its modified runtime. The game stores an _AgentSkill
// struct in it (Agent.cs play_ani) and reads it back as an object; the stand-in assembly cannot see
// that project type, so the field is typed object.
using System.Collections.Generic;

namespace Spine
{
	public class Animation
	{
		public Animation(string name, float duration)
		{
			Name = name;
			this.duration = duration;
		}

		public string Name { get; private set; }

		public float duration;

		/// <summary>The animation's events, each raised when the track time passes its Time.</summary>
		public readonly List<Event> events = new List<Event>();

		public object m_skill;
	}

	public class Event
	{
		public Event(float time, EventData data)
		{
			Time = time;
			Data = data;
		}

		public float Time { get; private set; }
		public EventData Data { get; private set; }
	}

	public class EventData
	{
		public EventData(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}
}
