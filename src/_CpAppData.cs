/// <summary>
/// Pairs a promoted app's id with its image URL.
/// </summary>
public class _CpAppData
{
    public string m_app;
    public string m_url;

    public _CpAppData()
    {
    }

    public _CpAppData(string _app, string _url)
    {
        m_app = _app;
        m_url = _url;
    }
}
