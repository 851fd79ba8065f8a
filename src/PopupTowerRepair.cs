using UnityEngine;
using UnityEngine.UI;

// The menu of a closed site ("popupSite_repair"): reopens it for the stage's price, after which it
// takes a tower like any open site.
public class PopupTowerRepair : PopupBase
{
    // Per site (1-based id - 1): true when a tower can be built there.
    public static bool[] s_openedSite = new bool[0];

    public Button m_btnRepair = null;
    public Text m_txtPrice = null;

    GameObject m_site = null;
    int m_siteId = 0;

    /// <summary>
    /// Shows a closed site that can be reopened: its button is greyed.
    /// </summary>
    public static void on_site_off(Transform _siteButton)
    {
        set_site_color(_siteButton, Color.gray);
    }

    static void set_site_color(Transform _siteButton, Color _color)
    {
        Image image = _siteButton.GetComponent<Image>();
        if (image != null) image.color = _color;
    }

    public void init(GameObject _siteButton, int _siteId)
    {
        m_site = _siteButton;
        m_siteId = _siteId;
        refresh_ui();
    }

    void refresh_ui()
    {
        if (m_site == null) return;
        int price = KgGameLogic.instance().get_price_to_open_site(m_siteId);
        if (m_txtPrice != null) m_txtPrice.text = price.ToString();
        if (m_btnRepair != null) m_btnRepair.interactable = KgGameLogic.instance().get_game_gold() >= price;
    }

    public void on_btn_repair()
    {
        if (m_site == null) return;
        KgGameLogic logic = KgGameLogic.instance();
        int price = logic.get_price_to_open_site(m_siteId);
        if (logic.get_game_gold() < price)
        {
            SoundPool.instance().play_sound("error", null);
            return;
        }
        logic.update_gold(logic.get_game_gold() - price);
        s_openedSite[m_siteId - 1] = true;
        set_site_color(m_site.transform, Color.white);
        m_site = null;
        logic.m_scenePlay.on_btn_close_all();
    }
}
