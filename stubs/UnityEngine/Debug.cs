// Stand-in for UnityEngine.Debug (Unity engine): log lines go to EngineHost.log and standard output.
namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { EngineHost.Emit(Text(message)); }
		public static void LogWarning(object message) { EngineHost.Emit("Warning: " + Text(message)); }
		public static void LogError(object message) { EngineHost.Emit("Error: " + Text(message)); }

		static string Text(object message) { return message == null ? "Null" : message.ToString(); }
	}
}
