// The start: the host's part that Unity would do. Registers the scenes, loads the boot scene, runs frames and
// reads typed commands on standard input, one per line (each what a tap or a key would do):
//   <ComponentType> <method> [arg]   call that handler on the scene's object (as a button's wired handler);
//                                    an object argument is given by its path ("CanvasPopup/popupMapSelect/Modes/Mode1/1")
//   key escape                       a key press (Input.GetKeyDown during the next frame)
//   wait <seconds>                   run frames for that much game time
//   get <ComponentType> <member>     print a field or property (static ones too; "m_txtCurGem.text" goes on)
//   quit
// Debug.Log lines go to standard output. Ends when input ends, on quit, or when the game calls Application.Quit.
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
	// Frames run after each command, so coroutines and web replies advance.
	const int FRAMES = 5;
	const BindingFlags ANY = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;

	static void Main()
	{
		SceneBuilder.RegisterAll();
		SceneManager.LoadScene(BootScene.NAME);
		EngineHost.Step(FRAMES);

		string line;
		while (!EngineHost.quitRequested && (line = Console.ReadLine()) != null)
		{
			string[] words = line.Trim().Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#"))
				continue;
			Console.WriteLine("> " + string.Join(" ", words));
			if (words[0] == "quit")
				break;
			try { Run(words); }
			catch (Exception e) { Console.WriteLine("? " + e.Message); }
			EngineHost.Step(FRAMES);
		}
	}

	static void Run(string[] w)
	{
		if (w[0] == "key" && w.Length == 2)
			EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true));
		else if (w[0] == "wait" && w.Length == 2)
			EngineHost.Run(float.Parse(w[1], CultureInfo.InvariantCulture));
		else if (w[0] == "get" && w.Length == 3)
			Get(w[1], w[2]);
		else if (w.Length >= 2)
			Call(w[0], w[1], w.Length > 2 ? w[2] : null);
		else
			throw new ArgumentException("unknown command");
	}

	static Type TypeOf(string name)
	{
		Type t = SceneBuilder.FindType(name);
		if (t == null)
			throw new ArgumentException("no type " + name);
		return t;
	}

	static object Target(Type t, bool isStatic)
	{
		if (isStatic)
			return null;
		Component c = SceneBuilder.Find(t);
		if (!c)
			throw new ArgumentException("no live " + t.Name);
		return c;
	}

	/// <summary>The handler by name taking the one argument given (converted) or none, optional parameters
	/// left at their defaults.</summary>
	static void Call(string type, string method, string arg)
	{
		Type t = TypeOf(type);
		int given = arg == null ? 0 : 1;
		foreach (MethodInfo m in t.GetMethods(ANY))
		{
			ParameterInfo[] ps = m.GetParameters();
			if (m.Name != method || ps.Length < given || m.IsGenericMethodDefinition)
				continue;
			object[] args = new object[ps.Length];
			bool fits = true;
			for (int i = 0; i < ps.Length && fits; ++i)
			{
				if (i < given)
					fits = TryConvert(arg, ps[i].ParameterType, out args[i]);
				else if (ps[i].IsOptional)
					args[i] = ps[i].DefaultValue;
				else
					fits = false;
			}
			if (!fits)
				continue;
			object result = null;
			try { result = m.Invoke(Target(t, m.IsStatic), args); }
			catch (TargetInvocationException e) { Debug.LogError(e.InnerException.ToString()); }
			if (result != null && m.ReturnType != typeof(void) && !(result is System.Collections.IEnumerator))
				Console.WriteLine(type + "." + method + " = " + Show(result));
			return;
		}
		throw new ArgumentException("no " + type + "." + method + " taking " + (arg == null ? "no argument" : "\"" + arg + "\""));
	}

	static bool TryConvert(string s, Type to, out object value)
	{
		value = null;
		try
		{
			if (to == typeof(string)) value = s;
			else if (to.IsEnum) value = Enum.Parse(to, s, true);
			else if (to == typeof(int) || to == typeof(float) || to == typeof(bool) || to == typeof(long) || to == typeof(double))
				value = Convert.ChangeType(s, to, CultureInfo.InvariantCulture);
			else if (s.Contains('/') && (to == typeof(GameObject) || typeof(Component).IsAssignableFrom(to)))
			{
				// An object of the scene by its path (inactive ones too), as the inspector hands a button's
				// object to its handler.
				string[] p = s.Split('/', 2);
				GameObject root = GameObject.Find(p[0]);
				Transform t = root ? root.transform.Find(p[1]) : null;
				value = !t ? null : to == typeof(GameObject) ? t.gameObject : (object)t.GetComponent(to);
				// A toggle hands itself to its handler once the tap has turned it on.
				if (value is UnityEngine.UI.Toggle) ((UnityEngine.UI.Toggle)value).isOn = true;
				return value != null;
			}
			else if (to.GetMethod("op_Implicit", new[] { typeof(int) }) != null) // e.g. ObscuredInt
				value = to.GetMethod("op_Implicit", new[] { typeof(int) }).Invoke(null, new object[] { int.Parse(s, CultureInfo.InvariantCulture) });
			else return false;
			return true;
		}
		catch (Exception) { return false; }
	}

	/// <summary>member may go on through fields/properties of the value: "m_txtCurGem.text".</summary>
	static void Get(string type, string member)
	{
		Type t = TypeOf(type);
		object v = null;
		bool first = true;
		foreach (string name in member.Split('.'))
		{
			FieldInfo f = t.GetField(name, ANY);
			PropertyInfo p = f == null ? t.GetProperty(name, ANY) : null;
			if (f == null && (p == null || p.GetIndexParameters().Length > 0))
				throw new ArgumentException("no " + t.Name + "." + name);
			bool isStatic = f != null ? f.IsStatic : p.GetGetMethod(true).IsStatic;
			object target = isStatic ? null : first ? Target(t, false) : v;
			if (!isStatic && target == null)
				throw new ArgumentException(name + " of null");
			v = f != null ? f.GetValue(target) : p.GetValue(target);
			t = f != null ? f.FieldType : p.PropertyType;
			if (v != null) t = v.GetType();
			first = false;
		}
		Console.WriteLine(type + "." + member + " = " + Show(v));
	}

	static string Show(object v)
	{
		if (v is UnityEngine.Object)
			return (UnityEngine.Object)v ? ((UnityEngine.Object)v).name : "null";
		// A list shows its entries; a plain record (ItemUserData, ...) its public fields.
		if (v is System.Collections.IEnumerable && !(v is string))
			return "[" + string.Join(", ", System.Linq.Enumerable.Select(System.Linq.Enumerable.Cast<object>((System.Collections.IEnumerable)v), Show)) + "]";
		if (v != null && v.GetType().GetMethod("ToString", Type.EmptyTypes).DeclaringType == typeof(object))
			return "{" + string.Join(", ", Array.ConvertAll(v.GetType().GetFields(), f => f.Name + "=" + Show(f.GetValue(v)))) + "}";
		return v == null ? "null" : Convert.ToString(v, CultureInfo.InvariantCulture);
	}
}
