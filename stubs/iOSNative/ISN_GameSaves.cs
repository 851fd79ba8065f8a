// Stand-in for the iOS native plugin's Game Center saved games (ISN_GameSaves, GK_SavedGame and the
// GK_* results). The service is not rebuilt: each save is a file "gamesaves/<name>.bin" under
// Application.persistentDataPath, one per name (a single device makes no conflicting copies), and
// every call raises its result event at once with the real outcome.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ISN_GameSaves
{
	public static event Action<GK_SaveResult> ActionGameSaved;
	public static event Action<GK_FetchResult> ActionSavesFetched;
	public static event Action<GK_SaveRemoveResult> ActionSaveRemoved;
	public static event Action<GK_SavesResolveResult> ActionSavesResolved;

	private static ISN_GameSaves s_instance;
	public static ISN_GameSaves Instance
	{
		get
		{
			if (s_instance == null)
				s_instance = new ISN_GameSaves();
			return s_instance;
		}
	}

	private static string folder()
	{
		return Path.Combine(Application.persistentDataPath, "gamesaves");
	}

	internal static string path_of(string name)
	{
		return Path.Combine(folder(), Uri.EscapeDataString(name) + ".bin");
	}

	private static SA.Common.Models.Error error_of(Exception e)
	{
		return new SA.Common.Models.Error(1, e.Message);
	}

	public void SaveGame(byte[] data, string name)
	{
		GK_SaveResult result;
		try
		{
			Directory.CreateDirectory(folder());
			File.WriteAllBytes(path_of(name), data ?? new byte[0]);
			result = new GK_SaveResult(new GK_SavedGame(name), null);
		}
		catch (Exception e)
		{
			result = new GK_SaveResult(null, error_of(e));
		}
		if (ActionGameSaved != null)
			ActionGameSaved(result);
	}

	public void FetchSavedGames()
	{
		List<GK_SavedGame> saves = new List<GK_SavedGame>();
		if (Directory.Exists(folder()))
		{
			foreach (string file in Directory.GetFiles(folder(), "*.bin"))
				saves.Add(new GK_SavedGame(Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(file))));
		}
		if (ActionSavesFetched != null)
			ActionSavesFetched(new GK_FetchResult(saves));
	}

	public void DeleteSavedGame(string name)
	{
		string path = path_of(name);
		GK_SaveRemoveResult result = File.Exists(path)
			? new GK_SaveRemoveResult(name, null)
			: new GK_SaveRemoveResult(name, new SA.Common.Models.Error(2, "No saved game named " + name));
		if (File.Exists(path))
			File.Delete(path);
		if (ActionSaveRemoved != null)
			ActionSaveRemoved(result);
	}

	// The given data replaces every conflicting copy; the result holds one save per name.
	public void ResolveConflictingSavedGames(List<GK_SavedGame> conflicts, byte[] data)
	{
		List<GK_SavedGame> resolved = new List<GK_SavedGame>();
		GK_SavesResolveResult result;
		try
		{
			Directory.CreateDirectory(folder());
			foreach (GK_SavedGame save in conflicts)
			{
				if (resolved.Exists(s => s.Name == save.Name))
					continue;
				File.WriteAllBytes(path_of(save.Name), data ?? new byte[0]);
				resolved.Add(new GK_SavedGame(save.Name));
			}
			result = new GK_SavesResolveResult(resolved, null);
		}
		catch (Exception e)
		{
			result = new GK_SavesResolveResult(resolved, error_of(e));
		}
		if (ActionSavesResolved != null)
			ActionSavesResolved(result);
	}
}

public class GK_SavedGame
{
	public event Action<GK_SaveDataLoaded> ActionDataLoaded;

	public GK_SavedGame(string name)
	{
		Name = name;
	}

	public string Name { get; private set; }

	// Null until LoadData has read it.
	public byte[] Data { get; private set; }

	public void LoadData()
	{
		string path = ISN_GameSaves.path_of(Name);
		SA.Common.Models.Error error = null;
		if (File.Exists(path))
			Data = File.ReadAllBytes(path);
		else
			error = new SA.Common.Models.Error(2, "No saved game named " + Name);
		if (ActionDataLoaded != null)
			ActionDataLoaded(new GK_SaveDataLoaded(this, error));
	}
}

public class GK_SaveResult : SA.Common.Models.Result
{
	public GK_SaveResult(GK_SavedGame save, SA.Common.Models.Error error) : base(error)
	{
		SavedGame = save;
	}

	public GK_SavedGame SavedGame { get; private set; }
}

public class GK_SaveRemoveResult : SA.Common.Models.Result
{
	public GK_SaveRemoveResult(string name, SA.Common.Models.Error error) : base(error)
	{
		SaveName = name;
	}

	public string SaveName { get; private set; }
}

public class GK_SaveDataLoaded : SA.Common.Models.Result
{
	public GK_SaveDataLoaded(GK_SavedGame save, SA.Common.Models.Error error) : base(error)
	{
		SavedGame = save;
	}

	public GK_SavedGame SavedGame { get; private set; }
}

public class GK_FetchResult : SA.Common.Models.Result
{
	public GK_FetchResult(List<GK_SavedGame> saves) : base(null)
	{
		SavedGames = saves;
	}

	public List<GK_SavedGame> SavedGames { get; private set; }
}

public class GK_SavesResolveResult : SA.Common.Models.Result
{
	public GK_SavesResolveResult(List<GK_SavedGame> saves, SA.Common.Models.Error error) : base(error)
	{
		SavedGames = saves;
	}

	public List<GK_SavedGame> SavedGames { get; private set; }
}
