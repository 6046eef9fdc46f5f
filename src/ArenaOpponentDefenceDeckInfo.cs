/*
 * Popup that shows an opponent's five-seat party and leader skill, opened and closed through
 * UILoadManager. One Initialize overload takes a target id, fetches either a friend-battle party
 * or an arena opponent party, and shows no user header. The other overload takes an
 * ArenaOpponentUserSlot, keeps it in battleSlot and also fills the level, name, score, face and
 * battle button from that slot. Both overloads run InitializeProcess, which fills heroSlots and
 * then StartUpdateLeaderSkillDisplay. InitializeUserInfo runs last and only when a leader face was
 * passed. A failed party fetch closes the popup.
 */
using UnityEngine;
using System.Collections;
using CSDataLibrary;
using System.Collections.Generic;

public class ArenaOpponentDefenceDeckInfo : MonoBehaviour
{
	public GameObject arenaDeckContainer;

	public HeroSlot[] heroSlots;

	public GameObject leaderSkillContainer;
	public UITexture leaderSkilIcon;
	public UILabel leaderSkillName;
	public UILabel leaderSkillDesc;

	public UILabel labelUserLv;
	public UILabel labelUserName;
	public UILabel labelScore;
	public UITexture texFace;

    public GameObject goBattleBtn;

    /// <summary>
    /// Set only by the slot overload; the id overload leaves any earlier value in place.
    /// </summary>
    public ArenaOpponentUserSlot battleSlot { get; private set; }

	public void Initialize( long targetNFID, bool friendMode = false )
	{
        // The battle button stays hidden unless InitializeUserInfo runs, which needs a non-null
        // leader face.
        if (goBattleBtn)
        {
            goBattleBtn.SetActive(false);
        }
        transform.localPosition = (Vector3.down * 20.0f);
        // The id path passes no user info, so the level label is hidden and never refilled.
        labelUserLv.gameObject.SetActive(false);
        UILoadManager.Instance().Open(gameObject, false);

		StartCoroutine( InitializeProcess( targetNFID, friendMode) );

	}

    public void Initialize(ArenaOpponentUserSlot _slot)
    {
        this.battleSlot = _slot;
        if (goBattleBtn)
        {
            goBattleBtn.SetActive(false);
        }
        transform.localPosition = Vector3.zero;
        UILoadManager.Instance().Open(gameObject, false);
        // The name, level and score passed on come from the slot's info. Because a leader face is
        // also passed, the user header gets filled when that face is non-null.
        ArenaOpponentInformation arenaInfo = _slot.ARENAINFO as ArenaOpponentInformation;
        StartCoroutine(InitializeProcess(_slot.TARGET, false, _slot.LEADER_FACE, arenaInfo.name, arenaInfo.level, arenaInfo.score));
    }

    /// <summary>
    /// The defaults mean the id overload passes leaderFace as null, which skips InitializeUserInfo.
    /// </summary>
    IEnumerator InitializeProcess(long targetNFID, bool friendMode = false, string leaderFace = null, string _name = null, int _lv = 0, int _score = 0)
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();
        Party opponentParty = null;
        Dictionary<long, CharacterInformation> characterInfos = null;

		arenaDeckContainer.SetActive( false );

		// friendMode picks the FRIEND_BATTLE party request; otherwise the arena opponent party is
		// fetched. Both callbacks write the same two locals that the code below reads.
		if(friendMode == true)
		{
			yield return StartCoroutine( UserDataManager.Instance().GetUserParty( targetNFID, PARTY_TYPE.FRIEND_BATTLE, 0,
			                                                                  ( Party party, Dictionary<long, CharacterInformation> chars) =>
			                                                                  { opponentParty = party; characterInfos = chars; } ) );
		}
		else
		{
			// 아레나 콜로세움
			yield return StartCoroutine( UserDataManager.Instance().GetArenaOpponentPartyInfo( targetNFID,
			                                                                              ( Party party, Dictionary<long, CharacterInformation> chars ) =>
			                                                                              { opponentParty = party; characterInfos = chars; } ) );

		}

        // On failure the deck container stays hidden, the loading indicator is removed and the
        // popup is closed.
        if( opponentParty == null )
        {
			loading.SendMessage( "SetDestroy" );
            UILoadManager.Instance().Close(gameObject);
            yield break;
        }

		arenaDeckContainer.SetActive(true);

        // The five party fields are laid out in seat order to match heroSlots, so heroSlots needs
        // at least five entries; an id of 0 marks an empty seat.
        long[] opponentSlots = new long[] { opponentParty.slot0, opponentParty.slot1, opponentParty.slot2, opponentParty.slot3, opponentParty.slot4 };

        HeroSlot leaderSlot = null;
        for (int i = 0; i < opponentSlots.Length; ++i)
        {
            if (opponentSlots[i] == 0)
            {
                // The null is cast so that the call resolves to the FriendInformation overload;
                // the seat is then disabled.
                heroSlots[i].Initialize((FriendInformation)null);
                heroSlots[i].SetDisable(true);
            }
            else
            {
                heroSlots[i].SetDisable(false);
                // characterInfos must hold every non-zero seat id, or the dictionary lookup throws
                // KeyNotFoundException.
                heroSlots[i].Initialize(characterInfos[opponentSlots[i]]);

                // leader is a seat index, not a character id. For example, a leader value of 2
                // marks the third seat, and only if that seat is filled.
                if (opponentParty.leader == i)
                {
                    heroSlots[i].SetLeader(true);
                    leaderSlot = heroSlots[i];
                }
                else
                {
                    heroSlots[i].SetLeader(false);
                }
            }
        }

        // Hidden while its labels change; StartUpdateLeaderSkillDisplay shows it again at its end.
        leaderSkillContainer.SetActive( false );
		// If no filled seat matches the leader index, leaderSlot stays null and the display shows
		// no leader skill.
		yield return StartCoroutine( StartUpdateLeaderSkillDisplay( leaderSlot ) );

        if (leaderFace != null)
        {
            yield return StartCoroutine(InitializeUserInfo(leaderFace, _name, _lv, _score));
        }
		// Only the loading indicator is removed here; the popup stays open until OnClose runs.
		loading.SendMessage( "SetDestroy" );

		yield return null;
	}

    IEnumerator InitializeUserInfo(string leaderFace, string _name, int _lv, int _score)
    {
        labelUserLv.gameObject.SetActive(true);
        // A level of 12, for example, reads "LV. 12".
        labelUserLv.text = string.Format("LV. {0}", _lv);
        labelUserName.text = _name;
        labelScore.text = _score.ToString();

        LoadFaceIcons loader = UtilFunctions.GetTextureLoader();
        texFace.mainTexture = loader.GetFace(leaderFace);

        if (goBattleBtn)
        {
            goBattleBtn.SetActive(true);
        }
        yield return null;
    }

	IEnumerator StartUpdateLeaderSkillDisplay( HeroSlot leader )
	{
		// With no leader seat there is no character and so no skill lookup.
		CharacterInformation CI = leader != null ? leader.GetCharacterInformation() : null;

		GameDataTable.CSkillDesc skillDesc = null;
		if( CI != null )
		{
			skillDesc = GameDataTable.Instance().GetLeaderSkill( CI.vnum );
		}

		string skillNameStr = string.Empty;
		string skillDescStr = string.Empty;

		// With no skill, the icon falls back to Skill/riddle, the name stays empty and the
		// description uses the no-leader-skill text.
		string skillDescIconPath = "riddle";
		if( skillDesc == null )
		{
			skillDescStr = Localization.Get( "Text_Party_NoLeaderSkill" );
		}
		else
		{
			skillNameStr = skillDesc.GetSkillName();
			// The description is built for the leader's leader_level, so the same skill reads
			// differently at different leader levels.
			skillDescStr = skillDesc.GetSkillDesc( leader.GetCharacterInformation().leader_level, true );
			skillDescIconPath = skillDesc.IconPath;
		}

		leaderSkilIcon.mainTexture = null;
		leaderSkillName.text = skillNameStr;
		leaderSkillDesc.text = skillDescStr;

		leaderSkilIcon.mainTexture = AssetBundleManager.Instance().GetIcon( "Skill/" + skillDescIconPath );
		leaderSkilIcon.mainTexture = AssetBundleManager.Instance().GetIcon( "Skill/" + skillDescIconPath );

		leaderSkillContainer.SetActive( true );

		yield return null;
	}

    public void OnClose()
    {
        UILoadManager.Instance().Close(gameObject);
    }
}
