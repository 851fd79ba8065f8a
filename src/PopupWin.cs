using System.Collections.Generic;
using UnityEngine;

// "popupWin": the stars won and the rewards granted (KgGameLogic.co_finalize_game_play leaves
// them in m_cntClearStar, the reward lists and m_rewardRate, at which the random rewards were
// granted); then back to the lobby or the same stage again.
public class PopupWin : PopupBase
{
    public GameObject[] m_stars = null;
    public ItemCard m_rewardCard = null;     // template of one reward, copied beside itself

    List<GameObject> m_cards = new List<GameObject>();

    void OnEnable()
    {
        KgGameLogic logic = KgGameLogic.instance();
        if (logic == null) return;
        int stars = logic.m_cntClearStar;
        for (int i = 0; m_stars != null && i < m_stars.Length; i++)
            m_stars[i].SetActive(i < stars);
        for (int i = 0; i < m_cards.Count; i++)
            Destroy(m_cards[i]);
        m_cards.Clear();
        m_rewardCard.gameObject.SetActive(false);
        add_cards(logic.m_firstRewards, 1f);
        add_cards(logic.m_defaultRewards, 1f);
        add_cards(logic.m_randomRewards, logic.m_rewardRate);
    }

    // Counts as UserData.add_item grants them at the rate.
    void add_cards(List<ItemUserData> _items, float _rate)
    {
        for (int i = 0; _items != null && i < _items.Count; i++)
        {
            GameObject card = Instantiate(m_rewardCard.gameObject);
            card.transform.SetParent(m_rewardCard.transform.parent, false);
            card.SetActive(true);
            int count = (int)System.Math.Round((int)_items[i].cnt * _rate, System.MidpointRounding.AwayFromZero);
            card.GetComponent<ItemCard>().init(new ItemUserData(_items[i].id, _items[i].type, count, 0));
            m_cards.Add(card);
        }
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
