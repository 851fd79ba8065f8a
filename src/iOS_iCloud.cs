/*
 * Puts two iOS storage paths behind one scene component: a key-value iCloud store through
 * iCloudManager, and Game Center saved games through ISN_GameSaves. Awake publishes the component
 * as the static instance, Start subscribes to the iCloud events, and OnDestroy unsubscribes from
 * them. Each Game Center call adds a handler that removes itself when its event fires. Load only
 * finds saves listed by an earlier Fetch, which groups saves by name and moves any name with more
 * than one save into a conflict table.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.Events;

using System.Collections.Generic;

using System;
using System.Linq;
using System.Text;

public class iOS_iCloud : MonoBehaviour
{
	/// <summary>
	/// Set only by Awake, so instance() returns null until a component wakes and otherwise returns
	/// the last one that woke.
	/// </summary>
	static iOS_iCloud	s_instance = null;
	public static iOS_iCloud instance()
	{
		return s_instance;
	}

	void Awake()
	{
		s_instance = this;
	}

	/// <summary>
	/// One pending byte callback shared by the iCloud load_data and Game Center Load; a second
	/// request before the reply overwrites the first.
	/// </summary>
	UnityAction<byte[]> m_callback;
	// Use this for initialization
	void Start()
	{
		iCloudManager.OnCloudInitAction += OnCloundInitAction;
		iCloudManager.OnCloudDataReceivedAction += OnCloudDataReceivedAction;
		iCloudManager.OnStoreDidChangeExternally += HandleOnStoreDidChangeExternally;
        
		Debug.Log("iOS_iCloud Awake");
		
	}

	void HandleOnStoreDidChangeExternally (System.Collections.Generic.List<iCloudData> changedData)
	{
		foreach(iCloudData tmp in changedData ) {
			Debug.Log("Cloud data with key:  " + tmp.Key + " was chnaged");
		}
	}

	/// <summary>
	/// Set from the iCloud init event's result and false until that event arrives.
	/// </summary>
	bool bInit = false;
	public bool isInit()
	{
		return bInit;
	}

	//iCloud 합시다.
	public void save_data( string _key, byte[] _data )
	{
		Debug.Log( "iCloud save_data :" + _key );
		iCloudManager.Instance.SetData( _key, _data );
	}

	/// <summary>
	/// Only the Action&lt;iCloudData&gt; overload sets this, and the next reply event clears it.
	/// </summary>
	bool m_isReceiving = false;
	public bool isReceiving
	{
		get { return m_isReceiving; }
	}

	public bool m_isWorking = false;
	public void load_data( string _key, System.Action<iCloudData> _callback )
	{
		Debug.Log( "iCloud load_data :" + _key );
		m_isReceiving = true;
		// The callback goes straight to iCloudManager, and m_callback is left untouched.
		iCloudManager.Instance.RequestDataForKey( _key, _callback );
	}

	public void load_data( string _key, UnityAction<byte[]> _callback )
	{
		Debug.Log( "iCloud load_data :" + _key );
		m_isWorking = true;
		m_callback = _callback;
		// The reply arrives in OnCloudDataReceivedAction, which hands over data.BytesValue and
		// then clears m_callback.
		iCloudManager.Instance.RequestDataForKey( _key );
	}
	
	void OnCloundInitAction(SA.Common.Models.Result result) {
		if(result.IsSucceeded) {
			Debug.Log("iCloud Initialization Success!");
		} else {
			Debug.Log("iCloud Initialization Failed!");
		}

		bInit = result.IsSucceeded;
	}
	
	void OnCloudDataReceivedAction (iCloudData data) {
		if(data.IsEmpty) {
			Debug.Log(("iCloud data is empty - " + data.Key));
		} else {
			Debug.Log("iCloud " + data.Key + " : " + data.BytesValue.Length );
		}

		if( m_callback != null )
		{
			// Empty data is passed on as well.
			m_callback( data.BytesValue );
			m_callback = null;
		}

		m_isReceiving = false;
		m_isWorking = false;
	}

	void OnDestroy()
	{
		iCloudManager.OnCloudInitAction -= OnCloundInitAction;
		iCloudManager.OnCloudDataReceivedAction -= OnCloudDataReceivedAction;
		iCloudManager.OnStoreDidChangeExternally -= HandleOnStoreDidChangeExternally;
	}




	//----------------------------
	/// <summary>
	///  게임센터 저장
	/// </summary>
	/// <param name="name">Name.</param>
	public void Save( string name, byte[] data  )
	{
		Debug.Log( "Start to save game!" );
		m_isWorking = true;

		// Subscribed on every call; the handler unsubscribes when the first reply arrives.
		ISN_GameSaves.ActionGameSaved += HandleActionGameSaved;
		ISN_GameSaves.Instance.SaveGame( data, name);
	}

	public void Fetch() {
		Debug.Log( "Start to fetch games!" );
		m_isWorking = true;
		
		ISN_GameSaves.ActionSavesFetched += HandleActionSavesFetched;
		ISN_GameSaves.Instance.FetchSavedGames();
	}

	/// <summary>
	/// Unlike Save and Fetch, this does not set m_isWorking.
	/// </summary>
	public void Delete( string name )
	{
		Debug.Log( "Start to delete game by name!" );

		ISN_GameSaves.ActionSaveRemoved += HandleActionSaveRemoved;
		ISN_GameSaves.Instance.DeleteSavedGame(name);
	}

	public void Load( string _name, UnityAction<byte[]> _callback )
	{
		Debug.Log( "Start to load game!" );

		m_isWorking = true;
		
		// Looks only in GameSaves, which Fetch fills; names moved to SavesConflicts are not found
		// here.
		GK_SavedGame save = GetLoadedSave(_name);

		if(save == null) {
			Debug.Log( "You don't have any saved game!" );
			m_isWorking = false;
			// Answered at once with no data, as a failed load is, and not kept for a later reply.
			if( _callback != null )
				_callback( null );
			return;
		}

		m_callback = _callback;
		save.ActionDataLoaded += HandleActionDataLoaded;
		save.LoadData();
	}

	//문제를 풀자
	void ResolveConflicts()
	{
		Debug.Log( "Trying to fix conflicts" );
		List<GK_SavedGame> conflict = GetConflict();
		
		if(conflict == null) {
			Debug.Log( "You don't have any conflicts!" );
			return;
		}

		ISN_GameSaves.ActionSavesResolved += HandleActionSavesResolved;
		// The resolution writes this fixed UTF-8 text as the save data.
		byte[] resoulutionData = Encoding.UTF8.GetBytes("Some data after resolving");
		ISN_GameSaves.Instance.ResolveConflictingSavedGames(conflict, resoulutionData);
	}

	Dictionary<string, List<GK_SavedGame>> GameSaves = new Dictionary<string, List<GK_SavedGame>>();
	Dictionary<string, List<GK_SavedGame>> SavesConflicts = new Dictionary<string, List<GK_SavedGame>>();
	
	GK_SavedGame GetLoadedSave(string saveGameName) {
		// Returns the first save stored under that name.
		return GameSaves.ContainsKey(saveGameName) ? GameSaves[saveGameName][0]: null ;
	}

	List<GK_SavedGame> GetConflict() {
		List<GK_SavedGame> conflicts = null;

		// Takes the first list the dictionary yields, so each call handles only one conflicting
		// name.
		foreach(List<GK_SavedGame> save in SavesConflicts.Values) {
			conflicts = save;
			break;
		}

		return conflicts;
	}

	int GetConflictsCount() {
		Debug.Log("The total number of duplicates =" + SavesConflicts.Count );
		return SavesConflicts.Count;
	}
	
	
	void CheckSavesOnDuplicates() {
		
		// Loops over a copy because entries are removed from GameSaves inside the loop. Fetched
		// saves A, A, B end as SavesConflicts {A: two saves} and GameSaves {B}.
		Dictionary<string, List<GK_SavedGame>> copy = new Dictionary<string, List<GK_SavedGame>>(GameSaves);

		//In the cycle we find those that have replicas
		foreach( KeyValuePair<string, List<GK_SavedGame>> pair in copy )
		{
			if(pair.Value.Count > 1) {
				// An existing conflict entry for the name is kept, not overwritten.
				if( !SavesConflicts.ContainsKey( pair.Key ) ) {
					SavesConflicts.Add( pair.Key, pair.Value );
				}
				GameSaves.Remove(pair.Key);
			}
		}
		
		Debug.Log("------------------------------------------");
		Debug.Log("Duplicates " + SavesConflicts.Count);
		Debug.Log("Unique saves " + GameSaves.Count);
		Debug.Log("------------------------------------------");
	}

	#region Callaback
	void HandleOnAuthFinished (SA.Common.Models.Result result) {
		GameCenterManager.OnAuthFinished -= HandleOnAuthFinished;
		
		if (result.IsSucceeded) {
			Debug.Log("Player Authed");
		} else {
			IOSNativePopUpManager.showMessage("Game Center ", "Player authentication failed");
		}
	}
	
	void HandleActionGameSaved (GK_SaveResult res) {
		ISN_GameSaves.ActionGameSaved -= HandleActionGameSaved;
		
		if(res.IsSucceeded) {
			Debug.Log("Saved game with name " + res.SavedGame.Name);
			Debug.Log("------------------------------------------");
		} else {
			Debug.Log("Failed: " + res.Error.Message);
		}

		m_isWorking = false;
	}

	void HandleActionSaveRemoved(GK_SaveRemoveResult res) {
		ISN_GameSaves.ActionSaveRemoved -= HandleActionSaveRemoved;
		
		if(res.IsSucceeded) {
			Debug.Log("Deleted game with name " + res.SaveName);
			Debug.Log("------------------------------------------");
		} else {
			Debug.Log("Failed: " + res.Error.Message);
		}
	}

	void HandleActionDataLoaded (GK_SaveDataLoaded res) {
		res.SavedGame.ActionDataLoaded -= HandleActionDataLoaded;
		
		if(res.IsSucceeded) {
			Debug.Log("Data loaded. data Length: " + (res.SavedGame.Data.Length));
		} else {
			Debug.Log("Failed: " + res.Error.Message);
		}

		if( m_callback != null )
		{
			// Called even on failure, with whatever Data the save holds.
			m_callback( res.SavedGame.Data );
			m_callback = null;
		}

		m_isWorking = false;
	}

	void HandleActionSavesFetched (GK_FetchResult res) {
		ISN_GameSaves.ActionSavesFetched -= HandleActionSavesFetched;
		
		if(res.IsSucceeded) {
			Debug.Log("Received " + res.SavedGames.Count + " game saves");
			foreach( GK_SavedGame save in res.SavedGames ) {
				Debug.Log("The name of the save game " + save.Name);
			}
			Debug.Log("------------------------------------------");
			
			// GameSaves is rebuilt on each fetch, but SavesConflicts is not cleared, so earlier
			// conflicts remain.
			GameSaves.Clear();
			
			foreach(GK_SavedGame obj in res.SavedGames) {
				if (!GameSaves.ContainsKey(obj.Name)){
					GameSaves.Add(obj.Name, new List<GK_SavedGame>());
				}
				
				GameSaves[obj.Name].Add(obj);
			}

			Debug.Log("Check the saves on duplicates");
			CheckSavesOnDuplicates();

		} else {
			Debug.Log("Failed: " + res.Error.Message + " with code " + res.Error.Code);
		}
		
		m_isWorking = false;
	}

	void HandleActionSavesResolved(GK_SavesResolveResult res) {
		ISN_GameSaves.ActionSavesResolved -= HandleActionSavesResolved;
		
		if (res.IsSucceeded) {
			Debug.Log("The conflict is resolved");
			
			foreach(GK_SavedGame save in res.SavedGames) {
				SavesConflicts.Remove(save.Name);

				// A resolved name that is already in GameSaves keeps its earlier entry.
				if(!GameSaves.ContainsKey(save.Name)) {
					GameSaves.Add(save.Name, new List<GK_SavedGame>() );
					GameSaves[save.Name].Add(save);
				}
			}
			
			Debug.Log("------------------------------------------");
			Debug.Log("Duplicates " + SavesConflicts.Count);
			Debug.Log("Unique saves " + GameSaves.Count);
			Debug.Log("------------------------------------------");
			
			foreach(GK_SavedGame obj in res.SavedGames) {
				Debug.Log("The name of the save game " + obj.Name);
			}

		} else {
			Debug.Log("Failed: " + res.Error.Message);
		}
	}
	#endregion
}
