/*
 * One opponent row in the arena lists. Initialize stores the opponent info and builds a leader
 * CharacterInformation from the leader vnum and cnum, which is used to resolve the face. It then
 * fills the labels and guild display and toggles the battle buttons by battle status. Update calls
 * FaceUpdate every frame after Initialize, so the face and guild mark textures appear once the
 * loader can supply them. The uppercase properties expose the stored info to other scripts such as
 * the deck info popup.
 */
using UnityEngine;
using CSDataLibrary;

public class ArenaOpponentUserSlot : MonoBehaviour
{
    /// <summary>
    /// Stays null until Initialize runs; Update does nothing before then, and TARGET,
    /// BATTLE_TARGET, REVENGE_FINISHED and ARENAINFO read through it without checks.
    /// </summary>
    protected ArenaOpponentInformation currentInfo = null;

    public UITexture Face = null;
    public UILabel LevelLabel = null;
    public UILabel NameLabel = null;

    public UILabel Score = null;
    public UILabel BattleRecord = null;

    public UITexture GuildMark = null;
    public UILabel GuildName = null;
    public GameObject NoGuildObj = null;

    public GameObject Battle = null;
    public GameObject BattleComplete = null;
    public GameObject BattleAgain = null;

    public GameObject Visit = null;
    public GameObject VisitComplete = null;

    public GameObject BattleStats = null;

	public GameObject DrawObj = null;

    public UserInfoPopup InfoPopup = null;

    protected bool bRevenge = false;

    /// <summary>
    /// Set by Initialize only when the guild emblem resolves to mark data; FaceUpdate loads the
    /// mark while this is non-empty.
    /// </summary>
    protected string GuildMarkTextureName = null;

    protected CharacterInformation leaderCharInfo = new CharacterInformation();

    public long TARGET
    { get { return currentInfo.nfguid; } }

    public virtual long BATTLE_TARGET
    { get { return currentInfo.battle_id; } }

    public bool REVENGE_FINISHED
    { get { return (currentInfo.status == ARENA_BATTLE_STATUS.REVENGE_FINISH ); } }

    public string LEADER_FACE
    { get { return leaderCharInfo.FACE; } }

    public ArenaOpponentInformation ARENAINFO
    { get { return currentInfo; } }

    public virtual void Initialize(ArenaOpponentInformation info )
    {
        currentInfo = info;

        leaderCharInfo = new CharacterInformation();
        leaderCharInfo.vnum = info.leader_vnum;
        leaderCharInfo.level = 1;
        leaderCharInfo.star_rate = 1;
        leaderCharInfo.cnum = info.leader_cnum;
        // A cnum of 0 means no costume, so the costume is hidden.
        leaderCharInfo.bHideCostume = ( info.leader_cnum == 0);

        LoadFaceIcons loadManager = UtilFunctions.GetTextureLoader();
        // If the texture is still null after this, FaceUpdate retries every frame until the loader
        // returns one.
        loadManager.RequestHeroFace( leaderCharInfo.FACE );
        Face.mainTexture = loadManager.GetFace( leaderCharInfo.FACE );

        LevelLabel.text = string.Format("LV.{0}", info.level);
        NameLabel.text = info.name;

        Score.text = info.score.ToString();

        if( BattleRecord )
        {
            BattleRecord.text = string.Format( Localization.Get("Text_League_WinLose"),
                info.win, info.lose, info.draw );

            // The record is hidden when win, lose and draw are all zero.
            BattleRecord.gameObject.SetActive( ( info.win != 0 ) || ( info.draw != 0 ) || ( info.lose != 0 ) );
        }

        if( NoGuildObj )
        {
            // A guildId of 0 means no guild: NoGuildObj is shown and GuildName is hidden.
            NoGuildObj.SetActive( ( info.guildId == 0 ) );
        }

        if( GuildName ) 
        {
            // With a non-zero guildId but no guildInfo, the label keeps whatever text it had
            // before.
            if( info.guildInfo != null )
            {
                GuildName.text = info.guildInfo.name;
            }

            GuildName.gameObject.SetActive( ( info.guildId != 0 ) );
        }

        if ( GuildMark )
        {
            GuildMarkTextureName = null;
            // The mark starts hidden and its name cleared, so a reused slot drops its old mark;
            // FaceUpdate shows it once the texture loads.
            GuildMark.gameObject.SetActive( false );

            if ( info.guildInfo != null )
            {
                CGuildMarkData mark = GameDataTable.Instance().GetGuildMarkData( info.guildInfo.emblem );

                if ( mark != null )
                {
                    GuildMarkTextureName = mark.EMBLEM_PATH;
                }
            }
        }

        if( Battle )
        {
            // Exactly one of Battle (NONE), BattleAgain (LOSE or DRAW) and BattleComplete (WIN) is
            // shown, or none for any other status.
            Battle.SetActive( info.status == ARENA_BATTLE_STATUS.NONE);
        }

        if( BattleAgain )
        {
            BattleAgain.SetActive( ( info.status == ARENA_BATTLE_STATUS.LOSE ) || ( info.status == ARENA_BATTLE_STATUS.DRAW ) );
        }

        if( BattleComplete )
        {
            BattleComplete.SetActive( info.status == ARENA_BATTLE_STATUS.WIN);
        }
 
        if( DrawObj )
        {
            DrawObj.SetActive( info.status == ARENA_BATTLE_STATUS.DRAW);
        }
 
        if( Visit )
        {
            // Visit is derived from the activeSelf values set just above, so it must come after
            // them. Battle is read without a null check, so Visit requires Battle to be assigned.
            Visit.SetActive( Battle.activeSelf || ( BattleAgain && BattleAgain.activeSelf ) );
        }

        if( VisitComplete )
        {
            VisitComplete.SetActive( false);
        }

        if( BattleStats != null )
        {
            // BattleStats follows BattleComplete, so it is shown only for WIN, and BattleComplete
            // must be assigned whenever BattleStats is.
            BattleStats.SetActive( BattleComplete.activeSelf );
        }
    }

    /// <summary>
    /// The guild mark is requested again on every frame while it stays hidden. Showing it once a
    /// texture arrives is what ends those requests.
    /// </summary>
    private void FaceUpdate()
    {
        if( ( leaderCharInfo != null ) && ( Face.mainTexture == null ) )
        {
            LoadFaceIcons loadManager = UtilFunctions.GetTextureLoader();
            Face.mainTexture = loadManager.GetFace( leaderCharInfo.FACE );
        }

        if ( !string.IsNullOrEmpty( GuildMarkTextureName ) )
        {
            if ( ( GuildMark != null ) && ( GuildMark.gameObject.activeSelf == false ) )
            {
                LoadFaceIcons loadManager = UtilFunctions.GetTextureLoader();
                loadManager.RequestIcon( GuildMarkTextureName );
                GuildMark.mainTexture = loadManager.GetIcon( GuildMarkTextureName );

                if ( GuildMark.mainTexture != null )
                {
                    GuildMark.gameObject.SetActive( true );
                }
            }
        }
    }

	void Update()
	{
        if( currentInfo != null )
        {
            FaceUpdate();
		}
	}

	public void OnUserInfo()
	{
        // The guild name passed is null when the opponent has no guildInfo.
        if( InfoPopup && currentInfo != null && leaderCharInfo != null )
        {
            InfoPopup.Initialize( currentInfo.name, leaderCharInfo.FACE, currentInfo.level, currentInfo.nfguid, ( ( currentInfo.guildInfo != null ) ? currentInfo.guildInfo.name : null ) );
        }
	}
}
