/*
 * Holds inspector-assigned references to an item's title, description, icon and three GameObjects;
 * its Start and Update bodies are empty.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class Menu7DaysItem : MonoBehaviour
{
    public TextMeshProUGUI m_title;
    public TextMeshProUGUI m_desc;
    public RawImage m_icon;

    public GameObject m_select;
    public GameObject m_cover;
    public GameObject m_check;

    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
