/// <summary>
/// One stage of the map select table.
/// </summary>
public class _MapSelectInfo
{
    public int id;
}
