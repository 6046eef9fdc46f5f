/*
 * Runs the result screen shown after a hero is summoned. Initialize fills the name, star row and
 * card texture, and hides the action buttons; it must run before Start, which reads Info and loads
 * the hero model in a coroutine. Update keeps the stage hidden until the model load has finished
 * and OnAnimationReady has been called, then plays the victory pose and, for some summon types,
 * shows the continue, sell and extract buttons. Sell and soul extraction run as coroutines with
 * confirmation dialogs, call UserDataManager, and destroy the screen's object when done.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CriticalSummonScript : MonoBehaviour
{
	public GameObject		HeroSpot;
	public UILabel			NameLabel;
	public UIGrid			StarGrid;
	public GameObject[]		Stars;
	public GameObject		StageObject;
	public GameObject		CardMesh;
	public GameObject       SellButton;
	public GameObject       SoulExtractButton;

	public GameObject		UiPanel;

	protected	CharacterInformation	Info;
	
	protected bool		bReady = false;
	protected bool		bAnimReady = false;
	protected GameObject	Object = null;
	protected bool		bVictoried = false;
	protected SUMMON_TYPE summonType;


	protected SummonCardScript summonCardScript = null;
	public SummonCard_ContinueDrawing ContinueDrawingScript = null;

	public void Initialize(CharacterInformation info, Texture cardTexture, SUMMON_TYPE inSummonType, SummonCardScript SummonCard = null)
	{
		Info = info;
		summonType = inSummonType;

		if(NameLabel) {
			NameLabel.text = Localization.Get(info.proto.NAME);
		}

		if(Stars != null && Stars.Length > 0) {
			// Stars holds one block of six per awaken level; startIndex picks the block and
			// star_rate stars from it are lit. For example, Awaken 1 with star_rate 4 activates
			// indices 6 to 9.
			int startIndex = info.proto.Awaken * 6;

			for(int i = 0; i < Stars.Length; ++i) {
				Stars[i].SetActive(false);

				if(startIndex <= i && i < startIndex + info.star_rate) {
					Stars[i].SetActive(true);					
				}
			}
		}

		if(StarGrid) {
			// Sets the grid to lay the stars out again now that their active states have changed.
			StarGrid.repositionNow = true;
		}

		if(cardTexture != null && CardMesh && CardMesh.renderer != null && CardMesh.renderer.material != null)
		{
			CardMesh.renderer.material.mainTexture = cardTexture;
		}

		// Both gates are reset so Update can't activate the stage until this model has loaded and
		// the animation signal has come in.
		bReady = false;
		bAnimReady = false;
		
		if (ContinueDrawingScript == null)
		    ContinueDrawingScript = GetComponentInChildren<SummonCard_ContinueDrawing>();
		
		if (ContinueDrawingScript != null)
		    ContinueDrawingScript.gameObject.SetActive(false);

		if (SellButton != null)
		    SellButton.SetActive(false);

		if (SoulExtractButton != null)
		    SoulExtractButton.SetActive(false);
	}

	public void Start()
	{		
		if(Info != null) {
			StartCoroutine(ShowModel(Info.proto.PREFAB));			
		} else {
			StartCoroutine(ShowModel("H045300_Harpy"));
		}
	}

	protected IEnumerator ShowModel(string prefab)
	{		
		GameObject Prefab = null;
		// The loader runs as a nested coroutine; its delegate stores the prefab, and Prefab stays
		// null if nothing is delivered.
		yield return StartCoroutine(AssetBundleManager.Instance().LoadHero(prefab,
			delegate(GameObject inPrefab) {
				Prefab = inPrefab;
			}));		

		EnvironmentScript env = null;
		if (StageObject) {
			GameObject go;
			go = UtilFunctions.FindChild(StageObject, "Environment");			
			if(go) {
				env = go.GetComponent<EnvironmentScript>();				
			}
		}

		if(Prefab && HeroSpot)
		{
			// For these four vnum values the spot's height is set to 0.45 before the model is
			// spawned.
			if(Info.vnum == 815500 || Info.vnum == 816500 || Info.vnum == 818400 || Info.vnum == 801400)
			{
				Vector3 changeHerospotPos = HeroSpot.transform.position;
				changeHerospotPos.y = 0.45f;
				HeroSpot.transform.position = changeHerospotPos;
			}
			GameObject go = Instantiate(Prefab, HeroSpot.transform.position, Prefab.transform.rotation * HeroSpot.transform.rotation) as GameObject;
			if(go) {
				UtilFunctions.ChangeLayer(go, LayerMask.NameToLayer("3DUI"), true);

				go.transform.parent = HeroSpot.transform;

				EffectController ec = go.GetComponent<EffectController>();
				if(ec && env) {
					ec.environment = env;
				}
				
				CapsuleCollider col = go.GetComponent<CapsuleCollider>();
				if(col) {
					// floatingY is the collider's bottom edge relative to the pivot. Because the
					// model is parented to HeroSpot, moving the spot moves the model too. With
					// center.y 1.2 and height 2, floatingY is 0.2 and the spot drops by 0.2; with
					// center.y 1 it doesn't move.
					float floatingY = col.center.y - col.height/2.0f;
					Vector3 newPos = HeroSpot.transform.position;
					newPos.y -= floatingY;
					HeroSpot.transform.position = newPos;
				}				
			}

			Object = go;
		}
		else
		{
			Debug.LogWarning("Failed to load prefab: " + prefab);
		}

		// This is set even when the prefab failed to load, so the stage can still appear without a
		// model.
		bReady = true;
	}

	public void OnAnimationReady()
	{
		// This is the second gate that Update checks alongside bReady.
		bAnimReady = true;
	}
	
	void Update()
	{
		// The first frame on which both gates are true activates the stage. Later frames call
		// ShowVictory until it sets bVictoried, which happens only when the model has an Animator.
		if (StageObject && bReady && bAnimReady && !StageObject.activeSelf)
		    StageObject.SetActive(true);
		else if (StageObject.activeSelf && !bVictoried)
			ShowVictory();		
	}

	void ShowVictory()
	{
		if(Object)
		{	
			Animator anim = Object.GetComponent<Animator>();
			if(anim)
			{			
				PlayerController controller = Object.GetComponent<PlayerController>();
				if(controller) {
					Destroy(controller);
				}

				bVictoried = true;
				
				anim.Play("Victory01");
				Object.SendMessage("OnTalk", SendMessageOptions.DontRequireReceiver);
								
				// Only these summon types offer continue drawing, selling and soul extraction; for
				// any other type the three controls are hidden.
				if(summonType == SUMMON_TYPE.CRITICAL || summonType == SUMMON_TYPE.RARE_SCROLL || summonType == SUMMON_TYPE.CRYSTAL_SCROLL ||
				   summonType == SUMMON_TYPE.SOULSTONE_SCROLL_1 || summonType == SUMMON_TYPE.SOULSTONE_SCROLL_2 || summonType == SUMMON_TYPE.SOULSTONE_SCROLL_3 ||
				   summonType == SUMMON_TYPE.SOULSTONE_SCROLL_4 || summonType == SUMMON_TYPE.SOULSTONE_SCROLL_5)
				{
				    if (ContinueDrawingScript != null)
				    {
				        ContinueDrawingScript.gameObject.SetActive(true);
						ContinueDrawingScript.Initialize(summonType, null, this);
						ContinueDrawingScript.ButtonActive(true);
				    }
				    if (SellButton != null)
				        SellButton.SetActive(true);
				    if (SoulExtractButton != null)
				        SoulExtractButton.SetActive(true);
				}
				else
				{
				    if (ContinueDrawingScript != null)
				        ContinueDrawingScript.gameObject.SetActive(false);
				    if (SellButton != null)
				        SellButton.SetActive(false);
				    if (SoulExtractButton != null) 
				        SoulExtractButton.SetActive(false);
				}
			}

			// This runs whenever Object exists, whether or not it has an Animator.
			if(Info.star_rate >= 5) {
				ChatManager.Instance().SendGotHero(Info, summonType);
			}
		}
	}
	
	void OnDestroy()
	{
		// Destroying the screen, including through Close, posts the tutorial event for leaving the
		// summon.
		UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_SUMMON_HERO_BACK);	
	}

	public void OnSell()
	{
	    StartCoroutine(SellProcess());
	}

	IEnumerator SellProcess()
	{
		if(WorldInventoryScript.IsHeroWarn(Info.id))
		{
			bool bOk = false;
			// The sale goes ahead only when the callback reports false, which leaves bOk true.
			yield return MessageBox.ShowYesNo("Text_SelectSell_Hero_SpecialCheck", delegate(bool r) {
				bOk = !r;
			});
			if(!bOk) {
				yield break;
			}
		}

		string confirmStr, resultStr;
		// Both the confirmation text and the result text are built up front from a list holding
		// only this hero.
		SummonCardScript.MakeSellConfirmString(new List<CharacterInformation>(){Info}, out confirmStr, out resultStr);

		bool bOk2 = false;
		yield return MessageBox.ShowYesNo(confirmStr, delegate(bool r) {
			bOk2 = !r;
		});

		if(!bOk2) {
			yield break;
		}
		
		// Loading Progress 시작
		GameObject loading = UtilFunctions.GetLoadingProgress();
		// A loading indicator covers the server call and is then told to destroy itself. No
		// success flag is checked here, so the result dialog always follows.
		yield return StartCoroutine(UserDataManager.Instance().SellHero(new List<long>(){Info.id}));
		loading.SendMessage("SetDestroy");

		yield return MessageBox.ShowOk(resultStr, delegate(bool b) {});

		Close();
	}

	public void OnSoulExtract()
	{
	    StartCoroutine(SoulExtractionProcess());
	}

	IEnumerator SoulExtractionProcess()
	{
		if (WorldInventoryScript.IsHeroWarn (Info.id)) {
			bool bOk = false;
			yield return MessageBox.ShowYesNo ("Text_SoulExtraction_Confirm1", delegate(bool r) {
				bOk = !r;
			});
			if (!bOk) {
				yield break;
			}
		}

		List<CharacterInformation> heroListToSoulExtraction = new List<CharacterInformation>(){Info};
		string confirmStr, resultStr;
		int cost;
		SummonCardScript.MakeSoulExtractionConfirmStringAndCost(heroListToSoulExtraction, out confirmStr, out resultStr, out cost);
		int userGold = UserDataManager.Instance().userinfo.gold;
		// Gold is checked before the confirmation dialog. On a shortfall the error shows current
		// gold and cost, and the screen stays open.
		if (userGold < cost) {
		    yield return MessageBox.ShowOk(Localization.Format("ERR_Gacha_SoulExtraction_GoldShortage", userGold, cost), delegate(bool b) {});
		    yield break;
		}

		bool bOk2 = false;
		yield return MessageBox.ShowYesNo(confirmStr, delegate(bool r) {
			bOk2 = !r;
		});

		if(!bOk2) {
			yield break;
		}
		
		// Loading Progress 시작
		GameObject loading = UtilFunctions.GetLoadingProgress();
		bool bSuccess = false;
		yield return StartCoroutine(UserDataManager.Instance().ExtractSoulStone(new List<long>(){Info.id}, delegate(bool b) { bSuccess = b; }));
		loading.SendMessage("SetDestroy");

		// The result text appears only on reported success, but Close runs in both cases.
		if (bSuccess) {
		    yield return MessageBox.ShowOk(resultStr, delegate(bool b) {});
		}

		Close();
	}	

	private void Close()
	{
		Destroy(this.gameObject);
	}
}
