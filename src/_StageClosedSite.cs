/// <summary>
/// A tower site (id 1-based) closed at the start; price 0 keeps it hidden, a price above 0 lets the
/// player reopen it.
/// </summary>
public class _StageClosedSite
{
    public int id;
    public int price;
}
