// Stand-in for UnityEngine.Application (Unity engine): data folder and language from the settings
// (UNITY_PERSISTENT_DATA_PATH, UNITY_SYSTEM_LANGUAGE); Quit and OpenURL are logged (Quit sets EngineHost.quitRequested).
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		static string s_setting, s_path;

		/// <summary>UNITY_PERSISTENT_DATA_PATH (read on use), or "userdata" beside the program; created if missing;
		/// no trailing slash.</summary>
		public static string persistentDataPath
		{
			get
			{
				string v = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") ?? "";
				if (s_path == null || v != s_setting)
				{
					string p = v.Length == 0 ? Path.Combine(AppContext.BaseDirectory, "userdata") : v;
					s_path = Path.GetFullPath(p).TrimEnd('/', '\\');
					s_setting = v;
				}
				Directory.CreateDirectory(s_path);
				return s_path;
			}
		}

		/// <summary>UNITY_SYSTEM_LANGUAGE (a SystemLanguage name, e.g. "Korean"), default English.</summary>
		public static SystemLanguage systemLanguage
		{
			get
			{
				SystemLanguage l;
				string v = Environment.GetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE");
				if (!string.IsNullOrEmpty(v) && Enum.TryParse(v.Trim(), true, out l)) return l;
				return SystemLanguage.English;
			}
		}

		public static int targetFrameRate { get; set; } = -1;
		public static bool isPlaying { get { return true; } }

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			EngineHost.quitRequested = true;
		}

		public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
	}
}
