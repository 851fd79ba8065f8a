using DG.Tweening;
using UnityEngine.SceneManagement;

// "popupPause": the game stands still while it is open; the player goes on, plays the stage
// again or goes back to the lobby.
public class PopupPause : PopupBase
{
    static bool s_isLeaving = false;

    void OnEnable()
    {
        s_isLeaving = false;
        if (KgGameLogic.instance() != null && !KgGameLogic.s_isGameOver) KgGameLogic.instance().pause();
    }

    void OnDisable()
    {
        if (!s_isLeaving && KgGameLogic.instance() != null && !KgGameLogic.s_isGameOver) KgGameLogic.instance().resume();
    }

    public void on_btn_resume()
    {
        PopupManager.instance().on_close_one_popup(false);
    }

    public void on_btn_retry()
    {
        retry();
    }

    public void on_btn_lobby()
    {
        go_lobby();
    }

    /// <summary>
    /// Plays the same stage again (its definition and map stay loaded).
    /// </summary>
    public static void retry()
    {
        leave();
        LoadScene.instance().on_play_scene();
    }

    public static void go_lobby()
    {
        leave();
        SceneManager.LoadSceneAsync("lobbyVelrovo");
    }

    // Pending battle tweens end with the battle, as ScenePlay's reload does.
    static void leave()
    {
        s_isLeaving = true;
        DOTween.Clear(true);
        DOTween.Init(false, true, LogBehaviour.ErrorsOnly);
    }
}
