/*
 * Shows another user's world boss parties in a read-only six-slot view. Initialize empties the
 * slots and starts InitProcess. InitProcess fetches the parties and a character dictionary for the
 * given boss, user id and week, pads the list to three, then draws party 1. Toggles named "1" to
 * "3" choose which party RefreshSlots draws. RefreshSlots maps each party slot id to a character
 * through characterDic and shows the leader's skill. IsDataInit blocks refreshes until the data
 * has arrived and is cleared by OnClose.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

public class WorldBossUserDeckScript : MonoBehaviour
{
    //파티 선택
    public UIToggle[]   Toggles;
    /// <summary>
    /// Must hold exactly six slots. Otherwise RefreshSlots logs an error and draws nothing.
    /// </summary>
    public HeroSlot[]   Slots;
    public GameObject   leaderContainer;    // 리더스킬 표시하기 위한 컨테이너
    public UITexture    leaderSkillIcon;
    public UILabel      leaderSkillName;
    public UILabel      leaderSkillDesc;

    // 내부 참조용 
    // 지난주, 이번주 랭킹 구분
    protected bool PrevRank;
    protected WorldBossInfo BossInfo;
    /// <summary>
    /// Set only after the party data is loaded, so toggle changes before then do nothing.
    /// </summary>
    protected bool IsDataInit;

    /// <summary>
    /// bPrev selects last week's ranking data instead of this week's. NFGUID is passed straight to
    /// the party request.
    /// </summary>
    public void Initialize(long NFGUID, bool bPrev, WorldBossInfo info)
    {
        for (int i = 0; i < Slots.Length; ++i)
        {
            Slots[i].SetEmpty();
        }
        PrevRank = bPrev;
        BossInfo = info;
        StartCoroutine(InitProcess(NFGUID));
    }

    protected List<Party> partyList = new List<Party>();
    /// <summary>
    /// Maps the character ids stored in the party slots to their details. The request callback
    /// replaces this instance.
    /// </summary>
    protected Dictionary<long, CharacterInformation> characterDic = new Dictionary<long,CharacterInformation>();

    private IEnumerator InitProcess(long opponentNFGUID)
    {
        // 로딩 알림
        GameObject loading = UtilFunctions.GetLoadingProgress(0);
        partyList.Clear();
        characterDic.Clear();

        Party[] Parties = null;


		yield return StartCoroutine(UserDataManager.Instance().GetWorldBossPartyInfo(
			BossInfo.boss_id, opponentNFGUID, PrevRank, (Party[] PartyArr, Dictionary<long, CharacterInformation> dic) => {
				Parties = PartyArr;
				characterDic = dic;
			}
		));

        if (Parties != null)
            partyList.AddRange(Parties.OfType<Party>().ToList<Party>());

        // Pads the list to three, so a toggle index of 1 to 3 always finds a party. For example,
        // one fetched party gets two empty ones added.
        if (partyList.Count != 3)
        {
            int Cnt = 3 - partyList.Count;

            for (int i = 0; i < Cnt; ++i)
            {
                Party newP = new Party();
                partyList.Add(newP);
            }
        }

        // 로딩 알림 파괴
        loading.SendMessage("SetDestroy");
        IsDataInit = true;
        yield return StartCoroutine(RefreshSlots(1));

        yield return null;
    }

    private IEnumerator RefreshSlots(int indx)
    {
        if (Slots.Length != 6)
        {
            Debug.LogError("Party Slot short");
            yield break;
        }

        if (!IsDataInit)
        {
            yield break;
        }



        GameObject loading = UtilFunctions.GetLoadingProgress(0);

        // Toggle names are 1-based, so "2" selects partyList[1].
        int nIndx = indx - 1;

        Party party = partyList[nIndx];

        for(int i = 0; i < Slots.Length; i++)
        {
            CharacterInformation info = GetSelectCharInfo(i, party);

            if (info == null)
            {
                Slots[i].SetEmpty();
            }
            else
            {
                Slots[i].Initialize_OtherUserHero(info);
            }
        }

        // A leader of -1 means no leader. Any other value is used as the index of the leader's
        // slot.
        if(party.leader != -1)
        {  
          Slots[party.leader].SetLeader(true);
          yield return StartCoroutine(StartUpdateLeaderSkillDisplay(Slots[party.leader]));
        }
        else
        {
            // 리더가 없는 경우
            yield return StartCoroutine(StartUpdateLeaderSkillDisplay(null));
        }

        loading.SendMessage("SetDestroy");
     
        yield return null;
    }

    private IEnumerator StartUpdateLeaderSkillDisplay(HeroSlot leader)
    {
        if(leader == null)
        {
            leaderSkillIcon.mainTexture = null;
            leaderSkillName.text = string.Empty;
            leaderSkillDesc.text = string.Empty;
            yield break;
        }

        CharacterInformation CI = leader.GetCharacterInformation();
        GameDataTable.CSkillDesc skillDesc = null;

        if (CI != null)
        {
            skillDesc = GameDataTable.Instance().GetLeaderSkill(CI.vnum);
        }

        string skillNameStr = string.Empty;
        string skillDescStr = string.Empty;
        // The default icon path is used when the leader has no skill entry.
        string skillDescIconPath = "riddle";

        if (skillDesc == null)
        {  // 스킬 설명이 없으면
            skillDescStr = Localization.Get("Text_Party_NoLeaderSkill");
        }
        else
        {
            skillNameStr = skillDesc.GetSkillName();
            skillDescStr = skillDesc.GetSkillDesc(leader.GetCharacterInformation().leader_level, true);
            skillDescIconPath = skillDesc.IconPath;
        }

        leaderSkillIcon.mainTexture = null;
        leaderSkillName.text = skillNameStr;
        leaderSkillDesc.text = skillDescStr;
        leaderSkillIcon.mainTexture = AssetBundleManager.Instance().GetIcon("Skill/" + skillDescIconPath);

        leaderContainer.SetActive(true);
    }

    protected CharacterInformation GetSelectCharInfo(int SlotIdx ,Party party)
    {
        switch (SlotIdx)
        {
            case 0:
                // Ids missing from the dictionary leave that slot empty.
                if (characterDic.ContainsKey(party.slot0))
                {
                    return characterDic[party.slot0];
                }
                break;
            case 1:
                if (characterDic.ContainsKey(party.slot1))
                {
                    return characterDic[party.slot1];
                }
                break;
            case 2:
                if (characterDic.ContainsKey(party.slot2))
                {
                    return characterDic[party.slot2];
                }
                break;
            case 3:
                if (characterDic.ContainsKey(party.slot3))
                {
                    return characterDic[party.slot3];
                }
                break;
            case 4:
                if (characterDic.ContainsKey(party.slot4))
                {
                    return characterDic[party.slot4];
                }
                break;
            case 5:
                if (characterDic.ContainsKey(party.slot5))
                {
                    return characterDic[party.slot5];
                }
                break;
        }

        return null;
    }

    public void OnToggle(UIToggle toggle)
    {
        if (toggle.value)
        {
            // The toggle's name must parse as an integer from 1 to 3. Only the toggle being
            // switched on triggers a refresh.
            int indx = int.Parse(toggle.name);
            StartCoroutine(RefreshSlots(indx));
        }
    }

    public void OnClose()
    {
        IsDataInit = false;
        // Resets to the first toggle so the panel shows party 1 the next time it opens.
        if(Toggles[0].value == false)
        {
            Toggles[0].value = true;
        }
        this.gameObject.SetActive(false);
    }
}
