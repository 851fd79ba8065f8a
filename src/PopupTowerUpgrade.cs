using UnityEngine;
using UnityEngine.UI;

// The menu of a built tower ("popupSite_upgrade"): upgrade to the next grade for its price (up to
// the stage's highest grade), and for a barrack, set a new rally point with the next map tap.
public class PopupTowerUpgrade : PopupBase
{
    public Button m_btnUpgrade = null;
    public Text m_txtPrice = null;
    public GameObject m_btnRally = null;

    Agent m_tower = null;
    string m_nextKey = null;

    public void init(Agent _tower)
    {
        m_tower = _tower;
        m_nextKey = next_key(_tower.m_strDataKey);
        if (m_btnRally != null) m_btnRally.SetActive(_tower.m_towerType == KgUnit.eTowerType.eTYPE_BARRACK);
        refresh_ui();
    }

    // "AT_2" -> "AT_3"; null at the stage's highest grade.
    static string next_key(string _key)
    {
        int grade = int.Parse(_key.Substring(3)) + 1;
        if (grade > KgGameLogic.instance().m_curLevelData.nMaxTowerGrade || grade > 6) return null;
        return _key.Substring(0, 3) + grade;
    }

    void refresh_ui()
    {
        if (m_nextKey == null)
        {
            if (m_txtPrice != null) m_txtPrice.text = "-";
            if (m_btnUpgrade != null) m_btnUpgrade.interactable = false;
            return;
        }
        int price = PopupTowerBuild.get_price(m_nextKey);
        if (m_txtPrice != null) m_txtPrice.text = price.ToString();
        if (m_btnUpgrade != null) m_btnUpgrade.interactable = KgGameLogic.instance().get_game_gold() >= price;
    }

    public void on_btn_upgrade()
    {
        if (m_tower == null || m_nextKey == null) return;
        KgGameLogic logic = KgGameLogic.instance();
        int price = PopupTowerBuild.get_price(m_nextKey);
        if (logic.get_game_gold() < price)
        {
            SoundPool.instance().play_sound("error", null);
            return;
        }
        Agent prev = m_tower;
        m_tower = null;
        logic.m_scenePlay.on_btn_close_all();
        logic.update_gold(logic.get_game_gold() - price);
        logic.build_tower(m_nextKey, prev.transform.position, prev.m_vStandByPos, prev.m_btnSite, prev.get_id_site(), prev);
        prev.release(0f);
    }

    /// <summary>
    /// The next tap on the map moves the barrack's rally point (KgGameLogic.onTouchEnded).
    /// </summary>
    public void on_btn_rally()
    {
        if (m_tower == null || m_tower.GetComponent<BarrackTower>() == null) return;
        KgGameLogic logic = KgGameLogic.instance();
        logic.m_curTower = m_tower.gameObject;
        PopupManager.instance().on_close_all_popup();
        m_tower.on_ready_reset_stand_by_pos();
        logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_RESET_BARRACK_POS);
    }
}
