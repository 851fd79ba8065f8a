using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The player's ID, shown in the options popup.
/// </summary>
public class SecureData
{
	public ObscuredString name = string.Empty;
}
