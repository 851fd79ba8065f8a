/// <summary>
/// When a monster on path id_src_path reaches point idx_event_point, strEventMonId is sent onto
/// path id_dest_path.
/// </summary>
public class _StageEvent
{
    public int id_src_path;
    public int idx_event_point;
    public int id_dest_path;
    public string strEventMonId;
}
