/// <summary>
/// Version of the game build, shown on the start screen ("Ver " + version) and in the options.
/// </summary>
public static class CurrentBundleVersion
{
    public const string version = "1.0.0";
}
