/*
 * Describes data shared by the asset bundle manager: server settings and the bundle manifest are
 * read from JSON through LitJson, and each manifest entry records a bundle's version, size, CRC,
 * MD5 and how it is stored and loaded. The same file holds an MD5 helper that checks downloaded
 * files, and a size-aware bundle cache that unloads bundles when it evicts them. It also holds a
 * small list of client keys that skips exact duplicates.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Linq;
using UnityEngine;
using LitJson;


/// <summary>
/// Settings filled by JsonMapper from the "server" text resource; LitJson matches public fields by
/// name, so each field name must equal its JSON key.
/// </summary>
public class ServerInfo
{
	public string	GameServer;
	public string	CDN;
	public string	APK;
	/// <summary>
	/// Format string for the customer-service URL; csUrl fills {0} with the platform, {1} with the
	/// client version and {2} with the user's kId.
	/// </summary>
	public string	CSFormat;
	public string	NoticeURL;
	public string	BugReporter;
	public string	CommunityBoard;
	public string	ClientLogURL;
	public string	ChatServerURL;
	public string	VersionURL;
	public string	CafeURL;
	public string	EventURL;
	public string	PushID;
	public string	IabPublicKey;
	/// <summary>
	/// Format string for the coupon URL; couponUrl fills {0} with the platform and {1} with the
	/// user's numeric guid.
	/// </summary>
	public string	CouponFormat;
	public string	storeCd;
	public bool DevMode;
}

/// <summary>
/// AssetBundle을 관리하기 쉽도록 Build 데이터를 별도로 저장.
/// </summary>
public class BuildAssetBundleInfo
{
	public enum BundleType
	{
		Scene,
		Prefabs,
	}
	/// <summary>
	/// Picks the file extension everywhere a bundle path is built: Prefabs adds ".bundle" and Scene
	/// adds ".scenes".
	/// </summary>
	public BundleType type;

	public string bundleName;
	public int version;
	public UInt32 crc;
	public UInt32 size;
	/// <summary>
	/// Lowercase hex digest compared with an exact string match against GetFileMD5's output, so the
	/// manifest must also use lowercase.
	/// </summary>
	public string md5_str;

	// Loading options
	public AssetBundleManager.E_BundleCompressedType compressedType;
	/// <summary>
	/// Together with compressedType this picks the decode path; Snappy with Memory is stored on
	/// disk with an extra ".z" suffix.
	/// </summary>
	public AssetBundleManager.E_BundleLoadType loadType;

	#region MD5
	/// <summary>
	/// Reads the whole file into memory and hashes it. Returns false and leaves md5_str null if the
	/// read throws or the hash is null; otherwise returns true with a 32-character hex string.
	/// </summary>
	public static bool GetFileMD5(string path, out string md5_str)
	{
		md5_str = null;
		byte[] fileBytes = null;
		try
		{
			fileBytes = File.ReadAllBytes(path);
		}
		catch (Exception e)
		{
			Debug.LogException(new Exception(string.Format("Failed to read {0}\n{1}", path, e.ToString())));
			return false;
		}

		using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
		{	
			byte[] hash = md5.ComputeHash(fileBytes); //해쉬 계산
			if (hash == null)
			{	// md5 fail
				return false;
			}
			
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < hash.Length; i++)
			{
				// "x2" gives two lowercase hex digits per byte, so a 16-byte MD5 becomes 32
				// characters.
				string hashPiece = hash[i].ToString("x2");
				stringBuilder.Append(hashPiece);
			}
			md5_str = stringBuilder.ToString();
		}

		return true;
	}
	#endregion
}

/// <summary>
/// Manifest downloaded from the CDN and written back to disk as build.version.json after a
/// successful sync.
/// </summary>
public class BuildVersion
{
	public string platform;
	public DateTime dateTime;
	public string clientVersion;
	public List<BuildAssetBundleInfo> bundles = new List<BuildAssetBundleInfo>();
}

/// <summary>
/// Keeps a running byte total of cached bundles next to the base count limit. Eviction unloads the
/// bundle object but not the assets already taken from it.
/// </summary>
public class AssetBundleCache : Cache<KeyValuePair<AssetBundle, BuildAssetBundleInfo>>
{
	private const uint MAX_SIZE = 60 * 1024 * 1024;
	public AssetBundleCache(int limit) : base(limit) { }
	private uint loadedSize = 0;
	protected override void CacheIn(KeyValuePair<AssetBundle, BuildAssetBundleInfo> value)
	{
		// Adds the manifest size, not the real memory use, so the total depends on the size values
		// in the manifest.
		loadedSize += value.Value.size;
		Debug.Log(string.Format("CacheIn: {0}, Cached Size: {1}", value.Value.bundleName, loadedSize));
	}
	protected override void CacheOut(KeyValuePair<AssetBundle, BuildAssetBundleInfo> value)
	{
		if (value.Key != null) value.Key.Unload(false);
		loadedSize -= value.Value.size;
		Debug.Log(string.Format("CacheOut: {0}, Cached Size: {1}", value.Value.bundleName, loadedSize));
	}
	protected override bool AllowCacheOut(KeyValuePair<AssetBundle, BuildAssetBundleInfo> value)
	{
		Debug.Log("AllowCacheOut: " + value.Value.bundleName);
		// Uses a substring test: a bundle named "forest" is kept while a level named "forest_01"
		// is loaded.
		if (Application.loadedLevelName.Contains(value.Value.bundleName))
		{
			Debug.Log("CacheOut ignored: Current scene: " + Application.loadedLevelName);
			return false;
		}
		return true;
	}
	protected override bool IsCacheFull()
	{
		// Full when more than 60 MB are counted or when the base class's own limit is reached.
		return (loadedSize > MAX_SIZE) || base.IsCacheFull();
	}
}

public class ClientKeyInfo
{
	private const int MAX_COUNT = 100;
	public List<Data> keyInfoList = new List<Data>();

	public class Data
	{
		public string packageName;
		public string platformName;
		public string clientVersion;
		public string key;
		public string buildTime;
	}

	/// <summary>
	/// Adds an entry only if no entry matches on all four of package, platform, client version and
	/// key; the time is not compared, so a repeated call keeps the first build time.
	/// </summary>
	public void Bind(string packageName, string platformName, string clientVersion, string key, DateTime time)
	{
		Data data = Find(packageName, platformName, clientVersion, key);

		if (data != null)
		{
			return;
		}

		data = new Data();
		data.packageName = packageName;
		data.platformName = platformName;
		data.clientVersion = clientVersion;
		data.key = key;
		data.buildTime = time.ToString("yyyy-MM-dd HH:mm:ss");
		keyInfoList.Add(data);
	}

	/// <summary>
	/// Returns null only when the list is empty; any other index goes straight to the list indexer.
	/// </summary>
	public Data Get(int index)
	{
		if (keyInfoList.Count <= 0)
		{
			return null;
		}

		return keyInfoList[index];
	}

	public Data Find(string packageName,string platformName, string clientVersion, string key)
	{
		foreach (Data data in keyInfoList)
		{
			if (data.packageName == packageName && data.platformName == platformName && data.clientVersion == clientVersion && data.key == key)
			{
				return data;
			}
		}

		return null;
	}

	private void UpdateData()
	{
		if (keyInfoList.Count <= 0)
		{
			return;
		}

		if(keyInfoList.Count + 1 > MAX_COUNT)
		{
			List<Data> list = keyInfoList.GetRange(1, 99);
			keyInfoList.Clear();
			foreach (Data data in list)
			{
				keyInfoList.Add(data);
			}
		}
	}
	/// <summary>
	/// Reads the same "server" resource as the manager. Returns an empty string if the resource is
	/// missing, and "google" when storeCd is null or empty.
	/// </summary>
	public static string GetPlatformName()
	{
		TextAsset textAsset = Resources.Load<TextAsset>("server");
		ServerInfo serverInfo = null;
		if(textAsset)
			serverInfo = JsonMapper.ToObject<ServerInfo>(textAsset.text);
		else
		{
			Debug.LogError("Failed to load server.json");
			return string.Empty;
		}
		
		string storeCd = string.IsNullOrEmpty(serverInfo.storeCd) ? "google" : serverInfo.storeCd;

		Debug.Log(string.Format("store cd {0}", serverInfo.storeCd));
		return storeCd;
	}
}
