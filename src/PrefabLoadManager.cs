/*
 * Loads UI prefabs from reference-counted asset bundles and instantiates them on request. Entries
 * are configured in loadInfos and looked up by file name. On the first lookup each entry is cached
 * in loadInfosMap. Each LoadInfo finds, loads or instantiates its own object. It also hands bundle
 * references back through GetAssetBundle and ReleaseAssetBundle, which unload a bundle once its
 * count reaches zero. Release and IsActive only see entries that GetAsset or GetPrefab has already
 * looked up.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PrefabLoadManager : MonoBehaviour {

	
	/// <summary>
	/// One configurable UI entry: the bundle and path it loads from, and the loaded prefab and live
	/// instance.
	/// </summary>
	[System.Serializable]
	public class LoadInfo{
		public bool bPreloading = false;
		public bool bOnlyPrefab = false;
		public bool bFindInScene = false;
		/// <summary>
		/// Set only when the instance was found in the scene rather than created, so Release does
		/// not destroy it.
		/// </summary>
		protected bool bFoundInScene = false;
		public bool bUnderUICamera = true;
		public string assetBundle = string.Empty;
		public string assetName = string.Empty;
		[System.NonSerialized]
		public GameObject prefab = null;
		[System.NonSerialized]
		public GameObject inst = null;

		/// <summary>
		/// Returns the final path segment, so "Popup/Shop" or "Popup\\Shop" gives "Shop".
		/// </summary>
		public string ASSETNAME{
			get{
				bool test = true;
				test = false;
				if (test) 
					return assetName;
				string[] sp = assetName.Split(new char[] {'\\', '/'});
				return System.Linq.Enumerable.Last(sp);
			}
		}


		/// <summary>
		/// Each successful GetAssetBundle call adds one bundle reference; the early return keeps a
		/// second call from adding another.
		/// </summary>
		public void LoadPrefab(PrefabLoadManager mrg){
			if(prefab != null)		// 이미 로드 되어있으면 아웃.
				return;

			bool test = true;			// 사실상 true
			if(test){
				AssetBundle bundle = null;
				// Normal entries use the bundle named "UI" plus assetBundle; preloading entries
				// share one bundle.
				if (bPreloading == false) {
					bundle = mrg.GetAssetBundle("UI" + assetBundle);
				} else {	// preload일 때는 호출하는 쪽에서 해제를 보장하기 위해 preui 를 로드한다.
					bundle = mrg.GetAssetBundle("preui");
				}
				if(bundle != null){
					prefab = bundle.Load(ASSETNAME) as GameObject;
					if(prefab != null){
						Debug.Log("[PrefabLoadManager.LoadPrefab] Loaded prefab : " + ASSETNAME);
					} else {
						Debug.Log("[PrefabLoadManager.LoadPrefab] Fail to load prefab : " + ASSETNAME);
					}
				} else {
					Debug.Log("[PrefabLoadManager.LoadPrefab] Fail to load asset bundle for " + ASSETNAME);
				}
			} else {
				prefab = Resources.LoadAssetAtPath<GameObject>("Assets/UserInterface/RenewalUI/Prefabs/" + this.ASSETNAME + ".prefab");
			}
		}


		/// <summary>
		/// Tries these steps in order: search the scene if configured, reuse a cached instance,
		/// load the prefab, then either return the prefab or instantiate it.
		/// </summary>
		public GameObject Load(PrefabLoadManager mrg){
			if(bFindInScene){
				if(inst != null)
					return inst;

				GameObject finded = null;
				GameObject search_root = null;
				if (bUnderUICamera) {
					search_root = UtilFunctions.GetUIRoot();
				} else {
                        	            // WorldObject 찾는 경우는 세팅화면인데, sequence를 감독하기 위함.
					search_root = GameObject.Find("WorldObject");
				}
				if(search_root != null){
					finded = UtilFunctions.FindChild(search_root, ASSETNAME, true);
					inst = finded;
					if(finded != null){		bFoundInScene = true;
						return finded;
					}
				}
			}

			// A cached instance is reused only while its prefab is still loaded.
			if (prefab != null && inst != null) {
				return inst;
			} else {
				// 다른 LoadUI 함수에서 동시에 로딩할 경우 로드실패로 처리, 
				// 다른 씬에서 동시에 로드하는 경우는 처리할 방법이 없다.
				LoadPrefab(mrg);
			}
			if(prefab == null){
				Debug.LogException(new System.Exception("[PrefabLoadManager] Fail to load asset : UI" + assetBundle + "." + this.ASSETNAME));
				return null;
			}

			// With bOnlyPrefab set, the prefab itself is returned and inst stays unset.
			if(bOnlyPrefab == false){
				inst = GameObject.Instantiate(prefab) as GameObject;
				Transform ParentPanel = null;

				if(bUnderUICamera){
					GameObject uiRoot = UtilFunctions.GetUIRoot();
					ParentPanel = uiRoot.transform;
					// 최초 계산 해주지 않으면 어떤 UI 는 뎁스가 이상하게 나온다. 상태에 따라 동작을 하게 하기 위해 
					// 최초에 계산 해주지 않으면 곤란하다. uiRoot.transform 부모를 두어도 NGUI 계산 에러는 풀리지 않는다.
					Camera uiCamera = uiRoot.GetComponentInChildren<Camera>();
					if(uiCamera != null){
						ParentPanel = uiCamera.transform;
					}
				}
				inst.transform.parent = ParentPanel;
				// Setting parent keeps the world transform, so the prefab's local values are
				// copied back afterwards.
				inst.transform.localPosition = prefab.transform.localPosition;
				inst.transform.localScale = prefab.transform.localScale;
				inst.transform.localRotation = prefab.transform.localRotation;
				inst.name = prefab.name;
			}
			else
				return prefab;

			return inst;
		}
		
		/// <summary>
		/// Scene-found objects are never destroyed here; a forced release only forgets them.
		/// </summary>
		public void Release(PrefabLoadManager mrg, bool Force = false){
			if(bFoundInScene){
				if(Force){
					inst = null;
					bFoundInScene = false;
				}
				return;
			}
			if(inst != null){
				GameObject.Destroy(inst);
				inst = null;
			}
			// Preloaded prefabs keep their bundle reference unless the release is forced.
			if(bPreloading == false || Force == true){
				if (prefab != null) {
					prefab = null;
					mrg.ReleaseAssetBundle("UI" + assetBundle);
				}
			}
		}

	}

	[HideInInspector]
	public List<LoadInfo> loadInfos = new List<LoadInfo>();
	/// <summary>
	/// Caches lookups by ASSETNAME so each name is searched in loadInfos only once.
	/// </summary>
	protected Dictionary<string,LoadInfo> loadInfosMap = new Dictionary<string, LoadInfo>();
	protected Dictionary<string,AssetBundle> assetBundlePool = new Dictionary<string, AssetBundle>(100);
	/// <summary>
	/// Reference count for each pooled bundle; it always has the same keys as assetBundlePool.
	/// </summary>
	protected Dictionary<string,int> assetBundleCount = new Dictionary<string,int>(100);

	// UI AssetBundle 한 번 읽어서 해제될 때까지 유지, 사용할 때마다 참조숫자를 증가시킨다.
	public AssetBundle GetAssetBundle(string assetBundleName){
		if(assetBundlePool.ContainsKey(assetBundleName)){
			assetBundleCount[assetBundleName]++;
			return assetBundlePool[assetBundleName];
		}
		// 혹시 예외를 발생시킬 수 있으므로 del.Completed 에서 바로 연결로하지 않음. 
		AssetBundle loadedAssetBundle = null;
		// If the load fails, nothing is pooled and callers receive null.
		if(AssetBundleManager.Instance().LoadAssetBundleImmediate(assetBundleName, delegate(AssetBundle r){ loadedAssetBundle = r; }, null) == false){
			Debug.LogException(new System.Exception("[PrefabLoadManager] Fail to load bundle : " + assetBundleName));
			return null;
		}
		assetBundlePool.Add(assetBundleName, loadedAssetBundle);
		assetBundleCount.Add(assetBundleName, 1);
		return loadedAssetBundle;
	}

	/// <summary>
	/// With two LoadPrefab calls on one bundle, the count is 2; the first release leaves 1, and the
	/// second unloads it.
	/// </summary>
	public void ReleaseAssetBundle(string abName){
		if(assetBundlePool.ContainsKey(abName)){
			assetBundleCount[abName]--;
			if(assetBundleCount[abName] == 0){
				assetBundleCount.Remove(abName);
				AssetBundle ab = assetBundlePool[abName];
				assetBundlePool.Remove(abName);
				// Unload(true) also destroys every asset loaded from the bundle.
				ab.Unload(true);
				Debug.Log("[ReleaseAssetBundle] Unload " + abName);
			}
		}
	}


	/// <summary>
	/// Unknown names return null; known names are added to the map here.
	/// </summary>
	public GameObject GetAsset(string assetName){
		GameObject go = null;
		LoadInfo li = null;
		if(loadInfosMap.ContainsKey(assetName) == true){
			li = loadInfosMap[assetName];
		}else{
			int findIdx = loadInfos.FindIndex(delegate(LoadInfo loadInfo) { return loadInfo.ASSETNAME == assetName; });
			if(findIdx != -1){
				li = loadInfos[findIdx];
				loadInfosMap.Add(assetName, li);
			}
		}
		if(li != null){
			go = li.Load(this);
		}
		return go;
	}
	
	/// <summary>
	/// Same lookup as GetAsset, but it only loads the prefab and never instantiates it.
	/// </summary>
	public GameObject GetPrefab(string assetName){
		GameObject go = null;
		LoadInfo li = null;
		if(loadInfosMap.ContainsKey(assetName) == true){
			li = loadInfosMap[assetName];																												
		}else{
			int findIdx = loadInfos.FindIndex(delegate(LoadInfo loadInfo) { return loadInfo.ASSETNAME == assetName; });
			if(findIdx != -1){
				li = loadInfos[findIdx];
				loadInfosMap.Add(assetName, li);
			}
		}
		if(li != null){
			li.LoadPrefab(this);
			return li.prefab;
		}
		return go;
	}

	public void Release(string assetName){
		if(loadInfosMap.ContainsKey(assetName)){
			loadInfosMap[assetName].Release(this);
		}
	}
	

	/// <summary>
	/// Entries marked for scene search count as instantiated even before anything is found.
	/// </summary>
	public bool IsInstantiate(string assetName){
		bool bRet = true;

		if(loadInfosMap.ContainsKey(assetName)){
			return loadInfosMap[assetName].inst != null || loadInfosMap[assetName].bFindInScene == bRet;
		}
		return false;
	}

	public bool IsActive(string assetName){
		if(IsInstantiate(assetName)){
			if(loadInfosMap[assetName].inst == null || !loadInfosMap[assetName].inst.activeSelf){
				return false;
			}
			return true;
		}

		return false;
	}

	/// <summary>
	/// Forced releases run first, then any bundles still referenced are unloaded outright and all
	/// maps are cleared.
	/// </summary>
	public void UnloadAll(){
		foreach(LoadInfo loadInfo in loadInfos){
			loadInfo.Release(this, true);
		}
		foreach(KeyValuePair<string,AssetBundle> pair in assetBundlePool){
			pair.Value.Unload(true);
		}

		loadInfosMap.Clear();
		assetBundlePool.Clear();
		assetBundleCount.Clear();
	}

	/// <summary>
	/// The atlas reference taken here is not released, so its count stays above zero and the atlas
	/// stays loaded for other bundles.
	/// </summary>
	public IEnumerator LoadPreloadings(){
		bool bEditor = false;
		if(bEditor == false){
			GetAssetBundle("atlas");	// 미리 load되고, 해제되어 공유할 수 있게 함.
		}
		foreach(LoadInfo loadInfo in loadInfos){
			if(loadInfo.bPreloading)
				loadInfo.LoadPrefab(this);
		}
		yield return null;
	}
	/// <summary>
	/// Logs only entries whose prefab is currently loaded.
	/// </summary>
	public void DumpLoadedPrefabs(){
		foreach(LoadInfo loadInfo in loadInfos){
			if(loadInfo.prefab == null){
			}else{
				Debug.Log(string.Format("{0} - Inst{1}", loadInfo.assetName, loadInfo.inst != null ? "true" : "false"));
			}
		}
	}
	public void DumpAssetBundles(){
		foreach(KeyValuePair<string,AssetBundle> pair in assetBundlePool){
			Debug.Log(string.Format("{0}", pair.Key));
		}
	}
}
