// What the Unity editor's scene files would hold, reduced to what the code looks up: each scene is a short
// list of objects (the path the code finds them under) and the project components on them. The engine
// stand-in fills the inspector references the lists leave empty with blank objects (EngineHost.FillBlanks).
// Shared by the three scene lists (BootScene, LobbyScene, PlayScene), the example's commands and the tests.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class SceneBuilder
{
	// Roots made by the lists; a scene load destroys them, and dead ones are dropped on use.
	static readonly List<GameObject> s_roots = new List<GameObject>();

	public static void RegisterAll()
	{
		EngineHost.RegisterScene(BootScene.NAME, BootScene.Build);
		EngineHost.RegisterScene(LobbyScene.NAME, LobbyScene.Build);
		EngineHost.RegisterScene(PlayScene.NAME, PlayScene.Build);
	}

	/// <summary>The object at path ("CanvasPopup/popupStore"), made with its missing parents, with the
	/// components added.</summary>
	public static GameObject Node(string path, params Type[] components)
	{
		s_roots.RemoveAll(r => !r);
		string[] parts = path.Split('/');
		GameObject go = s_roots.Find(r => r.name == parts[0]);
		if (!go)
		{
			go = new GameObject(parts[0]);
			s_roots.Add(go);
		}
		for (int i = 1; i < parts.Length; ++i)
		{
			Transform t = go.transform.Find(parts[i]);
			if (!t)
			{
				t = new GameObject(parts[i]).transform;
				t.SetParent(go.transform, false);
			}
			go = t.gameObject;
		}
		foreach (Type c in components)
			if (!go.GetComponent(c))
				go.AddComponent(c);
		return go;
	}

	/// <summary>Node left inactive: a popup or panel that waits to be opened.</summary>
	public static GameObject Hidden(string path, params Type[] components)
	{
		GameObject go = Node(path, components);
		go.SetActive(false);
		return go;
	}

	/// <summary>The first live component of type t in the scene, inactive objects included; else the one on
	/// an active object named after the type (the game's singletons, kept across scenes).</summary>
	public static Component Find(Type t)
	{
		s_roots.RemoveAll(r => !r);
		foreach (GameObject r in s_roots)
			foreach (Component c in r.GetComponentsInChildren<Component>(true))
				if (t.IsInstanceOfType(c)) return c;
		GameObject named = GameObject.Find(t.Name);
		return named ? named.GetComponent(t) : null;
	}

	public static T Find<T>() where T : Component { return (T)Find(typeof(T)); }

	/// <summary>A type of the game or of the stand-ins by its plain name ("PopupGDPR1", "Globals").</summary>
	public static Type FindType(string name)
	{
		foreach (System.Reflection.Assembly a in new[] { typeof(Globals).Assembly, typeof(GameObject).Assembly })
			foreach (Type t in a.GetTypes())
				if (t.Name == name && !t.IsNested) return t;
		return null;
	}
}
