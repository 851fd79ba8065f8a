/*
 * A serializable data class with no fields, whose clear() does nothing.
 */
using System;

[System.Serializable]
public class UserEtcDataV1
{
    public UserEtcDataV1 () 
	{
	}


	public void clear() {
	}
}
