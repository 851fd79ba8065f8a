// Stand-in for UnityEngine.MonoBehaviour (Unity engine): a script component. The player loop (Engine)
// finds Awake/OnEnable/Start/Update/OnDisable/OnDestroy by reflection; coroutines and Invoke by name.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken;        // Awake has run
		internal bool m_live;          // OnEnable has run and OnDisable not since
		internal bool m_started;       // Start has run

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }

		/// <summary>Starts the coroutine method of that name (any access level), passing value if it takes one.</summary>
		public Coroutine StartCoroutine(string methodName, object value)
		{
			System.Reflection.MethodInfo m = Engine.FindMethod(GetType(), methodName, value);
			if (m == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object r = Engine.Call(this, m, m.GetParameters().Length == 0 ? null : new object[] { value });
			IEnumerator e = r as IEnumerator;
			return e == null ? null : StartCoroutine(e);
		}

		public void StopCoroutine(Coroutine routine) { Engine.StopCoroutine(this, routine, null); }
		public void StopAllCoroutines() { Engine.StopCoroutines(this); }

		public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { Engine.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { Engine.CancelInvoke(this, methodName); }
	}
}
