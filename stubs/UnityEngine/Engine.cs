// Stand-in for Unity's player loop and object registry (Unity engine internals, no public API): the live
// objects, the lifecycle messages found by reflection, coroutines, Invoke, deferred Destroy, scene loads
// and the frame driver that EngineHost exposes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Engine
	{
		internal static readonly List<GameObject> s_objects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, double>> s_destroys = new List<KeyValuePair<Object, double>>();
		static readonly List<Func<bool>> s_pollers = new List<Func<bool>>();
		internal static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
		internal static bool s_building;
		internal static bool s_inFrame;
		internal static double s_time;
		internal static int s_frameCount;

		const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		class InvokeEntry
		{
			public MonoBehaviour owner;
			public string name;
			public double due;
			public float rate;
			public bool repeat;
			public bool dead;
		}

		/// <summary>
		/// The frame loop sends only these six messages and has no LateUpdate or FixedUpdate step,
		/// both of which Unity's player loop calls.
		/// </summary>
		class Messages
		{
			public MethodInfo Awake, OnEnable, Start, Update, OnDisable, OnDestroy;
		}

		static readonly Dictionary<Type, Messages> s_messages = new Dictionary<Type, Messages>();
		static readonly Dictionary<string, List<MethodInfo>> s_named = new Dictionary<string, List<MethodInfo>>();

		// ---- registry -------------------------------------------------------------------------------

		internal static void RegisterGameObject(GameObject go) { s_objects.Add(go); }

		internal static void OnComponentAdded(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null) return;
			s_behaviours.Add(mb);
			if (!s_building && mb.m_gameObject.activeInHierarchy && !mb.m_gameObject.IsAsset) AwakeAndEnable(mb);
		}

		// ---- messages -------------------------------------------------------------------------------

		static Messages MessagesOf(Type t)
		{
			Messages m;
			if (s_messages.TryGetValue(t, out m)) return m;
			m = new Messages();
			m.Awake = Lookup(t, "Awake", 0);
			m.OnEnable = Lookup(t, "OnEnable", 0);
			m.Start = Lookup(t, "Start", 0);
			m.Update = Lookup(t, "Update", 0);
			m.OnDisable = Lookup(t, "OnDisable", 0);
			m.OnDestroy = Lookup(t, "OnDestroy", 0);
			s_messages[t] = m;
			return m;
		}

		static MethodInfo Lookup(Type t, string name, int paramCount)
		{
			for (Type k = t; k != null && k != typeof(MonoBehaviour); k = k.BaseType)
				foreach (MethodInfo mi in k.GetMethods(AnyInstance))
					if (mi.Name == name && mi.GetParameters().Length == paramCount && !mi.IsGenericMethodDefinition) return mi;
			return null;
		}

		/// <summary>A method by name for SendMessage/Invoke/StartCoroutine(string): one taking value if it
		/// fits, else one without parameters (any access level, base classes included).</summary>
		internal static MethodInfo FindMethod(Type t, string name, object value)
		{
			List<MethodInfo> list;
			string key = t.AssemblyQualifiedName + "|" + name;
			if (!s_named.TryGetValue(key, out list))
			{
				list = new List<MethodInfo>();
				for (Type k = t; k != null && k != typeof(object); k = k.BaseType)
					foreach (MethodInfo mi in k.GetMethods(AnyInstance))
						if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethodDefinition) list.Add(mi);
				s_named[key] = list;
			}
			MethodInfo none = null, one = null;
			foreach (MethodInfo mi in list)
			{
				ParameterInfo[] ps = mi.GetParameters();
				if (ps.Length == 0) { if (none == null) none = mi; }
				else if (one == null && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) one = mi;
			}
			if (value != null) return one ?? none;
			return none ?? one;
		}

		/// <summary>Calls a message; an exception is logged (with its stack) and swallowed, as Unity does.</summary>
		internal static object Call(object target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { LogException(e.InnerException ?? e); }
			catch (Exception e) { LogException(e); }
			return null;
		}

		internal static void LogException(Exception e) { Debug.LogError(e.ToString()); }

		static void Send(MonoBehaviour mb, MethodInfo m)
		{
			if (m != null) Call(mb, m, null);
		}

		// ---- activation -----------------------------------------------------------------------------

		static void AwakeAndEnable(MonoBehaviour mb)
		{
			if (Object.IsNull(mb) || !mb.m_gameObject.activeInHierarchy) return;
			Messages msg = MessagesOf(mb.GetType());
			if (!mb.m_awoken)
			{
				mb.m_awoken = true;
				Send(mb, msg.Awake);
				if (Object.IsNull(mb) || !mb.m_gameObject.activeInHierarchy) return;
			}
			if (mb.m_enabled && !mb.m_live)
			{
				mb.m_live = true;
				Send(mb, msg.OnEnable);
			}
		}

		static void Disable(MonoBehaviour mb)
		{
			if (!mb.m_live) return;
			mb.m_live = false;
			Send(mb, MessagesOf(mb.GetType()).OnDisable);
		}

		/// <summary>Awake (once) and OnEnable on every behaviour of the now active objects under go, in hierarchy order.</summary>
		internal static void Activate(GameObject go)
		{
			if (s_building || go.IsAsset) return;
			ActivateTree(go);
		}

		static void ActivateTree(GameObject go)
		{
			if (go.m_destroyed || !go.activeInHierarchy) return;
			foreach (Component c in go.m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null) AwakeAndEnable(mb);
			}
			foreach (Transform t in go.m_transform.m_children.ToArray()) ActivateTree(t.m_gameObject);
		}

		/// <summary>OnDisable on the live behaviours under go (now inactive); their coroutines stop.</summary>
		internal static void Deactivate(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_destroyed) continue;
				Disable(mb);
				StopCoroutines(mb);
			}
			foreach (Transform t in go.m_transform.m_children.ToArray())
				if (!t.m_destroyed) Deactivate(t.m_gameObject);
		}

		internal static void OnEnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || mb.m_destroyed || s_building || !mb.m_gameObject.activeInHierarchy || mb.m_gameObject.IsAsset) return;
			if (mb.m_enabled) AwakeAndEnable(mb);
			else Disable(mb);
		}

		// ---- destroy --------------------------------------------------------------------------------

		internal static void QueueDestroy(Object obj, float delay)
		{
			s_destroys.Add(new KeyValuePair<Object, double>(obj, s_time + Math.Max(0f, delay)));
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj)) return;
			GameObject go = obj as GameObject;
			if (go != null) { DestroyGameObject(go); return; }
			Component c = obj as Component;
			if (c == null) { obj.m_destroyed = true; return; }
			if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'. Destroy the GameObject instead."); return; }
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				Disable(mb);
				if (mb.m_awoken) Send(mb, MessagesOf(mb.GetType()).OnDestroy);
				StopCoroutines(mb);
				CancelInvoke(mb, null);
			}
			c.m_destroyed = true;
			if (c.m_gameObject != null) c.m_gameObject.m_components.Remove(c);
		}

		static void DestroyGameObject(GameObject go)
		{
			if (go.activeInHierarchy) Deactivate(go);
			DestroyTree(go);
			Transform p = go.m_transform.m_parent;
			if (p != null) p.m_children.Remove(go.m_transform);
		}

		static void DestroyTree(GameObject go)
		{
			if (go.m_destroyed) return;
			go.m_destroyed = true;
			foreach (Component c in go.m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.m_destroyed)
				{
					Disable(mb);
					if (mb.m_awoken) Send(mb, MessagesOf(mb.GetType()).OnDestroy);
					StopCoroutines(mb);
					CancelInvoke(mb, null);
				}
				c.m_destroyed = true;
			}
			foreach (Transform t in go.m_transform.m_children.ToArray()) DestroyTree(t.m_gameObject);
			s_objects.Remove(go);
		}

		static void RunDestroys()
		{
			for (int guard = 0; guard < 100; ++guard)
			{
				List<Object> due = new List<Object>();
				for (int i = 0; i < s_destroys.Count; ++i)
					if (s_destroys[i].Value <= s_time + 1e-6) { due.Add(s_destroys[i].Key); s_destroys.RemoveAt(i--); }
				if (due.Count == 0) return;
				foreach (Object o in due) DestroyNow(o);
			}
		}

		// ---- coroutines -----------------------------------------------------------------------------

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
			if (Object.IsNull(owner) || !owner.m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + (Object.IsNull(owner) ? "null" : owner.name) + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine();
			co.m_owner = owner;
			co.m_routine = routine;
			co.m_stack.Push(routine);
			s_coroutines.Add(co);
			Advance(co);
			return co;
		}

		/// <summary>Runs the coroutine up to its next yield; a nested IEnumerator runs at once inside it.</summary>
		static void Advance(Coroutine co)
		{
			while (!co.m_done)
			{
				if (co.m_stack.Count == 0) { co.m_done = true; break; }
				IEnumerator e = co.m_stack.Peek();
				bool moved;
				try { moved = e.MoveNext(); }
				catch (Exception ex) { LogException(ex); co.m_done = true; break; }
				if (co.m_done) break;
				if (!moved) { co.m_stack.Pop(); continue; }
				object y = e.Current;
				if (y is IEnumerator) { co.m_stack.Push((IEnumerator)y); continue; }
				co.m_wait = y;
				co.m_lastFrame = s_frameCount;
				if (y is WaitForSeconds) co.m_resumeAt = s_time + ((WaitForSeconds)y).m_seconds;
				break;
			}
		}

		static bool Ready(Coroutine co)
		{
			if (co.m_lastFrame == s_frameCount) return false;
			object w = co.m_wait;
			if (w is WaitForSeconds) return s_time + 1e-6 >= co.m_resumeAt;
			if (w is Coroutine) return ((Coroutine)w).m_done;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			return true;
		}

		static void RunCoroutines()
		{
			foreach (Coroutine co in s_coroutines.ToArray())
			{
				if (co.m_done) continue;
				if (Object.IsNull(co.m_owner) || !co.m_owner.m_gameObject.activeInHierarchy) { co.m_done = true; continue; }
				if (Ready(co)) Advance(co);
			}
			s_coroutines.RemoveAll(c => c.m_done);
		}

		internal static void StopCoroutine(MonoBehaviour owner, Coroutine co, IEnumerator routine)
		{
			foreach (Coroutine c in s_coroutines)
				if (ReferenceEquals(c.m_owner, owner) && ((co != null && c == co) || (routine != null && c.m_routine == routine))) c.m_done = true;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in s_coroutines)
				if (ReferenceEquals(c.m_owner, owner)) c.m_done = true;
		}

		// ---- Invoke ---------------------------------------------------------------------------------

		internal static void AddInvoke(MonoBehaviour owner, string name, float delay, float rate)
		{
			if (Object.IsNull(owner)) return;
			InvokeEntry e = new InvokeEntry();
			e.owner = owner;
			e.name = name;
			e.due = s_time + Math.Max(0f, delay);
			e.repeat = rate >= 0f;
			e.rate = rate;
			s_invokes.Add(e);
		}

		internal static void CancelInvoke(MonoBehaviour owner, string name)
		{
			foreach (InvokeEntry e in s_invokes)
				if (ReferenceEquals(e.owner, owner) && (name == null || e.name == name)) e.dead = true;
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry e in s_invokes.ToArray())
			{
				for (int guard = 0; guard < 1000 && !e.dead && e.due <= s_time + 1e-6; ++guard)
				{
					if (Object.IsNull(e.owner)) { e.dead = true; break; }
					if (e.repeat) e.due += e.rate > 0f ? e.rate : EngineHost.frameTime;
					else e.dead = true;
					MethodInfo m = FindMethod(e.owner.GetType(), e.name, null);
					if (m == null || m.GetParameters().Length != 0)
					{
						Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.name + " couldn't be called.");
						e.dead = true;
						break;
					}
					Call(e.owner, m, null);
				}
			}
			s_invokes.RemoveAll(x => x.dead);
		}

		// ---- find -----------------------------------------------------------------------------------

		internal static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			if (name.IndexOf('/') < 0)
			{
				foreach (GameObject go in s_objects.ToArray())
					if (go.m_name == name && go.activeInHierarchy && !go.IsAsset) return go;
				return null;
			}
			bool rootOnly = name[0] == '/';
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			string rest = slash < 0 ? "" : path.Substring(slash + 1);
			foreach (GameObject go in s_objects.ToArray())
			{
				if (go.m_name != first || go.IsAsset || (rootOnly && go.m_transform.m_parent != null)) continue;
				Transform t = rest.Length == 0 ? go.m_transform : go.m_transform.Find(rest);
				if (t != null && t.m_gameObject.activeInHierarchy) return t.m_gameObject;
			}
			return null;
		}

		// ---- scenes ---------------------------------------------------------------------------------

		/// <summary>Destroys every object not kept by DontDestroyOnLoad (nor a registered prefab), builds the
		/// registered scene with Awake held back, fills blank references, then runs Awake/OnEnable.</summary>
		internal static bool LoadScene(string name)
		{
			Action build;
			if (name == null || !s_scenes.TryGetValue(name, out build))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered (EngineHost.RegisterScene).");
				return false;
			}
			foreach (GameObject go in s_objects.ToArray())
				if (!go.m_destroyed && go.m_transform.m_parent == null && !go.m_dontDestroy && !go.m_isAsset) DestroyNow(go);
			int before = s_objects.Count;
			s_building = true;
			List<GameObject> roots = new List<GameObject>();
			try
			{
				try { build(); }
				catch (Exception e) { LogException(e); }
				for (int i = before; i < s_objects.Count; ++i)
				{
					GameObject r = s_objects[i].m_transform.root.m_gameObject;
					if (!r.m_destroyed && !r.m_isAsset && !roots.Contains(r)) roots.Add(r);
				}
				Blanks.Fill(roots);
			}
			finally { s_building = false; }
			foreach (GameObject go in s_objects.ToArray())
				if (!go.m_destroyed && go.m_transform.m_parent == null && !go.m_isAsset) ActivateTree(go);
			return true;
		}

		internal static AsyncOperation LoadSceneAsync(string name)
		{
			AsyncOperation op = new AsyncOperation();
			AddPoller(delegate { LoadScene(name); op.Finish(); return true; });
			return op;
		}

		/// <summary>Work checked at the start of each frame until it answers true.</summary>
		internal static void AddPoller(Func<bool> poll) { s_pollers.Add(poll); }

		// ---- instantiate ----------------------------------------------------------------------------

		internal static Object Instantiate(Object original, Transform parent, bool worldStays)
		{
			if (Object.IsNull(original)) { Debug.LogError("The Object you want to instantiate is null."); return null; }
			GameObject srcGo = original as GameObject;
			Component srcComp = original as Component;
			if (srcComp != null) srcGo = srcComp.m_gameObject;
			if (srcGo == null)
			{
				Object copy = original.CloneObject();
				copy.m_instanceId = new Object().m_instanceId;
				copy.m_name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject clone = Cloner.CloneTree(srcGo, map);
			clone.m_name = srcGo.m_name + "(Clone)";
			Transform ct = clone.m_transform;
			if (parent != null)
			{
				if (worldStays)
				{
					// Only the world position and scale are kept; the rotation stays the source's
					// local rotation under the new parent, whereas Unity also keeps the world
					// rotation.
					Vector3 pos = srcGo.m_transform.position, sc = srcGo.m_transform.lossyScale;
					ct.SetParent(parent, false);
					ct.m_localScale = Vector3.Scale(sc, Inv(parent.lossyScale));
					ct.position = pos;
				}
				else ct.SetParent(parent, false);
			}
			Cloner.Remap(map);
			if (clone.activeInHierarchy) Activate(clone);
			return srcComp != null ? map[srcComp] : clone;
		}

		static Vector3 Inv(Vector3 s) { return new Vector3(s.x == 0f ? 1f : 1f / s.x, s.y == 0f ? 1f : 1f / s.y, s.z == 0f ? 1f : 1f / s.z); }

		internal static void AddClonedBehaviour(MonoBehaviour mb) { s_behaviours.Add(mb); }

		// ---- the frame ------------------------------------------------------------------------------

		internal static void Frame(Action tick)
		{
			if (s_inFrame) { Debug.LogError("EngineHost.Step called from inside a frame; ignored."); return; }
			s_inFrame = true;
			try
			{
				s_frameCount++;
				// Game time moves by EngineHost.frameTime each frame, not by the real time elapsed
				// as in Unity, so WaitForSeconds and Invoke delays count in steps of that length.
				s_time += EngineHost.frameTime;
				Input.BeginFrame();
				foreach (Func<bool> p in s_pollers.ToArray())
				{
					bool done;
					try { done = p(); }
					catch (Exception e) { LogException(e); done = true; }
					if (done) s_pollers.Remove(p);
				}
				for (int pass = 0; pass < 10; ++pass)
				{
					bool any = false;
					foreach (MonoBehaviour mb in s_behaviours.ToArray())
					{
						if (mb.m_started || !mb.m_live || mb.m_destroyed || mb.m_gameObject.IsAsset) continue;
						any = true;
						mb.m_started = true;
						MethodInfo start = MessagesOf(mb.GetType()).Start;
						if (start == null) continue;
						IEnumerator r = Call(mb, start, null) as IEnumerator;
						if (r != null && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy) StartCoroutine(mb, r);
					}
					if (!any) break;
				}
				foreach (MonoBehaviour mb in s_behaviours.ToArray())
				{
					if (!mb.m_started || !mb.m_live || mb.m_destroyed || mb.m_gameObject.IsAsset) continue;
					Send(mb, MessagesOf(mb.GetType()).Update);
				}
				RunInvokes();
				RunCoroutines();
				if (tick != null)
				{
					try { tick(); }
					catch (Exception e) { LogException(e); }
				}
				RunDestroys();
				s_behaviours.RemoveAll(b => b.m_destroyed);
				Input.EndFrame();
			}
			finally { s_inFrame = false; }
		}
	}
}
