using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The player's currencies, options and slots as last saved (the Globals setters copy each change
/// here before DataManager.save_user_data1), plus the first-week and daily reward dates.
/// </summary>
public class BaseData
{
	public ObscuredInt gem = 0;
	public ObscuredInt gold = 0;
	public ObscuredInt star = 0;
	public ObscuredInt trophy = 0;
	public ObscuredInt trophyOpen = 0;
	public bool soundOn = true;
	public bool musicOn = true;
	public int tutorialStep = 1;

	public ObscuredInt firstHero = 0;
	public ObscuredInt secondHero = 0;
	public ObscuredInt firstPet = 0;
	public ObscuredInt firstMercenary = 0;
	public ObscuredInt firstHon = 0;
	public ObscuredInt secondHon = 0;
	public ObscuredInt thirdHon = 0;

	// First-week rewards claimed (0..7) and the yyyyMMdd day of the last claim.
	public ObscuredInt first7 = 0;
	public ObscuredInt first7Time = 0;
	// yyyyMMdd anchor of the daily calendar; 0 = unset.
	public ObscuredInt dailyTime = 0;
}
