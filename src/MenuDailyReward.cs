/*
 * Holds inspector-assigned references for an entry's title, icon, count and two state GameObjects;
 * Start and Update are empty.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class MenuDailyReward : MonoBehaviour
{
    public TextMeshProUGUI m_title;
    public RawImage m_icon;

    public GameObject m_select;
    public GameObject m_check;
    /// <summary>
    /// Uses legacy UI Text, unlike the TextMeshPro title.
    /// </summary>
    public Text m_count;

    public GameObject m_get;

    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
