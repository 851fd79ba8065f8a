using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The bought level of one upgrade skill; 0 or less means not bought.
/// </summary>
public class UpgradeUserData
{
	public ObscuredInt lv;
}
