// Stand-in for UnityEngine.Events.UnityAction, UnityAction<T0>, UnityEventBase, UnityEvent and UnityEvent<T0> (Unity engine):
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

	public class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { if (call != null) m_listeners.Add(call); }
		public override void RemoveAllListeners() { m_listeners.Clear(); }

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> a in m_listeners.ToArray()) a(arg0);
		}
	}
}
