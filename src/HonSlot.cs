using UnityEngine;
using UnityEngine.UI;

// One soul slot of the battle HUD (ScenePlay.m_honSlot): the soul chosen for it in the lobby
// (Globals.get_hon_index), its energy cost, and how many of it are queued for the next send.
// The slot's button is usable while the energy covers the cost.
public class HonSlot : MonoBehaviour
{
    public RawImage m_icon = null;
    public Text m_txtCost = null;
    public Text m_txtCount = null;
    public GameObject m_lock = null;

    [HideInInspector] public int m_honCost = 0;
    [HideInInspector] public string m_hon = string.Empty;

    int m_index = 0;
    int m_count = 0;

    /// <summary>
    /// Slot index of the unlockedCount open slots; a locked slot or one without an owned soul
    /// stays empty.
    /// </summary>
    public void init(int _unlockedCount, int _index)
    {
        m_index = _index;
        m_hon = string.Empty;
        m_honCost = 0;
        int id = _index < _unlockedCount ? Globals.instance().get_hon_index(_index) : 0;
        UnitUserData user = id > 0 ? DataManager.instance().get_unit_user_data(id, "Hon") : null;
        if (user != null && user.gLv > 0)
        {
            m_hon = "mon" + id;
            m_honCost = int.Parse(ItemInfoLoader.instance().find_item_by_id(id, "Hon").dicStat["cost"]);
            m_icon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_mon" + id, "/Picture/");
        }
        m_icon.gameObject.SetActive(m_hon != string.Empty);
        m_txtCost.text = m_honCost.ToString();
        m_lock.SetActive(_index >= _unlockedCount);
        on_clear_summon();
        update_cost(0);
    }

    /// <summary>
    /// One more of this soul is queued.
    /// </summary>
    public void on_summon()
    {
        m_count++;
        m_txtCount.gameObject.SetActive(true);
        m_txtCount.text = m_count.ToString();
    }

    public void on_clear_summon()
    {
        m_count = 0;
        m_txtCount.gameObject.SetActive(false);
    }

    public void update_cost(int _energy)
    {
        Button button = GetComponent<Button>();
        if (button != null) button.interactable = m_hon != string.Empty && _energy >= m_honCost;
    }
}
