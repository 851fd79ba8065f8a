// Stand-in for UnityEngine.SceneManagement.SceneManager (Unity engine): loads the scenes the host
// registered (EngineHost.RegisterScene): everything not kept by DontDestroyOnLoad is destroyed, then the scene is built.
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		/// <summary>Loads the scene at once.</summary>
		public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }

		/// <summary>Loads the scene at the start of the next frame; the operation is done after it.</summary>
		public static AsyncOperation LoadSceneAsync(string sceneName) { return Engine.LoadSceneAsync(sceneName); }
	}
}
