// Stand-in for UnityEngine.PlayerPrefs (Unity engine): a key/value store kept in the file "playerprefs.txt"
// (lines key<TAB>type<TAB>value) under Application.persistentDataPath; every change is written through.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static string s_file;
		static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();

		/// <summary>The store of the current data folder (reloaded when the setting points elsewhere).</summary>
		static Dictionary<string, object> Store()
		{
			string file = Path.Combine(Application.persistentDataPath, "playerprefs.txt");
			if (file == s_file) return s_values;
			s_file = file;
			s_values.Clear();
			if (File.Exists(file))
			{
				foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
				{
					string[] p = line.Split('\t');
					if (p.Length != 3) continue;
					string key = Unescape(p[0]), v = Unescape(p[2]);
					int i;
					if (p[1] == "i" && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) s_values[key] = i;
					else if (p[1] == "s") s_values[key] = v;
				}
			}
			return s_values;
		}

		static void Write()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> kv in s_values)
			{
				string type = kv.Value is int ? "i" : "s";
				string v = Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
				sb.Append(Escape(kv.Key)).Append('\t').Append(type).Append('\t').Append(Escape(v)).Append('\n');
			}
			string tmp = s_file + ".tmp";
			File.WriteAllText(tmp, sb.ToString(), new UTF8Encoding(false));
			File.Move(tmp, s_file, true);
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; ++i)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					char n = s[++i];
					sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
				}
				else sb.Append(c);
			}
			return sb.ToString();
		}

		static void Set(string key, object value)
		{
			Store()[key] = value;
			// Unity keeps PlayerPrefs changes in memory and writes them to disk on Save or at
			// application quit; this stub rewrites the whole file after every SetInt or SetString.
			Write();
		}

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue)
		{
			object v;
			return Store().TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
		}
		public static void SetInt(string key, int value) { Set(key, value); }

		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue)
		{
			object v;
			return Store().TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
		}
		public static void SetString(string key, string value) { Set(key, value ?? ""); }

		/// <summary>Writes the store to its file (changes are already written through).</summary>
		public static void Save()
		{
			Store();
			Write();
		}
	}
}
