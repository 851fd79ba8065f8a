/*
 * Queues saved-game writes and reads against Google Play Games and runs them one at a time. Save
 * and Load append to separate lists and start a chain only when nothing is in flight. Each
 * open-then-commit or open-then-read callback removes the head and starts the next entry until the
 * list is empty, and then m_isSuccess becomes true. A failed step clears its whole list and resets
 * the flags. m_work keeps the two chains apart: Save returns false while a load runs, and Load
 * returns false while a save runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GooglePlayGames;
using GooglePlayGames.BasicApi.SavedGame;
using GooglePlayGames.BasicApi;

using UnityEngine.SocialPlatforms;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A named block of bytes queued for upload; the name selects the cloud save slot.
/// </summary>
public struct _CloudSaveData
{
	public string saveName;
	public byte[] saveData;

	public _CloudSaveData( string _name, byte[] _data )
	{
		saveName = _name;
		saveData = _data;
	}
}

public class GpgsCloud
{
	//싱글톤 처리
	static GpgsCloud	s_instance = null;
	public static GpgsCloud instance()
	{
		if(s_instance == null)
			s_instance = new GpgsCloud();

		return s_instance;
	}

	//작업중?
	bool m_working = false;

	/// <summary>
	/// Reads whatever social platform is active; the casts below also require it to be
	/// PlayGamesPlatform.
	/// </summary>
	public bool Authenticated
	{
		get { return Social.Active.localUser.authenticated;	}
	}

	public enum EWork
	{
		eNone = 0,
		eSave,
		eLoad,
	}
	EWork m_work = EWork.eNone;

	/// <summary>
	/// Reset to false when each request starts and set true only when a whole queue finishes;
	/// failures leave it false.
	/// </summary>
	public bool m_isSuccess = false;

	public bool Working
	{
		get { return m_working; }
	}

	/// <summary>
	/// Records the kind of the latest Save or Load call, including calls refused for lack of
	/// authentication.
	/// </summary>
	public EWork m_prevWork = EWork.eNone;

	List<_CloudSaveData> m_listSaveData = new List<_CloudSaveData>();

	//세이브
	public bool Save( ref _CloudSaveData _data )
    {
		if( m_work == EWork.eLoad )
			return false;

		m_prevWork = EWork.eSave;

		if (Authenticated)
        {
			// The search starts at index 1, so the head is never replaced. With queue [A, B],
			// Save(B') replaces B, but Save(A') appends A' at the end.
			for( int i = 1; i < m_listSaveData.Count; ++i )
			{
            	if( m_listSaveData[i].saveName == _data.saveName )
				{
					m_listSaveData[i] = _data;
					return true;
				}
			}

			m_listSaveData.Add( _data );

			// A chain is already running, and its callbacks will reach the new entry.
			if( m_working )
				return true;

        	SaveToCloud();

			return true;
		}
        
        Debug.Log ("Not authenticated!");
        return false;
    }

	void SaveToCloud()
    {
		// Always works on the head, which stays in the list until its write succeeds.
		Debug.Log("Saving progress to the cloud... filename: " + m_listSaveData[0].saveName);

        m_working = true;
        m_isSuccess = false;
        m_work = EWork.eSave;

		((PlayGamesPlatform)Social.Active).SavedGame.OpenWithAutomaticConflictResolution(m_listSaveData[0].saveName,
		                                                                                 DataSource.ReadCacheOrNetwork,
		                                                                                 ConflictResolutionStrategy.UseLongestPlaytime,
		                                                                                 OnSaveGameData);
    }

	void OnSaveGameData(SavedGameRequestStatus status,
	                    ISavedGameMetadata game)
	{
		if (status == SavedGameRequestStatus.Success )
		{
			// An empty metadata update, so only the data bytes change.
			SavedGameMetadataUpdate.Builder bUilder = new SavedGameMetadataUpdate.Builder ();
			SavedGameMetadataUpdate updated = bUilder.Build ();

			((PlayGamesPlatform)Social.Active).SavedGame.CommitUpdate( game, updated, m_listSaveData[0].saveData, OnSavedGameData );
		}

        else
        {
			Debug.LogWarning("Error opening game: " + status);
			m_listSaveData.Clear();
			
			m_work = EWork.eNone;
			m_isSuccess = false;
			m_working = false;
		}
	}

	void OnSavedGameData(SavedGameRequestStatus status, ISavedGameMetadata game)
	{
		if (status == SavedGameRequestStatus.Success)
		{
			Debug.Log("Game " + game.Description + " written");
		}
		
        else
		{
			Debug.LogWarning("Error saving game: " + status);
			// A write failure ends the queue as an open failure does, and m_isSuccess stays false.
			m_listSaveData.Clear();
			m_work = EWork.eNone;
			m_working = false;
			return;
		}

		// The head is removed once written; m_isSuccess ends true when the whole queue is written.
		m_listSaveData.RemoveAt( 0 );

		// Continue with the next queued write.
		if( m_listSaveData.Count > 0 )
			SaveToCloud();
		else
		{
			m_isSuccess = true;
			m_working = false;
			m_work = EWork.eNone;
		}
	}

	/// <summary>
	/// Pending reads, each with a save name and the callback that receives its bytes.
	/// </summary>
	List<_CloudLoadData> m_listLoadData = new List<_CloudLoadData>();

	//로드
	public bool Load(string _savedName, UnityEngine.Events.UnityAction<byte[]> unityAction)
	{
		if( m_work == EWork.eSave )
			return false;

		m_prevWork = EWork.eLoad;

        if (Authenticated)
        {
			_CloudLoadData tLoadData;

			tLoadData.savedName = _savedName;
			tLoadData.callback = unityAction;

			m_listLoadData.Add( tLoadData );
			
			// A chain is already running and will reach this entry.
			if( m_working )
				return true;

			LoadFromCloud();

			return true;
        }
        
        Debug.Log ("Not authenticated!");
        return false;
	}

	void LoadFromCloud()
	{
		Debug.Log("Loading game progress from the cloud.");

		m_working = true;
		m_isSuccess = false;
		m_work = EWork.eLoad;
		
        ((PlayGamesPlatform)Social.Active).SavedGame.OpenWithAutomaticConflictResolution(m_listLoadData[0].savedName,
		                                                                                 DataSource.ReadCacheOrNetwork,
		                                                                                 ConflictResolutionStrategy.UseLongestPlaytime,
		                                                                                 OnLoadGameData);
	}

	void OnLoadGameData(SavedGameRequestStatus status, ISavedGameMetadata game)
	{
		if (status == SavedGameRequestStatus.Success)
		{
			((PlayGamesPlatform)Social.Active).SavedGame.ReadBinaryData(game, SavedGameLoaded);
		}
		else
		{
			Debug.LogWarning("Error opening game: " + status);
			m_listLoadData.Clear();
			
			m_work = EWork.eNone;
			m_isSuccess = false;
			m_working = false;
		}
	}

	void SavedGameLoaded(SavedGameRequestStatus status, byte[] data)
	{
		if (status == SavedGameRequestStatus.Success)
		{
			Debug.Log("SaveGameLoaded, success=" + status);
			
			// The callback runs before the head is removed, so a Load called from inside it is
			// appended behind the current entry.
			m_listLoadData[0].callback( data );
		}
		else
		{
			Debug.LogWarning("Error reading game: " + status);
			// A read failure ends the queue as an open failure does, and m_isSuccess stays false.
			m_listLoadData.Clear();
			m_work = EWork.eNone;
			m_working = false;
			return;
		}

		m_listLoadData.RemoveAt( 0 );

		if( m_listLoadData.Count > 0 )
			LoadFromCloud();
		else
		{
			m_work = EWork.eNone;
			m_isSuccess = true;
			m_working = false;
		}
	}

	/// <summary>
	/// Only a selected save is handed to the callback; a closed picker or an error just ends it.
	/// </summary>
	private void ShowSaveSystemUI(ILocalUser user, System.Action<SelectUIStatus, ISavedGameMetadata> callback)
	{

		// The picker shows up to three saves and allows creating and deleting them.
		uint maxNumToDisplay = 3;
		bool allowCreateNew = true;
		bool allowDelete = true;
		
		ISavedGameClient savedGameClient = GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;
		if (savedGameClient != null)
		{
			savedGameClient.ShowSelectSavedGameUI(
				user.userName + "'s saves", maxNumToDisplay, allowCreateNew, allowDelete, 
				(SelectUIStatus status, ISavedGameMetadata saveGame) => 
				{
					if (status != SelectUIStatus.SavedGameSelected)
					{
						return;
					}
					
					if (callback != null) {
						callback(status, saveGame);
					}
				});
		}
		else
			Debug.LogError("Save Game client is null...");
	}

	/// <summary>
	/// The default callback does nothing, so showUI only opens the picker and a chosen save has no
	/// effect here.
	/// </summary>
	static System.Action<SelectUIStatus, ISavedGameMetadata> OnSaveSystemUIAction = (SelectUIStatus status, ISavedGameMetadata game) =>
	{
	};
	
	public void showUI()
	{
		this.ShowSaveSystemUI( Social.localUser, OnSaveSystemUIAction );
	}
}
