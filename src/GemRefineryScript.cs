/*
 * Drives the gem refinery panel. A grade button in a slot calls SelectGem, which records the
 * chosen gem type and grade, then fills the previous, current and next grade icons, counts and
 * gold costs, or switches to a separate rainbow-gem layout. OnRefineGem and OnDecompositionGem
 * validate the selection and start a coroutine that checks stock and gold and runs the user-data
 * request behind a loading indicator; on success it plays a sound, shows a result scene prefab,
 * refreshes every slot and reselects the same gem to redraw the counts. Grades here are zero-based
 * (0 to 2, with -1 for none), while gem counts are read with the grade plus one. Initialize clears
 * the panel and selection; Close destroys any spawned result scene.
 */
using UnityEngine;
using System.Collections;
using System;
using GEM_TYPE = CSDataLibrary.GEM_TYPE;

public class GemRefineryScript : MonoBehaviour {
	
	public UIScrollView scrollView;
	
	public UILabel refineCost;
	public UILabel decompositionCost;
	/// <summary>
	/// Shows the fixed gold cost of a rainbow refine, the same 100000 that RefineRainbowGemProcess
	/// checks against.
	/// </summary>
	public UILabel refineCostForRainbowGem;

	/// <summary>
	/// Selected gem type and zero-based grade. A grade of -1 means nothing is selected, which
	/// RefineGemProcess turns into a select-a-gem message.
	/// </summary>
	protected GEM_TYPE refineSelectGem = GEM_TYPE.RED_GEM;
	protected int refineSelectGrade = -1;
	
	/// <summary>
	/// One material row of the rainbow-gem layout: the gem type it consumes, its icon, and labels
	/// for the required and owned counts.
	/// </summary>
	[Serializable]
	public class MaterialGemClass {
		public GEM_TYPE GemType;
		public UITexture GemIcon;
		public UILabel NeedAmount;
		public UILabel CurAmount;
	}	
	
	public GameObject ContainerForRainbowGem;
	public GameObject ContainerForOthers;
	/// <summary>
	/// Materials for a rainbow refine. Each one must have at least 10 gems at count grade 3 for the
	/// refine to go ahead.
	/// </summary>
	public MaterialGemClass[] GemAsMaterials;
	public UITexture RainbowGem;	
	public UILabel RainbowGemAmount;
	
	public GameObject PrevGemContainer;
	public GameObject NextGemContainer;

	public UITexture PrevGem;
	public UITexture SrcGem;
	public UITexture NextGem;
	
	public UILabel needDecompositionGemAmount;
	public UILabel needRefineGemAmount;

	public UILabel PrevAmount;
	public UILabel SrcAmount;
	public UILabel NextAmount;

	/// <summary>
	/// Icon paths of the selected, next and previous grade. An empty path means that neighbour does
	/// not exist, and UpdateTexture clears its texture.
	/// </summary>
	protected string src_gem_path = string.Empty;	
	protected string next_gem_path = string.Empty;	
	protected string prev_gem_path = string.Empty;
	
	/// <summary>
	/// Per-gem-type grade rows, reloaded after every successful refine or decomposition.
	/// </summary>
	public GemRefinerySlot[] slots;
    /// <summary>
    /// Result scenes indexed by the gem type times two, plus an offset taken from the grade;
    /// RefineGemProcess sets the index rules.
    /// </summary>
    public GameObject[] craftScenePrefabs;
    public GameObject[] decompositionScenePrefabs;
    /// <summary>
    /// The single spawned result scene and the prefab index it came from, so a repeat of the same
    /// result reuses it instead of instantiating again.
    /// </summary>
    protected GameObject craftSceneObject;
    protected int craftSceneObjectIdx;
	
	/// <summary>
	/// Returns the panel to its empty state: textures, labels, costs and selection are cleared, the
	/// regular layout is shown instead of the rainbow one, and the slot counts are reloaded.
	/// </summary>
	public void Initialize() {		
		
		scrollView.ResetPosition();
		
		PrevGem.mainTexture = null;
		SrcGem.mainTexture = null;
		NextGem.mainTexture = null;
		
		foreach(var material in GemAsMaterials)
			material.GemIcon.mainTexture = null;
		
		if(RainbowGem != null)
			RainbowGem.mainTexture = null;
		
		PrevAmount.text = string.Empty;
		SrcAmount.text = string.Empty;
		NextAmount.text = string.Empty;
		
		needDecompositionGemAmount.text = string.Empty;
		needRefineGemAmount.text = string.Empty;
		
		refineCost.text = string.Empty;
		decompositionCost.text = string.Empty;
		// Resetting the grade to -1 makes a refine or decomposition press show a select-a-gem
		// message until SelectGem is called again.
		refineSelectGem = GEM_TYPE.RED_GEM;
		refineSelectGrade = -1;
		
		src_gem_path = string.Empty;
		next_gem_path = string.Empty;
		prev_gem_path = string.Empty;
		
		if(ContainerForRainbowGem != null)
			ContainerForRainbowGem.SetActive(false);
		
		if(ContainerForOthers != null)
			ContainerForOthers.SetActive(true);
		
		foreach(var slot in slots) {
			slot.InitTexturesAndAmounts();
		}
	}
	
	/// <summary>
	/// Entry point for the slot grade buttons; it plays the slot sound, then rebuilds the panel for
	/// the chosen gem.
	/// </summary>
	public void SelectGem(GEM_TYPE gemType, int Grade) {		
		UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_SlotOn, Vector3.zero, 1.0f);
		InitRefineGemSlot(gemType, Grade);
	}
	
	private void InitRefineGemSlot(GEM_TYPE gemType, int Grade) {
		
		// The selection is stored first because the update helpers below read refineSelectGem and
		// refineSelectGrade, not these arguments.
		refineSelectGem = gemType;
		refineSelectGrade = Grade;
		
		// Rainbow gems skip the three-grade view: only the material rows and the rainbow count are
		// filled, and then the method returns.
		if(gemType == GEM_TYPE.RAINBOW_GEM) {			
			UpdateTextureForRainbowGem();
			UpdateGemAmountForRainbowGem();
			
			refineCostForRainbowGem.text = UtilFunctions.GetMoneyUnit(100000);
			
			// Layouts are swapped only when needed, so repeated rainbow selections leave the
			// containers as they are.
			if(ContainerForRainbowGem.activeSelf == false) {
				
				ContainerForRainbowGem.SetActive(true);				
				ContainerForOthers.SetActive(false);
			}
			
			return;		
		} else {
			
			if(ContainerForRainbowGem != null && ContainerForRainbowGem.activeSelf == true) {
				
				ContainerForRainbowGem.SetActive(false);				
				ContainerForOthers.SetActive(true);
			}
		}
				
		src_gem_path = UserDataManager.Instance().userGemInfo.GetIconPath(gemType, Grade);		
		
		// Grade 2 is the top grade, so it has no next icon, and grade 0 has no previous one. For
		// grade 1, both neighbours (0 and 2) are loaded.
		if( Grade < 2 ) {
			next_gem_path = UserDataManager.Instance().userGemInfo.GetIconPath(gemType, Grade + 1);
		} else { 
			next_gem_path = string.Empty;
		}
		
		if( Grade > 0 ) {
			prev_gem_path = UserDataManager.Instance().userGemInfo.GetIconPath(gemType, Grade - 1);
		} else { 
			prev_gem_path = string.Empty;
		}
		
		// Icons are requested from the shared loader before UpdateTexture reads them back by the
		// same paths.
		LoadFaceIcons TexLoader = UtilFunctions.GetTextureLoader();
		
		if( !string.IsNullOrEmpty(src_gem_path) ) {
			TexLoader.RequestIcon(src_gem_path);
		}
		if( !string.IsNullOrEmpty(next_gem_path) ) {
			TexLoader.RequestIcon(next_gem_path);
		}
		if( !string.IsNullOrEmpty(prev_gem_path) ) {
			TexLoader.RequestIcon(prev_gem_path);
		}
		
		UpdateTexture();
		UpdateGemAmount();
		
		// The cost arrays are indexed by the zero-based grade. The top grade shows a refine cost
		// of 0 and grade 0 shows a decomposition cost of 0, matching the guards in OnRefineGem and
		// OnDecompositionGem.
		if( Grade < 2 ) {
			refineCost.text = UtilFunctions.GetMoneyUnit(Constants.REFINE_GRADE_COSTS[Grade]);
		} else {
			refineCost.text = "0";
		}
		
		if( Grade > 0 ) {
			decompositionCost.text = UtilFunctions.GetMoneyUnit(Constants.DECOMPOSITION_GRADE_COSTS[Grade]);
		} else {
			decompositionCost.text = "0";			
		}
				
	}
	
	/// <summary>
	/// Assigns whatever the loader returns for each non-empty path and clears the texture for an
	/// empty one.
	/// </summary>
	private void UpdateTexture() {				
		LoadFaceIcons TexLoader = UtilFunctions.GetTextureLoader();
	
		if( !string.IsNullOrEmpty(src_gem_path) ) {
			Texture tex = TexLoader.GetIcon(src_gem_path);			
			SrcGem.mainTexture = tex;
		} else {
			SrcGem.mainTexture = null;
		}
		
		if( !string.IsNullOrEmpty(next_gem_path) ) {
			Texture tex = TexLoader.GetIcon(next_gem_path);			
			NextGem.mainTexture = tex;
		} else {
			NextGem.mainTexture = null;
		}
		
		if( !string.IsNullOrEmpty(prev_gem_path) ) {
			Texture tex = TexLoader.GetIcon(prev_gem_path);
			PrevGem.mainTexture = tex;
		} else {
			PrevGem.mainTexture = null;
		}	
	}
	
	private void UpdateGemAmount() {		
		// Counts use a one-based grade: selecting grade 1 reads the current stock at 2, the next
		// grade at 3 and the previous grade at 1.
		int src_amounts = UserDataManager.Instance().userGemInfo.GetAmount(refineSelectGem, refineSelectGrade + 1);		
		SrcAmount.text = src_amounts.ToString();
		
		// Refining costs 10 of the current grade for 1 of the next. The cost label turns red when
		// fewer than 10 are owned; for example, owning 7 shows a red (-10).
		if( refineSelectGrade < 2 ) {
			if( src_amounts < 10 ) {
				needRefineGemAmount.color = Color.red;
			} else {
				needRefineGemAmount.color = Color.white;
			}			
			needRefineGemAmount.text = "(-10)";
			
			int amounts = UserDataManager.Instance().userGemInfo.GetAmount(refineSelectGem, refineSelectGrade + 2);		
			NextAmount.text = amounts.ToString() + "(+1)";
			
			NextGemContainer.GetComponent<UIWidget>().alpha = 1.0f;	
		} else {
			
			NextAmount.text = string.Empty;
			needRefineGemAmount.text = string.Empty;
			
			// At the top grade, the next slot stays visible but is dimmed to 30% alpha.
			NextGemContainer.GetComponent<UIWidget>().alpha = 0.3f;
		}
		
		// Decomposition takes 1 of the current grade and yields 10 of the previous one; the label
		// turns red when none are owned.
		if( refineSelectGrade > 0 ) {
			if( src_amounts < 1 ) {
				needDecompositionGemAmount.color = Color.red;
			} else {
				needDecompositionGemAmount.color = Color.white;
			}
			needDecompositionGemAmount.text = "(-1)";
			
			int amounts = UserDataManager.Instance().userGemInfo.GetAmount(refineSelectGem, refineSelectGrade);		
			PrevAmount.text = amounts.ToString() + "(+10)";	
			
			PrevGemContainer.SetActive(true);
			PrevGemContainer.GetComponent<UIWidget>().alpha = 1.0f;
		} else {
			
			PrevAmount.text = string.Empty;
			needDecompositionGemAmount.text = string.Empty;	
			
			PrevGemContainer.GetComponent<UIWidget>().alpha = 0.3f;
		}
	}
	
	private void UpdateTextureForRainbowGem() {
		
		LoadFaceIcons TexLoader = UtilFunctions.GetTextureLoader();
		
		foreach(var material in GemAsMaterials) {
			// Material icons use zero-based grade 2, the top grade, while the rainbow icon uses
			// the selected grade.
			string path = UserDataManager.Instance().userGemInfo.GetIconPath(material.GemType, 2);
			if (!string.IsNullOrEmpty( path )) {
				material.GemIcon.mainTexture = TexLoader.GetIcon( path );
			}
		}
		
		string rainbow_path = UserDataManager.Instance().userGemInfo.GetIconPath(GEM_TYPE.RAINBOW_GEM, refineSelectGrade);
		if(!string.IsNullOrEmpty(rainbow_path)) {
			RainbowGem.mainTexture = TexLoader.GetIcon(rainbow_path);
		}
	}
	
	private void UpdateGemAmountForRainbowGem() {
		foreach(var material in GemAsMaterials) {
			
			// Each material needs 10 gems at count grade 3, which is the same top grade as icon
			// grade 2 once the one-based count lookup is taken into account.
			int amounts = UserDataManager.Instance().userGemInfo.GetAmount(material.GemType, 3);		
			material.CurAmount.text = amounts.ToString();
			material.NeedAmount.text = string.Format("(-{0})", 10);
			
			if(amounts < 10) {
				material.NeedAmount.color = Color.red;
			} else {
				material.NeedAmount.color = Color.white;
			}
		}
		
		int rainbowGemAmounts = UserDataManager.Instance().userGemInfo.GetAmount(GEM_TYPE.RAINBOW_GEM, refineSelectGrade + 1);		
		RainbowGemAmount.text = string.Format("{0}(+1)", rainbowGemAmounts);
	}
	
	public void OnRefineGem() {
                
		// Rainbow refines go to their own coroutine before the top-grade check, which applies only
		// to the other gem types.
		if(refineSelectGem == GEM_TYPE.RAINBOW_GEM) {
			StartCoroutine(RefineRainbowGemProcess());
			return;
		} 
		
		if(refineSelectGem != GEM_TYPE.RAINBOW_GEM && refineSelectGrade == 2) {
			MessageBox.ShowOk("Text_RefineLastGrade", (bool _)=>{return;}, null);
			return;
		}
		
		StartCoroutine(RefineGemProcess(false));
    }
	
	public void OnDecompositionGem() {
		
		// Only grade 0 is blocked here; an unselected grade of -1 reaches RefineGemProcess, which
		// shows its own message.
		if(refineSelectGrade == 0) {
			MessageBox.ShowOk("Text_RefineDecompositionMinGrade", (bool _)=>{return;}, null);
			return;
		}			
		
		StartCoroutine(RefineGemProcess(true));
    }
	
	private IEnumerator RefineRainbowGemProcess() {
		
		// Gold and every material count are checked before any request is made. The first
		// shortfall shows a message and stops the coroutine, so nothing is sent if a check fails.
		if(UserDataManager.Instance().userinfo.gold < 100000) {			
			yield return MessageBox.ShowOk("Text_RefineNotEnoughGold", (bool _)=>{return;}, null);
			yield break;
		}
		
		foreach(var material in GemAsMaterials) {			
			int cur_amount = UserDataManager.Instance().userGemInfo.GetAmount(material.GemType, 3);			
			if(cur_amount < 10) {
				yield return MessageBox.ShowOk("Text_RefineNotEnoughGem", (bool _)=>{return;}, null);
				yield break;
			}		
		}
		
		GameObject loading = UtilFunctions.GetLoadingProgress(0);
		bool bSuccess = false;
		
		// bSuccess is set only by the callback and stays false unless the request reports success.
		yield return StartCoroutine( UserDataManager.Instance().RefineRainbowGem((bool b) => { 
			bSuccess = b;
		}));
		
		// The loading indicator is removed before the result is checked, so it does not stay on
		// screen after a failed request.
		loading.SendMessage("SetDestroy");
		
		if(bSuccess == false)
			yield break;		
		
		UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_Craftsmanship, Vector3.zero, 1.0f);

        GameObject prefab = null;
        // The rainbow result uses the gem's base index with no grade offset.
        int prefabIdx = (int)refineSelectGem * 2;
        
        if(craftScenePrefabs != null &&
            prefabIdx < craftScenePrefabs.Length) {
            prefab = craftScenePrefabs[prefabIdx];
        }
        
        // A scene from a different result is destroyed. The same one is kept, hidden, and then
        // shown again below, so Unity calls its OnEnable once more on reactivation.
        if(craftSceneObject && craftSceneObjectIdx != prefabIdx) {
            UnityEngine.Object.Destroy(craftSceneObject);
            craftSceneObject = null;
        }
                
        if(craftSceneObject == null && prefab) {
            craftSceneObject = UnityEngine.Object.Instantiate(prefab) as GameObject;
            craftSceneObjectIdx = prefabIdx;
        }
        else if(craftSceneObject) {
            craftSceneObject.SetActive(false);
        }
        
        if(craftSceneObject) {
            craftSceneObject.SetActive(true);
        }
		
		// After the counts change, the slots and the selected view are refreshed; SelectGem also
		// plays the slot sound again.
		foreach(var slot in slots) {
			slot.InitTexturesAndAmounts();
		}
		
		SelectGem(refineSelectGem, refineSelectGrade);
	}
	
	/// <summary>
	/// Shared by refine (bDecomposition false) and decomposition (true); the flag decides which
	/// stock rule, message, cost table and prefab array apply.
	/// </summary>
	private IEnumerator RefineGemProcess(bool bDecomposition) {
		
		if(refineSelectGrade == -1) {
			
			if(bDecomposition) {
				yield return MessageBox.ShowOk("Text_RefineCompositionSelectGemPlease", (bool _)=>{return;}, null);
			} else {
				yield return MessageBox.ShowOk("Text_RefineSelectGemPlease", (bool _)=>{return;}, null);
			}
			
			yield break;
		}
		
		int need_gold = 0;
        int prefabIdx = 0;
		// Stock of the selected grade, read with the same plus-one offset that UpdateGemAmount
		// uses.
		int src_amounts = UserDataManager.Instance().userGemInfo.GetAmount(refineSelectGem, refineSelectGrade + 1);
		if(bDecomposition) { 
			if(src_amounts < 1) {
				yield return MessageBox.ShowOk("Text_RefineDecompositionNotEnoughGem", (bool _)=>{return;}, null);
				yield break;
			}
			
			need_gold = Constants.DECOMPOSITION_GRADE_COSTS[refineSelectGrade];
            // Decomposition scenes are indexed one lower than refine scenes. If
            // (int)refineSelectGem is 1 and the grade is 1, decomposition uses index 2 and
            // refining uses index 3.
            prefabIdx = (int)refineSelectGem * 2 + refineSelectGrade - 1;
        } else {
			if(src_amounts < 10) {
				yield return MessageBox.ShowOk("Text_RefineNotEnoughGem", (bool _)=>{return;}, null);
				yield break;
			}
			
			need_gold = Constants.REFINE_GRADE_COSTS[refineSelectGrade];
            prefabIdx = (int)refineSelectGem * 2 + refineSelectGrade;
		}
		
		// Gold is checked after stock, so a player short on both sees the gem message.
		if(UserDataManager.Instance().userinfo.gold < need_gold) {			
			yield return MessageBox.ShowOk("Text_RefineNotEnoughGold", (bool _)=>{return;}, null);
			yield break;
		}		
		
		GameObject loading = UtilFunctions.GetLoadingProgress(0);
		bool bSuccess = false;
		
		yield return StartCoroutine( UserDataManager.Instance().RefineGem(refineSelectGem, refineSelectGrade, bDecomposition, (bool b) => { 
			bSuccess = b;
		}));
		
		loading.SendMessage("SetDestroy");
		
		if(bSuccess == false)
			yield break;
		
		UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_Craftsmanship, Vector3.zero, 1.0f);
                
        GameObject prefab = null;

        // An index past the end of the chosen array leaves prefab null, so no new scene is
        // created.
        if(bDecomposition == false) {            
            if(craftScenePrefabs != null &&
                prefabIdx < craftScenePrefabs.Length) {
                prefab = craftScenePrefabs[prefabIdx];
            }
        } else {            
            if(decompositionScenePrefabs != null &&
                prefabIdx < decompositionScenePrefabs.Length) {
                prefab = decompositionScenePrefabs[prefabIdx];
            }
        }
        
        if(craftSceneObject && craftSceneObjectIdx != prefabIdx) {
            UnityEngine.Object.Destroy(craftSceneObject);
            craftSceneObject = null;
        }
                
        if(craftSceneObject == null && prefab) {
            craftSceneObject = UnityEngine.Object.Instantiate(prefab) as GameObject;
            craftSceneObjectIdx = prefabIdx;
        }
        else if(craftSceneObject) {
            craftSceneObject.SetActive(false);
        }
        
        if(craftSceneObject) {
            craftSceneObject.SetActive(true);
        }
		
		foreach(var slot in slots) {
			slot.InitTexturesAndAmounts();
		}
		
		SelectGem(refineSelectGem, refineSelectGrade);		
	}
	
    /// <summary>
    /// Destroys the spawned result scene. It was instantiated without a parent, so it would
    /// otherwise outlive the panel.
    /// </summary>
    public void Close() {
        if(craftSceneObject) {
            UnityEngine.Object.Destroy(craftSceneObject);
            craftSceneObject = null;
        }
    }
}
