using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Goes to the battle scene. The callers have already set the stage in Globals and loaded its
/// definition and bundle.
/// </summary>
public class LoadScene : MonoBehaviour
{
	private static LoadScene s_instance = null;

	public static LoadScene instance()
	{
		if (!s_instance)
			s_instance = new GameObject("LoadScene").AddComponent<LoadScene>();
		return s_instance;
	}

	void Awake()
	{
		s_instance = this;
	}

	public void on_play_scene()
	{
		SceneManager.LoadSceneAsync("play");
	}
}
