/*
 * One ranking row. Initialize stores the ranker info, writes the leader vnum and cnum into the
 * slot's own CharacterInformation for the face, and fills the rank, tier sprite, name, level,
 * score, record and guild display. Update calls FaceUpdate each frame after Initialize to load the
 * face and guild mark once the loader can supply them.
 */
using UnityEngine;
using CSDataLibrary;

public class ArenaRankerSlot : MonoBehaviour
{
    protected ArenaOpponentInformation currentInfo = null;

    public UITexture Face = null;
    public UILabel rankLabel = null;
    public UISprite[] tierSprites = null;
    public UILabel rankerNameLabel = null;
    public UILabel rankerLevelLabel = null;
    public UILabel scoreLabel = null;
    public UILabel BattleRecord = null;

    public UILabel GuildName = null;
    public UITexture GuildMark = null;
    public GameObject NoGuildObj = null;

    protected string GuildMarkTextureName = null;

    protected CharacterInformation leaderCharInfo = new CharacterInformation();

    /// <summary>
    /// Returns 0 before Initialize instead of throwing.
    /// </summary>
    public long TARGET
    { get { return ( currentInfo != null ) ? currentInfo.nfguid : 0; } }

    public void Initialize(int rank, ArenaOpponentInformation rankerInfo )
    {
        currentInfo = rankerInfo;

        // The same CharacterInformation object is reused across calls; only the fields set here
        // change.
        leaderCharInfo.vnum = rankerInfo.leader_vnum;
        leaderCharInfo.level = 1;
        leaderCharInfo.star_rate = 1;
        leaderCharInfo.cnum = rankerInfo.leader_cnum;

        LoadFaceIcons loadManager = UtilFunctions.GetTextureLoader();
        loadManager.RequestHeroFace(leaderCharInfo.FACE);
        Face.mainTexture = loadManager.GetFace(leaderCharInfo.FACE);

        for( int i = 0 ; i < tierSprites.Length ; ++ i )
        {
            if( tierSprites[i] == null ) continue;
            // Tier values are one-based against the sprite array. A tier of numeric value 3 shows
            // only tierSprites[2], and a tier of 0 or past the array shows none.
            tierSprites[i].gameObject.SetActive( ( (int)rankerInfo.tier - 1 ) == i );
        }
        
        rankLabel.text = rank.ToString();

        rankerLevelLabel.text = "LV." + rankerInfo.level.ToString();
        rankerNameLabel.text = rankerInfo.name;

        scoreLabel.text = rankerInfo.score.ToString();

        ArenaOpponentInformation Info = rankerInfo as ArenaOpponentInformation;
        if( BattleRecord )
        {
            BattleRecord.text = string.Format( Localization.Get("Text_League_WinLose"), 
            Info.win, Info.lose, Info.draw );

            // The record is hidden when win, lose and draw are all zero.
            BattleRecord.gameObject.SetActive( ( Info.win != 0 ) || ( Info.draw != 0 ) || ( Info.lose != 0 ) );
        }

        if( NoGuildObj )
        {
            // A guildId of 0 shows NoGuildObj and hides the guild name.
            NoGuildObj.SetActive( ( Info.guildId == 0 ) );
        }

        if( GuildName )
        {
            if( Info.guildInfo != null )
            {
                GuildName.text = Info.guildInfo.name;
            }

            GuildName.gameObject.SetActive( ( Info.guildId != 0 ) );
        }

        if ( GuildMark )
        {
            GuildMarkTextureName = null;
            // The mark starts hidden with no name, so a reused row loses its old mark until
            // FaceUpdate loads the new one.
            GuildMark.gameObject.SetActive( false );

            if ( Info.guildInfo != null )
            {
                CGuildMarkData mark = GameDataTable.Instance().GetGuildMarkData( Info.guildInfo.emblem );

                if ( mark != null )
                {
                    GuildMarkTextureName = mark.EMBLEM_PATH;
                }
            }
        }
    }

    /// <summary>
    /// Retries the face while its texture is null. The guild mark is requested every frame while
    /// hidden and shown once a texture comes back, which stops the requests.
    /// </summary>
    private void FaceUpdate()
    {
        if ((leaderCharInfo != null) && (Face.mainTexture == null))
        {
            LoadFaceIcons loadManager = UtilFunctions.GetTextureLoader();
            Face.mainTexture = loadManager.GetFace(leaderCharInfo.FACE);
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
        if ( currentInfo != null )
        {
            FaceUpdate();
        }
    }
}
