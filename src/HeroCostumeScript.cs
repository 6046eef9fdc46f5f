/*
 * Drives the costume picker for one hero. Initialize rebuilds the slot grid from the hero's
 * costume table, puts owned costumes first, locks the rest and highlights the slot matching the
 * hero's current costume. Picking a slot, or changing the hide or awaken toggles, starts a
 * coroutine that sends a request through UserDataManager, shows a loading indicator, then
 * refreshes the inventory screen through invScript. Both paths record the resulting costume number
 * in costumeChangeInfo2, keyed by hero id, next to the number first seen for that hero.
 * CHANGE_COSTUME compares the two for the first dungeon party. The map outlives repeated
 * Initialize calls until ClearCostume empties it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
 
public class HeroCostumeScript : MonoBehaviour
{
	/// <summary>
	/// Template slot: Initialize clones it once per entry, keeps it active only while cloning, and
	/// it is the one child slot spared when the grid is cleared.
	/// </summary>
	public HeroCostumeSlot costumeSlot;
	public CSUIElementViewGrid elementViewScript;
	
    public UIToggle hideCostumeToggle;
    public UIToggle awaken0CostumeToggle;
    public UIToggle awaken1CostumeToggle;
    public UIToggle awaken2CostumeToggle;

	public WorldInventoryScript invScript;
	
	CostumeState			costumeState;

	/// <summary>
	/// The highlighted slot; OnEquipCostume uses it to unhighlight the previous choice and to
	/// ignore a second tap on the same slot.
	/// </summary>
	HeroCostumeSlot lastSlot;
	
	/// <summary>
	/// Hero id to a pair of costume numbers: the baseline recorded on first Initialize and the
	/// latest one after a change.
	/// </summary>
	Dictionary<long, CostumeInfo> costumeChangeInfo2 = new Dictionary<long, CostumeInfo>();
	
	/// <summary>
	/// The single-argument constructor sets both numbers equal, so a fresh entry counts as
	/// unchanged until SetCostumeInfo moves changeCnum.
	/// </summary>
	private class CostumeInfo
	{
		public long originalCnum;
		public long changeCnum;
		
		public CostumeInfo( long _original )
		{
			originalCnum = _original;
			changeCnum = _original;
		}
		
		public CostumeInfo( long _original, long _costume )
		{
			originalCnum = _original;
			changeCnum = _costume;
		}

		public bool equalsValue()
		{
			return originalCnum == changeCnum;
		}
	}
	
	// 대상자 캐릭터 정보
	protected CharacterInformation currentCharInfo = new CharacterInformation();
	
	/// <summary>
	/// Checks the four slots of dungeon party 0 and stops at the first mismatch; heroes absent from
	/// the map count as unchanged. Example: a party member with original 1005 and change 1012 makes
	/// this true.
	/// </summary>
	public bool CHANGE_COSTUME
	{
		get
		{
			Party succerParty = UserDataManager.Instance().GetParty(PARTY_TYPE.DUNGEON, 0);
			long[] partyId = { succerParty.slot0, succerParty.slot1, succerParty.slot2, succerParty.slot3 };
			
			bool isDirty = false;
			for ( int i = 0; i < partyId.Length; ++i )
			{
				if ( costumeChangeInfo2.ContainsKey( partyId[i] ) )
				{
					if ( !costumeChangeInfo2[partyId[i]].equalsValue() )
					{
						isDirty = true;
						break;
					}
				}
			}
			
			return isDirty;
		}
	}
	
	// 의상 UI 초기화
	public void Initialize(CharacterInformation charInfo)
	{		
		if (charInfo == null)
			return;
		
		currentCharInfo = charInfo;
		// A hero with show_style COSTUME (0) and no costume number is treated as NONE (4) instead.
		costumeState = charInfo.show_style == CostumeState.COSTUME && charInfo.cnum == 0 ? CostumeState.NONE : charInfo.show_style;
		
		// Only the first Initialize for a hero records the baseline, so later calls still compare
		// against that first value. When FACE is longer than 7 characters, the six characters from
		// index 1 are parsed as the number, and long.Parse throws if they are not digits;
		// otherwise cnum is used.
		if ( !costumeChangeInfo2.ContainsKey( charInfo.id ) )
		{
			long cnum = 0;
			if ( charInfo.FACE.Length > 7 )
			{
				cnum = long.Parse( charInfo.FACE.Substring(1,6) );
			}
			else
			{
				cnum = charInfo.cnum;
			}
			
			costumeChangeInfo2.Add( charInfo.id, new CostumeInfo( cnum ) );
		}
		
		// Cleared before the rebuild so it never refers to one of the slots destroyed below.
		lastSlot = null;

        this.SetCostumeStateToggle();

		// Passing true includes inactive children, so the hidden template is found and skipped;
		// each other slot leaves the grid before it is destroyed.
		HeroCostumeSlot[] slots = elementViewScript.GetComponentsInChildren<HeroCostumeSlot>(true);
		foreach (HeroCostumeSlot slot in slots)
		{
			if (slot == costumeSlot)
				continue;
			
			slot.gameObject.SetActive(false);
			elementViewScript.RemoveItem(slot.gameObject);
			Destroy(slot.gameObject);
		}
		
		List<CostumeInformation> ownedCostumeInfos = UserDataManager.Instance().costumeInfos;
		List<CostumeInformation> myCostumeDatas    = new List<CostumeInformation>();
		// All costumes defined for this hero's Prop and Name; the loop below narrows the owned
		// list to the same pair.
		List<CHeroCostumeData>	 heroCostumeDatas  = GameDataTable.Instance().GetHeroCostumeDatas(charInfo.proto.Prop, charInfo.proto.Name);
		
		foreach ( CostumeInformation costume in ownedCostumeInfos )
		{
			if ( costume.proto.prop == charInfo.proto.Prop && costume.proto.Name == charInfo.proto.Name )
			{
				myCostumeDatas.Add(costume);
			}
		}
		
		// Owned costumes sort ahead of unowned ones and compare equal otherwise; List.Sort is not
		// stable, so order inside each group may change.
		heroCostumeDatas.Sort( 
		              delegate (CHeroCostumeData x, CHeroCostumeData y) { 
						bool xOwned = false, yOwned = false;
						foreach ( var item in myCostumeDatas )
						{
							if ( x.id == item.cnum )
								xOwned = true;
							if ( y.id == item.cnum )
								yOwned = true; 
						}
				
						return xOwned == yOwned ? 0 : (xOwned ? -1 : 1);
					});
		
		// 지금 데이터에는 자기 장비 표시해준다
		costumeSlot.gameObject.SetActive(true);		
		// First clone gets null costume data, giving the basic-costume slot with id 0, highlighted
		// when the hero's cnum is 0.
		GameObject newSlot = UtilFunctions.MakeClone(costumeSlot.gameObject, false);
		HeroCostumeSlot newSlotScript = newSlot.GetComponent<HeroCostumeSlot>();
		newSlotScript.Initialize(charInfo, null);
		if (charInfo.cnum == newSlotScript.costumeID)
		{
			newSlotScript.OnSelected(true);
			lastSlot = newSlotScript;
		}
		
		foreach (CHeroCostumeData costume in heroCostumeDatas)
		{
			GameObject cloneObj = UtilFunctions.MakeClone(costumeSlot.gameObject, false);
			HeroCostumeSlot cloneScript = cloneObj.GetComponent<HeroCostumeSlot>();
			cloneScript.Initialize(charInfo, costume);
			
			if (charInfo.cnum == cloneScript.costumeID)
			{
				cloneScript.OnSelected(true);
				lastSlot = cloneScript;
			}
			
			// 내가 가지고 있는 의상이 아니면 Lock을 걸어준다.
			CostumeInformation v = myCostumeDatas.Find(
				delegate(CostumeInformation info) {
					return (info.cnum == costume.id);
				}
			);
			
			// A costume with no owned entry of the same id is locked, which also disables its
			// collider so it cannot be tapped.
			cloneScript.LockSlot( (v == null) ? true : false );
		}
		
		costumeSlot.gameObject.SetActive(false);
		
		elementViewScript.Reposition();
		elementViewScript.scrollView.ResetPosition();
	}
	
	// 의상을 꼈을 때.
	public void OnEquipCostume( HeroCostumeSlot slot )
	{	
		// The highlight moves before the request is sent, so the grid reacts at once.
		if( lastSlot != null && lastSlot == slot ) return;

		if (lastSlot != null)
			lastSlot.OnSelected(false);
		slot.OnSelected(true);
		lastSlot = slot;
		
		StartCoroutine(ProcessEquipCostume(slot));
	}
	
	IEnumerator ProcessEquipCostume( HeroCostumeSlot slot )
	{
		GameObject loading = UtilFunctions.GetLoadingProgress( 0 );
		
		// Looks the hero up by id in UserDataManager.charInfo; this entry, not currentCharInfo, is
		// the one updated below, and a missing id throws.
		CharacterInformation charInfo = UserDataManager.Instance().charInfo[currentCharInfo.id];

		yield return StartCoroutine(UserDataManager.Instance().RequestEquipCostume(
			charInfo.id,
			slot.costumeID
		));

		charInfo.CostumeCacheRemove();
		charInfo.cnum = slot.costumeID;

		invScript.RefreshHeroInformation(charInfo);
		invScript.RefreshHeroSlot(charInfo.id);
		invScript.heroInventory.SetSelectHeroStatus(charInfo.id, true, false, false, false);
		
		invScript.InitHero( charInfo.vnum, charInfo.cnum, charInfo.show_style );

		// Records the new number so CHANGE_COSTUME sees the difference from the baseline.
		SetCostumeInfo( charInfo.FACE, charInfo.id, charInfo.cnum );
		
		// SendMessage with DontRequireReceiver raises no error if the indicator has no SetDestroy
		// handler.
		loading.SendMessage( "SetDestroy", SendMessageOptions.DontRequireReceiver );
	}
	
	// 의상을 숨기면
	public void OnHideCostume()
	{	
		if (hideCostumeToggle.value)
		{
			StartCoroutine(ProcessChangeCostumeState(CostumeState.NONE));
		}
		else
		{
			StartCoroutine(ProcessChangeCostumeState(CostumeState.COSTUME));
		}
	}
	
	/// <summary>
	/// The parameter shadows the field of the same name. Asking for the state the hero already has
	/// returns at once without a loading indicator or request.
	/// </summary>
	IEnumerator ProcessChangeCostumeState( CostumeState costumeState )
	{
		CharacterInformation charInfo = UserDataManager.Instance().charInfo[currentCharInfo.id];

		if (costumeState == charInfo.show_style)
			yield break;
		
		GameObject loading = UtilFunctions.GetLoadingProgress( 0 );
		
		yield return StartCoroutine(UserDataManager.Instance().RequestChangeCostumeState(
			charInfo.id,
			costumeState
		));
		
		// Uses show_style as read back from charInfo after the request, not the requested value.
		invScript.InitHero( charInfo.vnum, charInfo.cnum, charInfo.show_style );
		invScript.RefreshHeroSlot(charInfo.id);
		
		SetCostumeInfo( charInfo.FACE, charInfo.id, charInfo.cnum );
		
		loading.SendMessage( "SetDestroy", SendMessageOptions.DontRequireReceiver );
	}
	
	/// <summary>
	/// The three awaken handlers follow OnHideCostume: checked asks for that awaken state,
	/// unchecked returns to COSTUME.
	/// </summary>
	public void OnSelectAwaken0Costume()
	{
		if (awaken0CostumeToggle.value)
		{
			StartCoroutine(ProcessChangeCostumeState(CostumeState.AWAKEN_0));
		}
		else
		{
			StartCoroutine(ProcessChangeCostumeState(CostumeState.COSTUME));
		}
	}

    public void OnSelectAwaken1Costume()
    {
        if (awaken1CostumeToggle.value)
        {
            StartCoroutine(ProcessChangeCostumeState(CostumeState.AWAKEN_1));
        }
        else
        {
            StartCoroutine(ProcessChangeCostumeState(CostumeState.COSTUME));
        }
    }

    public void OnSelectAwaken2Costume()
    {
        if (awaken2CostumeToggle.value)
        {
            StartCoroutine(ProcessChangeCostumeState(CostumeState.AWAKEN_2));
        }
        else
        {
            StartCoroutine(ProcessChangeCostumeState(CostumeState.COSTUME));
        }
    }

    private void SetCostumeStateToggle()
    {
        switch (this.currentCharInfo.show_style)
        {
            case CostumeState.COSTUME:
                this.hideCostumeToggle.value = false;
                this.awaken0CostumeToggle.value = false;
                this.awaken1CostumeToggle.value = false;
                break;
            case CostumeState.NONE:
                this.hideCostumeToggle.value = true;
                break;
            case CostumeState.AWAKEN_0:
                this.awaken0CostumeToggle.value = true;
                break;
            case CostumeState.AWAKEN_1:
                this.awaken1CostumeToggle.value = true;
                break;
            case CostumeState.AWAKEN_2:
                this.awaken2CostumeToggle.value = true;
                break;
        }

        // Example: proto.Awaken 1 with trans_level 0 shows the first awaken toggle and hides the
        // second; any trans_level above 0 shows both.
        this.awaken0CostumeToggle.gameObject.SetActive(
            this.currentCharInfo.proto.Awaken >= 1 || this.currentCharInfo.trans_level > 0);
        this.awaken1CostumeToggle.gameObject.SetActive(
            this.currentCharInfo.proto.Awaken >= 2 || this.currentCharInfo.trans_level > 0);

        // Named heroes get the third awaken toggle at any trans_level above 0, others only at
        // exactly 5.
        if (this.currentCharInfo.IS_NAMED == true)
        {
            this.awaken2CostumeToggle.gameObject.SetActive(this.currentCharInfo.trans_level > 0);
        }
        else
        {
            this.awaken2CostumeToggle.gameObject.SetActive(this.currentCharInfo.trans_level == 5);
        }
    }
	
	// 의상창 관련 OnClose.
	public void OnClose()
	{
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Drops every baseline, so the next Initialize per hero records a fresh one and CHANGE_COSTUME
	/// stays false until a new change.
	/// </summary>
	public void ClearCostume()
	{
		costumeChangeInfo2.Clear();
	}
	
	/// <summary>
	/// Derives the number with the same FACE rule as Initialize. An existing entry only gets
	/// changeCnum updated; a new entry takes _cnum as its baseline and the derived number as its
	/// change.
	/// </summary>
	void SetCostumeInfo(string _face, long _id, long _cnum)
	{
		long cnum = 0;
		if ( _face.Length > 7 )
		{
			cnum = long.Parse( _face.Substring(1,6) );
		}
		else
		{
			cnum = _cnum;
		}
		
		if ( costumeChangeInfo2.ContainsKey( _id ) )
		{
			costumeChangeInfo2[_id].changeCnum = cnum;
		}
		else
		{
			costumeChangeInfo2.Add( _id, new CostumeInfo( _cnum, cnum ) );
		}
	}
}
