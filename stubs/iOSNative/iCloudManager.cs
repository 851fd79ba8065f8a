// Stand-in for the iOS native plugin's iCloud key-value store (iCloudManager, iCloudData). The
// service is not rebuilt: each key's bytes are kept in a file "icloud/<key>.bin" under
// Application.persistentDataPath, and a request answers at once through the received-data event or
// the given callback. Nothing here initialises the store or changes it from outside, so
// OnCloudInitAction and OnStoreDidChangeExternally are never raised.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class iCloudManager
{
	public static event Action<SA.Common.Models.Result> OnCloudInitAction;
	public static event Action<iCloudData> OnCloudDataReceivedAction;
	public static event Action<List<iCloudData>> OnStoreDidChangeExternally;

	private static iCloudManager s_instance;
	public static iCloudManager Instance
	{
		get
		{
			if (s_instance == null)
				s_instance = new iCloudManager();
			return s_instance;
		}
	}

	private static string path_of(string key)
	{
		return Path.Combine(Application.persistentDataPath, "icloud", Uri.EscapeDataString(key) + ".bin");
	}

	public void SetData(string key, byte[] data)
	{
		string path = path_of(key);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllBytes(path, data ?? new byte[0]);
	}

	public void RequestDataForKey(string key)
	{
		iCloudData data = read(key);
		if (OnCloudDataReceivedAction != null)
			OnCloudDataReceivedAction(data);
	}

	public void RequestDataForKey(string key, Action<iCloudData> callback)
	{
		iCloudData data = read(key);
		if (callback != null)
			callback(data);
	}

	private static iCloudData read(string key)
	{
		string path = path_of(key);
		return new iCloudData(key, File.Exists(path) ? File.ReadAllBytes(path) : null);
	}
}

public class iCloudData
{
	public iCloudData(string key, byte[] bytes)
	{
		Key = key;
		BytesValue = bytes;
	}

	public string Key { get; private set; }

	// Null when the key holds nothing.
	public byte[] BytesValue { get; private set; }

	public bool IsEmpty
	{
		get { return BytesValue == null || BytesValue.Length == 0; }
	}
}
