// Stand-in for UnityEngine.Animator (Unity engine): nothing is drawn here, so a trigger starts no animation.
namespace UnityEngine
{
	public class Animator : Behaviour
	{
		public void SetTrigger(string name) { }
	}
}
