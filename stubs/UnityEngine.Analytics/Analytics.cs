// Stand-in for UnityEngine.Analytics.Analytics (Unity Analytics): custom events are logged, not sent.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok = 0 }

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			StringBuilder sb = new StringBuilder("Analytics.CustomEvent ").Append(customEventName);
			if (eventData != null)
				foreach (KeyValuePair<string, object> kv in eventData) sb.Append(' ').Append(kv.Key).Append('=').Append(kv.Value);
			Debug.Log(sb.ToString());
			// Always Ok; Unity can also return failure results.
			return AnalyticsResult.Ok;
		}
	}
}
