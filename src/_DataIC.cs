using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// An id and a count. In UserData.m_listClearedStage the id is the stage and the count its clear
/// state: 1-3 story stars, 4 challenge, 5 hard, 6 hell. A struct, so a changed entry is written
/// back through the list indexer.
/// </summary>
public struct _DataIC
{
	public ObscuredInt id;
	public ObscuredInt cnt;
}
