// Stand-in for UnityEngine.Resources (Unity engine): assets by path. A registered asset (EngineHost.RegisterAsset)
// first; else text assets from <UNITY_ASSETS_PATH>/<path>.xml|.txt|.json|.bytes, textures from <path>.png (null when
// missing); any other type is a blank placeholder named after the path's last segment (missing art).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_registered = new Dictionary<string, Object>();
		static readonly Dictionary<string, Object> s_placeholders = new Dictionary<string, Object>();
		static readonly string[] s_textExtensions = { ".xml", ".txt", ".json", ".bytes" };

		static string Norm(string path) { return (path ?? "").Replace('\\', '/').Trim('/'); }

		internal static void Register(string path, Object asset)
		{
			GameObject go = asset as GameObject;
			if (go != null)
			{
				if (go.m_transform.m_parent != null) go.m_transform.SetParent(null, false);
				go.m_isAsset = true;
			}
			s_registered[Norm(path)] = asset;
		}

		static string Root()
		{
			string r = Environment.GetEnvironmentVariable("UNITY_ASSETS_PATH");
			return string.IsNullOrEmpty(r) ? AppContext.BaseDirectory : r;
		}

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type type)
		{
			string key = Norm(path);
			Object reg;
			if (s_registered.TryGetValue(key, out reg) && !Object.IsNull(reg))
			{
				if (type.IsInstanceOfType(reg)) return reg;
				if (reg is GameObject && typeof(Component).IsAssignableFrom(type)) return ((GameObject)reg).GetComponent(type);
			}
			if (type == typeof(TextAsset))
			{
				foreach (string ext in s_textExtensions)
				{
					string file = Path.Combine(Root(), key + ext);
					if (File.Exists(file)) { TextAsset t = new TextAsset(); t.m_bytes = File.ReadAllBytes(file); t.m_name = LastSegment(key); return t; }
				}
				return null;
			}
			if (type == typeof(Texture) || type == typeof(Texture2D))
			{
				string file = Path.Combine(Root(), key + ".png");
				if (!File.Exists(file)) return null;
				Texture2D tex = new Texture2D();
				tex.LoadImage(File.ReadAllBytes(file));
				tex.m_name = LastSegment(key);
				return tex;
			}
			if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type) || type == typeof(Object)) type = typeof(GameObject);
			string pkey = type.FullName + "|" + key;
			Object ph;
			// A missing asset of any type other than TextAsset or Texture gives a placeholder, and
			// the same object for one type and path each time, where Unity's Resources.Load
			// returns null.
			if (s_placeholders.TryGetValue(pkey, out ph) && !Object.IsNull(ph)) return ph;
			ph = Placeholder(type, LastSegment(key));
			if (ph != null) s_placeholders[pkey] = ph;
			return ph;
		}

		static Object Placeholder(Type type, string name)
		{
			if (type == typeof(GameObject))
			{
				GameObject go = new GameObject(name);
				go.m_isAsset = true;
				return go;
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = new GameObject(name);
				go.m_isAsset = true;
				return go.AddComponent(type);
			}
			try
			{
				Object o = (Object)Activator.CreateInstance(type, true);
				o.m_name = name;
				return o;
			}
			catch (Exception) { return null; }
		}

		static string LastSegment(string key)
		{
			int i = key.LastIndexOf('/');
			return i < 0 ? key : key.Substring(i + 1);
		}
	}
}
