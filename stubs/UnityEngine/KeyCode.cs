// Stand-in for UnityEngine.KeyCode (Unity engine): key identifiers, with Unity's numbering (only the keys used).
namespace UnityEngine
{
	public enum KeyCode
	{
		Escape = 27
	}
}
