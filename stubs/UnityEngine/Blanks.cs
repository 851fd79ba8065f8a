// Stand-in for the inspector references a Unity scene or prefab would have set (Unity editor data): every
// empty serialized reference under the roots gets a blank object of the field's type (missing art / UI); a
// field of one of the project's own component types takes the one such component the roots already hold.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	internal static class Blanks
	{
		const int MaxDepth = 3;
		const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static Dictionary<Type, List<Component>> s_present;

		internal static void Fill(List<GameObject> roots)
		{
			s_present = new Dictionary<Type, List<Component>>();
			foreach (GameObject r in roots)
				foreach (Component c in r.GetComponentsInChildren<Component>(true))
				{
					List<Component> l;
					if (!s_present.TryGetValue(c.GetType(), out l)) s_present[c.GetType()] = l = new List<Component>();
					l.Add(c);
				}
			try { foreach (GameObject r in roots) FillTree(r, 0); }
			finally { s_present = null; }
		}

		/// <summary>The single component of type t (or a subtype) that the roots held before filling, if exactly one.</summary>
		static Component Present(Type t, Component owner)
		{
			Component found = null;
			foreach (KeyValuePair<Type, List<Component>> kv in s_present)
			{
				if (!t.IsAssignableFrom(kv.Key)) continue;
				foreach (Component c in kv.Value)
				{
					if (c.m_destroyed || ReferenceEquals(c, owner)) continue;
					if (found != null) return null;
					found = c;
				}
			}
			return found;
		}

		static void FillTree(GameObject go, int depth)
		{
			Transform[] children = go.m_transform.m_children.ToArray();
			foreach (Component c in go.m_components.ToArray()) FillComponent(c, depth);
			foreach (Transform t in children)
				if (!t.m_destroyed) FillTree(t.m_gameObject, depth);
		}

		/// <summary>Fields Unity would serialize (public or [SerializeField]; not static, readonly,
		/// [NonSerialized] or [HideInInspector]) declared by the project's own classes, when null.</summary>
		static void FillComponent(Component c, int depth)
		{
			if (c is Transform || c.m_destroyed) return;
			Assembly engine = typeof(Object).Assembly;
			for (Type k = c.GetType(); k != null && k.Assembly != engine; k = k.BaseType)
			{
				foreach (FieldInfo f in k.GetFields(AnyInstance))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
					if (f.IsDefined(typeof(HideInInspector), true)) continue;
					if (f.GetValue(c) != null) continue;
					object v = Blank(f.FieldType, f.Name, c, depth);
					if (v != null) f.SetValue(c, v);
				}
			}
		}

		static object Blank(Type t, string name, Component ownerComp, int depth)
		{
			GameObject owner = ownerComp.m_gameObject;
			if (t == typeof(string)) return "";
			if (t.IsArray) return t.GetArrayRank() == 1 ? Array.CreateInstance(t.GetElementType(), 0) : null;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
			if (t.IsAbstract || t.ContainsGenericParameters) return null;
			if (typeof(UnityEventBase).IsAssignableFrom(t)) return Activator.CreateInstance(t);
			if (!typeof(Object).IsAssignableFrom(t) || depth >= MaxDepth) return null;
			if (t == typeof(GameObject)) return NewChild(owner, name);
			if (typeof(Component).IsAssignableFrom(t))
			{
				if (t.Assembly != typeof(Object).Assembly)
				{
					Component present = Present(t, ownerComp);
					if (present != null) return present;
				}
				GameObject child = NewChild(owner, name);
				if (typeof(Transform).IsAssignableFrom(t)) return child.m_transform;
				Component comp = child.AddComponent(t);
				if (comp != null) FillComponent(comp, depth + 1);
				return comp;
			}
			try
			{
				Object o = (Object)Activator.CreateInstance(t, true);
				o.m_name = name;
				return o;
			}
			catch (Exception) { return null; }
		}

		static GameObject NewChild(GameObject owner, string name)
		{
			GameObject go = new GameObject(name);
			go.m_transform.SetParent(owner.m_transform, false);
			return go;
		}
	}
}
