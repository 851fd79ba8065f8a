// Stand-in for CodeStage Anti-Cheat Toolkit 1.x's ObscuredPrefs (CodeStage.AntiCheat.ObscuredTypes).
// Values go through UnityEngine.PlayerPrefs under the key prefix "ObscuredPrefs." and persist with
// it. The real store encrypts them with CryptoKey and reports tampered or foreign saves through the
// two callbacks; here the values are kept as they are, so the key is only held and the callbacks
// are held but never raised.
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public static class ObscuredPrefs
	{
		private const string PREFIX = "ObscuredPrefs.";

		public static string CryptoKey = string.Empty;

		// Fields, not events: the game assigns them with '='.
		public static System.Action onAlterationDetected;
		public static System.Action onPossibleForeignSavesDetected;

		public static int GetInt(string key, int defaultValue)
		{
			return PlayerPrefs.GetInt(PREFIX + key, defaultValue);
		}

		public static void SetInt(string key, int value)
		{
			PlayerPrefs.SetInt(PREFIX + key, value);
		}

		public static string GetString(string key, string defaultValue)
		{
			return PlayerPrefs.GetString(PREFIX + key, defaultValue);
		}

		public static void SetString(string key, string value)
		{
			PlayerPrefs.SetString(PREFIX + key, value);
		}

		public static void Save()
		{
			PlayerPrefs.Save();
		}
	}
}
