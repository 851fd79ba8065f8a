using UnityEngine;
using UnityEngine.UI;

// The build menu of an open site ("popupSite_build"): the four first-grade towers with their
// prices. The first tap on one shows its range on the site; a second tap builds it if the gold
// is there, and spends the price.
public class PopupTowerBuild : PopupBase
{
    // In the order of s_keys: archer, barrack, cannon, magic.
    public Button[] m_btnTowers = null;
    public Text[] m_txtPrices = null;

    static string[] s_keys = { "AT_1", "BT_1", "CT_1", "MT_1" };

    GameObject m_site = null;
    int m_siteId = 0;
    string m_selected = null;
    GameObject m_preview = null;

    public void init(GameObject _siteButton, int _siteId)
    {
        clear_preview();
        m_site = _siteButton;
        m_siteId = _siteId;
        for (int i = 0; i < s_keys.Length; i++)
        {
            if (m_txtPrices != null && i < m_txtPrices.Length && m_txtPrices[i] != null)
                m_txtPrices[i].text = get_price(s_keys[i]).ToString();
        }
        refresh_ui();
    }

    /// <summary>
    /// Build or upgrade price of a tower key (its info "price").
    /// </summary>
    public static int get_price(string _key)
    {
        return int.Parse(TowerInfoLoader.instance().get_data(_key).info.dicInfo["price"]);
    }

    // ScenePlay sends it when the gold changes.
    void refresh_ui()
    {
        int gold = KgGameLogic.instance().get_game_gold();
        for (int i = 0; m_btnTowers != null && i < m_btnTowers.Length && i < s_keys.Length; i++)
        {
            if (m_btnTowers[i] != null) m_btnTowers[i].interactable = gold >= get_price(s_keys[i]);
        }
    }

    /// <summary>
    /// _key: "AT_1", "BT_1", "CT_1" or "MT_1".
    /// </summary>
    public void on_btn_build(string _key)
    {
        if (m_site == null) return;
        KgGameLogic logic = KgGameLogic.instance();
        if (m_selected != _key)
        {
            clear_preview();
            m_selected = _key;
            m_preview = logic.simulate_tower(_key, m_site.transform.position, m_site.GetComponent<Button>(), m_siteId);
            return;
        }
        int price = get_price(_key);
        if (logic.get_game_gold() < price)
        {
            SoundPool.instance().play_sound("error", null);
            return;
        }
        clear_preview();
        logic.update_gold(logic.get_game_gold() - price);
        logic.build_tower(_key, m_site.transform.position, m_site.GetComponent<Button>(), m_siteId);
        m_site = null;
        logic.m_scenePlay.on_btn_close_all();
    }

    void OnDisable()
    {
        clear_preview();
    }

    void clear_preview()
    {
        m_selected = null;
        if (m_preview != null)
        {
            m_preview.transform.Find("imgArea").gameObject.SetActive(false);
            m_preview.GetComponent<Agent>().release(0f);
        }
        m_preview = null;
    }
}
