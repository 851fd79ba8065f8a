// Stand-in for the Facebook SDK for Unity (Facebook.Unity.FB), used by the game for analytics only.
// The service is not rebuilt: Init initialises at once and calls back, and every app event is
// written to the log instead of being sent.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public static class FB
	{
		public static bool IsInitialized { get; private set; }

		public static void Init(InitDelegate onInitComplete)
		{
			IsInitialized = true;
			Debug.Log("FB.Init");
			if (onInitComplete != null)
				onInitComplete();
		}

		public static void ActivateApp()
		{
			Debug.Log("FB.ActivateApp");
		}

		public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
		{
			Debug.Log("FB.LogPurchase " + logPurchase + " " + currency + describe(parameters));
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			Debug.Log("FB.LogAppEvent " + logEvent + (valueToSum.HasValue ? " " + valueToSum.Value : string.Empty) + describe(parameters));
		}

		private static string describe(Dictionary<string, object> parameters)
		{
			if (parameters == null)
				return string.Empty;
			List<string> parts = new List<string>();
			foreach (KeyValuePair<string, object> pair in parameters)
				parts.Add(pair.Key + "=" + pair.Value);
			return " {" + string.Join(", ", parts) + "}";
		}
	}
}
