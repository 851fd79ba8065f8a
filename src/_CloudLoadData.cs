using UnityEngine.Events;

/// <summary>
/// One queued cloud load: the saved game's name and who gets its bytes.
/// </summary>
public struct _CloudLoadData
{
	public string savedName;
	public UnityAction<byte[]> callback;
}
