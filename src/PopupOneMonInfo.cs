/*
 * Fills a monster's info popup from one monster key, which names both its icon texture and the
 * localised texts for its name and description.
 */
using UnityEngine;
using UnityEngine.UI;

// "popupMonInfo": picture, name and description of one monster.
public class PopupOneMonInfo : PopupBase
{
    public RawImage m_icon = null;
    public Text m_txtName = null;
    public Text m_txtDesc = null;

    [HideInInspector] public string m_key = string.Empty;

    public void set_key(string _monsterKey)
    {
        m_key = _monsterKey;
        // The icon is the texture named "Icon_" followed by the key, loaded from the /Picture/
        // folder of the image resources.
        m_icon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_" + _monsterKey, "/Picture/");
        m_txtName.text = LocalTextLoader.instance().get_string(_monsterKey + ".name");
        m_txtDesc.text = LocalTextLoader.instance().get_string(_monsterKey + ".desc");
    }
}
