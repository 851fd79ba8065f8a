// Stand-in for the copying half of UnityEngine.Object.Instantiate (Unity engine internals): clones a
// GameObject hierarchy and its components, then points every reference into the source hierarchy at the
// matching clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.m_name);
			go.m_activeSelf = src.m_activeSelf;
			map[src] = go;
			RectTransform st = (RectTransform)src.m_transform, ct = (RectTransform)go.m_transform;
			ct.m_localPosition = st.m_localPosition;
			ct.m_localRotation = st.m_localRotation;
			ct.m_localScale = st.m_localScale;
			ct.m_sizeDelta = st.m_sizeDelta;
			map[st] = ct;
			foreach (Component c in src.m_components)
			{
				if (c is Transform || c.m_destroyed) continue;
				Component k = (Component)c.CloneObject();
				ResetUnserialized(k);
				k.m_instanceId = new Object().m_instanceId;
				k.m_gameObject = go;
				MonoBehaviour mb = k as MonoBehaviour;
				if (mb != null)
				{
					mb.m_awoken = false;
					mb.m_live = false;
					mb.m_started = false;
					Engine.AddClonedBehaviour(mb);
				}
				go.m_components.Add(k);
				map[c] = k;
			}
			foreach (Transform child in src.m_transform.m_children)
			{
				if (child.m_destroyed) continue;
				GameObject cc = CloneTree(child.m_gameObject, map);
				cc.m_transform.m_parent = ct;
				ct.m_children.Add(cc.m_transform);
			}
			return go;
		}

		/// <summary>Unity copies only the fields it serializes; the game's other fields start from their
		/// initial values in the copy, as in a freshly made component.</summary>
		static void ResetUnserialized(Component k)
		{
			object fresh = null;
			for (Type t = k.GetType(); t != null && t.Assembly != typeof(Cloner).Assembly; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(AnyInstance))
				{
					if (f.IsLiteral || IsSerialized(f)) continue;
					if (fresh == null) fresh = Activator.CreateInstance(k.GetType(), true);
					f.SetValue(k, f.GetValue(fresh));
				}
			}
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsNotSerialized) return false;
			if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
			Type t = f.FieldType;
			if (t.IsArray) t = t.GetElementType();
			else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) t = t.GetGenericArguments()[0];
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || t.Assembly == typeof(Cloner).Assembly
				|| (t.IsSerializable && !t.IsGenericType);
		}

		/// <summary>In every cloned component: references to source objects -> their clones; arrays and
		/// lists copied (elements remapped); UnityEvents replaced by fresh ones (runtime listeners are not copied).</summary>
		internal static void Remap(Dictionary<Object, Object> map)
		{
			foreach (Object o in new List<Object>(map.Values))
			{
				Component c = o as Component;
				if (c == null || c is Transform) continue;
				for (Type k = c.GetType(); k != null && k != typeof(MonoBehaviour) && k != typeof(Behaviour) && k != typeof(Component); k = k.BaseType)
				{
					foreach (FieldInfo f in k.GetFields(AnyInstance))
					{
						if (f.IsLiteral) continue;
						object v = f.GetValue(c);
						if (v == null) continue;
						object nv = RemapValue(v, map);
						if (!ReferenceEquals(nv, v)) f.SetValue(c, nv);
					}
				}
			}
		}

		static object RemapValue(object v, Dictionary<Object, Object> map)
		{
			if (v is Object) return RemapElem(v, map);
			// The clone gets a new, empty event; Unity also copies the listeners set in the
			// inspector and leaves out only those added at runtime.
			if (v is UnityEventBase) return Activator.CreateInstance(v.GetType());
			Array a = v as Array;
			if (a != null)
			{
				// A multi-dimensional array stays shared with the source component here; Unity
				// does not serialize such arrays, so its copy would hold the field's initial value
				// instead.
				if (a.Rank != 1) return v;
				Array copy = (Array)a.Clone();
				if (!a.GetType().GetElementType().IsValueType)
					for (int i = 0; i < copy.Length; ++i) copy.SetValue(RemapElem(copy.GetValue(i), map), i);
				return copy;
			}
			Type t = v.GetType();
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList src = (IList)v, dst = (IList)Activator.CreateInstance(t);
				foreach (object e in src) dst.Add(RemapElem(e, map));
				return dst;
			}
			return v;
		}

		static object RemapElem(object e, Dictionary<Object, Object> map)
		{
			Object o = e as Object;
			Object r;
			if (!ReferenceEquals(o, null) && map.TryGetValue(o, out r)) return r;
			return e;
		}
	}
}
