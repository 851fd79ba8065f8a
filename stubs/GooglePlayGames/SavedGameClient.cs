// Stand-in for the Google Play Games plugin's saved-game API (GooglePlayGames.BasicApi.SavedGame).
// The cloud service is not rebuilt: each saved game is a file "savedgames/<name>.bin" under
// Application.persistentDataPath; open, commit, read and the picker answer on the next frame (the plugin
// calls back later on the game thread, never inside the call). Opening a name opens or creates
// the save; CommitUpdate writes its bytes; ReadBinaryData reads them back. The signed-in player is
// required, and names follow the plugin's rule (1 to 100 of A-Z a-z 0-9 - . _ ~). The save picker
// selects the first existing save (by name), or a new unnamed save when there is none and creating
// is allowed; the back key pressed while it shows closes it.
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum ConflictResolutionStrategy { UseLongestPlaytime }
	public enum SavedGameRequestStatus { Success = 1, InternalError = -2, AuthenticationError = -3, BadInputError = -4 }
	public enum SelectUIStatus { SavedGameSelected = 1, UserClosedUI = 2 }

	public interface ISavedGameMetadata
	{
		string Description { get; }
	}

	public interface ISavedGameClient
	{
		void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
		void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI, Action<SelectUIStatus, ISavedGameMetadata> callback);
	}

	/// <summary>Changes to a save's metadata at commit; the game changes none.</summary>
	public class SavedGameMetadataUpdate
	{
		public class Builder
		{
			public SavedGameMetadataUpdate Build()
			{
				return new SavedGameMetadataUpdate();
			}
		}
	}

	internal sealed class SavedGameMetadata : ISavedGameMetadata
	{
		internal string m_filename;

		internal SavedGameMetadata(string filename)
		{
			m_filename = filename;
		}

		// No description is ever set.
		public string Description { get { return string.Empty; } }
	}

	internal sealed class SavedGameClient : ISavedGameClient
	{
		private static readonly Regex s_validName = new Regex("^[a-zA-Z0-9\\-._~]{1,100}$");
		private readonly PlayGamesPlatform m_platform;

		internal SavedGameClient(PlayGamesPlatform platform)
		{
			m_platform = platform;
		}

		private static string folder()
		{
			return Path.Combine(Application.persistentDataPath, "savedgames");
		}

		private static string path_of(SavedGameMetadata metadata)
		{
			return Path.Combine(folder(), metadata.m_filename + ".bin");
		}

		private static void answer(Action _callback)
		{
			Engine.AddPoller(delegate { _callback(); return true; });
		}

		// Null when the call may go on; else why not.
		private SavedGameRequestStatus? refusal(ISavedGameMetadata metadata)
		{
			if (!m_platform.localUser.authenticated)
				return SavedGameRequestStatus.AuthenticationError;
			SavedGameMetadata save = metadata as SavedGameMetadata;
			if (save == null || !s_validName.IsMatch(save.m_filename))
				return SavedGameRequestStatus.BadInputError;
			return null;
		}

		public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			SavedGameMetadata save = new SavedGameMetadata(filename ?? string.Empty);
			SavedGameRequestStatus? refused = refusal(save);
			if (refused != null)
			{
				answer(() => callback(refused.Value, null));
				return;
			}
			try
			{
				Directory.CreateDirectory(folder());
				if (!File.Exists(path_of(save)))
					File.WriteAllBytes(path_of(save), new byte[0]);
			}
			catch (Exception e)
			{
				Debug.LogWarning("Saved game open failed: " + e.Message);
				answer(() => callback(SavedGameRequestStatus.InternalError, null));
				return;
			}
			answer(() => callback(SavedGameRequestStatus.Success, save));
		}

		public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			SavedGameRequestStatus? refused = refusal(metadata);
			if (refused == null && updatedBinaryData == null)
				refused = SavedGameRequestStatus.BadInputError;
			if (refused != null)
			{
				answer(() => callback(refused.Value, null));
				return;
			}
			try
			{
				Directory.CreateDirectory(folder());
				File.WriteAllBytes(path_of((SavedGameMetadata)metadata), updatedBinaryData);
			}
			catch (Exception e)
			{
				Debug.LogWarning("Saved game commit failed: " + e.Message);
				answer(() => callback(SavedGameRequestStatus.InternalError, null));
				return;
			}
			answer(() => callback(SavedGameRequestStatus.Success, metadata));
		}

		public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
		{
			SavedGameRequestStatus? refused = refusal(metadata);
			if (refused != null)
			{
				answer(() => completedCallback(refused.Value, null));
				return;
			}
			byte[] data;
			try
			{
				data = File.ReadAllBytes(path_of((SavedGameMetadata)metadata));
			}
			catch (Exception e)
			{
				Debug.LogWarning("Saved game read failed: " + e.Message);
				answer(() => completedCallback(SavedGameRequestStatus.InternalError, null));
				return;
			}
			answer(() => completedCallback(SavedGameRequestStatus.Success, data));
		}

		public void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI, Action<SelectUIStatus, ISavedGameMetadata> callback)
		{
			Debug.Log("Saved game picker: " + uiTitle);
			string[] files = Directory.Exists(folder()) ? Directory.GetFiles(folder(), "*.bin") : new string[0];
			Array.Sort(files, StringComparer.Ordinal);
			answer(delegate
			{
				if (Input.GetKeyDown(KeyCode.Escape))
					callback(SelectUIStatus.UserClosedUI, null);
				else if (files.Length > 0)
					callback(SelectUIStatus.SavedGameSelected, new SavedGameMetadata(Path.GetFileNameWithoutExtension(files[0])));
				else if (showCreateSaveUI)
					callback(SelectUIStatus.SavedGameSelected, new SavedGameMetadata(string.Empty));
				else
					callback(SelectUIStatus.UserClosedUI, null);
			});
		}
	}
}
