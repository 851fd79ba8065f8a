using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// An owned item and its count, or one entry of a reward list. The fourth constructor argument is
/// 0 at every call and is not kept.
/// </summary>
public class ItemUserData
{
	public int id;
	public string type;
	public ObscuredInt cnt;

	public ItemUserData(int _id, string _type, int _cnt, int _x)
	{
		id = _id;
		type = _type;
		cnt = _cnt;
	}
}
