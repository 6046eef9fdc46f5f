/*
 * Carries inspector settings for a texture resource and keeps a static, reference-counted cache of
 * loaded objects that all instances share. Entries are keyed by bundle name and resource name
 * joined with an underscore. BuildCacheResource adds an entry holding one reference,
 * GetCacheResource returns it and adds a reference, and ReleaseCacheResource drops one, destroying
 * the object when none remain.
 */
using UnityEngine;
using LitJson;
using System;
using System.Collections.Generic;

[DisallowMultipleComponent]
public class CSTextureLoad : MonoBehaviour
{
	
	public string resourcePath = string.Empty;
	
	public string bundleName = "WorldTexture";
	
	public TextureFormat format = TextureFormat.ARGB32;
	
	[HideInInspector]
	public bool isMesh;
	
	[SerializeField]
	protected byte[] textureDatas;
	
	public int textureWidth;
	
	public int textureHeight;
	
	protected class ResourceCache
	{
		public string resourcePath;
		public int refCount;
		public UnityEngine.Object resource;
	}
	
	/// <summary>
	/// Static, so every instance in every scene shares it; the capacity of 100 only presizes the
	/// table.
	/// </summary>
	protected static Dictionary<string, ResourceCache> resource_cache = new Dictionary<string, ResourceCache>(100); 
	
	void OnEnable()
	{
	}
	
	void OnDisable()
	{
	}
	
	
	public void LoadResource(bool fromData)
	{
	}
	
	
	public void UnloadResource()
	{
	}
	
	
	
	private static UnityEngine.Object GetCacheResource(string bundleName, string resourceName)
	{
		// Outside play mode the cache is emptied and nothing is returned, so calls made at edit
		// time never hold references.
		if( Application.isPlaying == false )
		{
			resource_cache.Clear();
			return null;
		}
		
		
		// Bundle "WorldTexture" with resource "rock" gives the key "WorldTexture_rock".
		string cacheName = bundleName + "_" + resourceName;
		UnityEngine.Object resource=null;

		if(resource_cache.ContainsKey(cacheName))
		{
			resource = resource_cache[cacheName].resource as Material;
			
			// Each hit here must be paired with one ReleaseCacheResource call.
			resource_cache[cacheName].refCount ++;
		}
		
		return resource;
	}

	
	private static void ReleaseCacheResource(string bundleName, string resourceName)
	{
		if( Application.isPlaying == false )
		{
			resource_cache.Clear();
			return;
		}
		
		
		string cacheName = bundleName + "_" + resourceName;
		
		if(resource_cache.ContainsKey(cacheName))
		{
			resource_cache[cacheName].refCount -= 1;
			
			// At zero the entry is removed before the object is destroyed, so a later lookup
			// misses rather than returning a destroyed object.
			if( resource_cache[cacheName].refCount == 0 )
			{
				UnityEngine.Object resource = resource_cache[cacheName].resource;
				
				resource_cache.Remove(cacheName);
				
				Destroy(resource);
				
				System.GC.Collect();
			}
			else if( resource_cache[cacheName].refCount < 0)
			{
				Debug.LogError("[CSTextureLoad] refCount is odd : " + cacheName);
			}
		}
		else
		{
			Debug.LogError("[CSTextureLoad] Not found cache : " + cacheName);
		}
	}
	

	private static void BuildCacheResource(string bundleName, string resourceName, UnityEngine.Object resource)
	{
		if( Application.isPlaying == false )
		{
			resource_cache.Clear();
			return;
		}
		
		
		string cacheName = bundleName + "_" + resourceName;
		
		// A second build under the same key is only logged; the existing entry and its count stay
		// unchanged.
		if(resource_cache.ContainsKey(cacheName))
		{
			Debug.LogError("[CSTextureLoad] Key is duplicated : " + cacheName);
		}
		else
		{
			resource_cache.Add(cacheName, new ResourceCache { refCount = 1, resource = resource, resourcePath = cacheName });
		}
	}
	
	
	public static void DumpLoadedCache()
	{
		foreach( KeyValuePair<string, ResourceCache> kvp in resource_cache )
		{
			Debug.Log( kvp.Value.ToString() );
		}
	}
}
