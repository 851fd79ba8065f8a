// Stand-in for the namespace CodeStage.AntiCheat.Detectors of CodeStage Anti-Cheat Toolkit. The game
// only imports it and starts no detector, so it holds nothing usable.
namespace CodeStage.AntiCheat.Detectors
{
	internal static class DetectorsNamespace
	{
	}
}
