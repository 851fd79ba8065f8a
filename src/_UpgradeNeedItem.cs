/// <summary>
/// An item an upgrade level uses up, e.g. a "Material".
/// </summary>
public class _UpgradeNeedItem
{
    public int id;
    public string type;
    public int amount;
}
