using UnityEngine;

// Gold lying on the map; KgGameLogic.add_gold_from_farm pays m_reward unless m_received.
public class FarmGold : MonoBehaviour
{
    public bool m_received = false;
    public int m_reward = 0;
}
