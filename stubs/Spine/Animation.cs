// Stand-in for spine-csharp's Animation, Event and EventData (Spine). An animation here holds only
// what the game's logic reads: its name and its length (the lower-case `duration` field, as the
// game's modified runtime exposes it). Event and EventData are what the game's event handler
// reads; a blank skeleton has no events, so none is made. The bone and slot timelines are not
// rebuilt: there is no art.
// `m_skill` is the game's own addition to its modified runtime. The game stores an _AgentSkill
// struct in it (Agent.cs play_ani) and reads it back as an object; the stand-in assembly cannot see
// that project type, so the field is typed object.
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

		public object m_skill;
	}

	public class Event
	{
		public EventData Data { get; private set; }
	}

	public class EventData
	{
		public string Name { get; private set; }
	}
}
