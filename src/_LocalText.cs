/// <summary>
/// One entry of the text table (LocalTextLoader.m_localTexts): the text in the current language,
/// null when the entry has none for it.
/// </summary>
public class _LocalText
{
    public string strText;
}
