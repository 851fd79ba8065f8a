using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The player's record of one unit ("Hero", "Mercenary", "Hon", "Pet"). Heroes count gLv from 0
/// (shown +1); the other types use 0 for not owned and 1..10 for their level. gExp is the total
/// experience of a hero, the cards spent on a soul and the gold spent on a mercenary.
/// </summary>
public class UnitUserData
{
	public int id;
	public string type;
	public ObscuredInt gExp;
	public ObscuredInt gLv;

	public UnitUserData(int _id, string _type, int _gExp, int _gLv)
	{
		id = _id;
		type = _type;
		gExp = _gExp;
		gLv = _gLv;
	}
}
