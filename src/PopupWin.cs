using System.Collections.Generic;
using UnityEngine;

// "popupWin": the stars won and the rewards granted (KgGameLogic.co_finalize_game_play leaves
// them in m_cntClearStar and the reward lists); then back to the lobby or the same stage again.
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
        add_cards(logic.m_firstRewards);
        add_cards(logic.m_defaultRewards);
        add_cards(logic.m_randomRewards);
    }

    void add_cards(List<ItemUserData> _items)
    {
        for (int i = 0; _items != null && i < _items.Count; i++)
        {
            GameObject card = Instantiate(m_rewardCard.gameObject);
            card.transform.SetParent(m_rewardCard.transform.parent, false);
            card.SetActive(true);
            card.GetComponent<ItemCard>().init(_items[i]);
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
