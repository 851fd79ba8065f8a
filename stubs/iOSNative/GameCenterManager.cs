// Stand-in for the iOS native plugin's Game Center sign-in (GameCenterManager) and native message
// box (IOSNativePopUpManager). The game never starts a Game Center sign-in, so OnAuthFinished is
// never raised; a message box is written to the log.
using System;
using UnityEngine;

public static class GameCenterManager
{
	public static event Action<SA.Common.Models.Result> OnAuthFinished;
}

public static class IOSNativePopUpManager
{
	public static void showMessage(string title, string message)
	{
		Debug.Log("[" + title + "] " + message);
	}
}
