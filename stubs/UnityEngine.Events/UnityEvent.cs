// Stand-in for UnityEngine.Events.UnityAction, UnityAction<T0>, UnityEventBase and UnityEvent (Unity engine):
// a listener list invoked in the order the listeners were added.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		public abstract void RemoveAllListeners();
	}

	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> m_listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) { if (call != null) m_listeners.Add(call); }
		public override void RemoveAllListeners() { m_listeners.Clear(); }

		/// <summary>Calls the listeners in the order they were added.</summary>
		public void Invoke()
		{
			foreach (UnityAction a in m_listeners.ToArray()) a();
		}
	}
}
