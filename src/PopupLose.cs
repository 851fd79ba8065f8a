using UnityEngine;
using UnityEngine.UI;

// "popupLose": the wave reached, and in a named mode (infinity) the score of the monsters
// killed; then back to the lobby or the same stage again.
public class PopupLose : PopupBase
{
    public Text m_txtWave = null;
    public Text m_txtScore = null;

    void OnEnable()
    {
        KgGameLogic logic = KgGameLogic.instance();
        if (logic == null) return;
        m_txtWave.text = ((int)logic.m_idCurWave).ToString();
        m_txtScore.gameObject.SetActive(Globals.instance().m_mode != string.Empty);
        m_txtScore.text = ((int)logic.m_killedLife).ToString();
    }

    public void on_btn_lobby()
    {
        PopupPause.go_lobby();
    }

    public void on_btn_retry()
    {
        PopupPause.retry();
    }
}
