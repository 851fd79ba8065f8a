// Stand-in for UnityEngine.Animator (Unity engine): no animation runs; the last trigger set is kept so a
// test can read it (lastTrigger).
namespace UnityEngine
{
	public class Animator : Behaviour
	{
		/// <summary>Host-facing: the name given to the last SetTrigger call (null if none).</summary>
		public string lastTrigger { get; private set; }

		public void SetTrigger(string name) { lastTrigger = name; }
	}
}
