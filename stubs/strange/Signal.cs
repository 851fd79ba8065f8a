// Stand-in for the namespace strange.extensions.signal.impl of the StrangeIoC framework. The game
// only imports it and uses no signal, so it holds nothing usable.
namespace strange.extensions.signal.impl
{
	internal static class SignalNamespace
	{
	}
}
