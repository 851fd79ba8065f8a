// Stand-in for UnityEngine.Object (Unity engine): base of every engine object; name, identity, Unity's
// "fake null" once destroyed, Destroy (end of frame), DontDestroyOnLoad and Instantiate (hierarchy clone).
using System;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId;

		internal int m_instanceId = --s_nextId;
		internal bool m_destroyed;
		internal string m_name = "";

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName() { return m_name; }
		internal virtual void SetName(string value) { m_name = value ?? ""; }

		internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public override bool Equals(object other)
		{
			if (other is Object) return this == (Object)other;
			return other == null && m_destroyed;
		}

		public override int GetHashCode() { return m_instanceId; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		/// <summary>Removes the object (a GameObject with its children and components, or one component) at the end of the frame.</summary>
		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		/// <summary>Removes the object after t seconds of game time, at the end of that frame.</summary>
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			Engine.QueueDestroy(obj, t);
		}

		/// <summary>Keeps the object's root GameObject across scene loads.</summary>
		public static void DontDestroyOnLoad(Object target)
		{
			if (IsNull(target)) return;
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			if (go == null) return;
			go.transform.root.gameObject.m_dontDestroy = true;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Instantiate(original, null, false); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Engine.Instantiate(original, parent, false); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Engine.Instantiate(original, parent, worldPositionStays); }

		internal Object CloneObject() { return (Object)MemberwiseClone(); }
	}
}
