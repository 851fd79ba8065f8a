using UnityEngine;
using UnityEngine.UI;

// "popupNewMercenary": tells the player which mercenary a first clear of stage 10, 20 or 30 gave.
public class PopupNewMercenary : PopupBase
{
    public RawImage m_icon = null;
    public Text m_txtName = null;

    [HideInInspector] public int m_mercenaryIndex = 0;

    public void set_key(int _mercenaryIndex)
    {
        m_mercenaryIndex = _mercenaryIndex;
        m_icon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Mercenary" + _mercenaryIndex, "/Picture/");
        m_txtName.text = LocalTextLoader.instance().get_string("Mercenary" + _mercenaryIndex + ".name");
    }
}
