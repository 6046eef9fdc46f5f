/*
 * Fills one dungeon list entry from a WorldDungeonRewardData. It finds the strongest monster
 * across the stage's waves and shows that monster's face, level, job, property and star markers,
 * then sets the title, floor and difficulty text. It also marks the entry locked or cleared from
 * the player's stage info. GetBestMob reads zone, wave and monster tables from GameDataTable, and
 * Initialize returns early when it finds no monster. The face is requested in Initialize and
 * filled in by Update, which asks the loader every frame while the texture is still null.
 */
using UnityEngine;
using System.Collections.Generic;
using CSCommonlib;

public class DungeonListBaseSlot : MonoBehaviour
{
    public WORLD_TYPE dungeonType;
    public WorldDungeonRewardData dungeonData;

    public UILabel dungeonTitle;
    public UILabel titleShadow;
    public UILabel difficultyTitle;
    public UILabel difficulty;
    public UILabel floor;

    public GameObject disable;
    public GameObject clear;
    public GameObject lockBtn;

    public UISprite star;
    public UISprite awakenStar;
    public UISprite awakenTwoLevelStar;

    public UISprite typeMelee;
    public UISprite typeHealer;
    public UISprite typeRange;
    public UISprite typeSupport;
    public UISprite typeTanker;

    public UISprite attrFire;
    public UISprite attrWater;
    public UISprite attrForest;
    public UISprite attrLight;
    public UISprite attrDark;

    public UITexture face;
    /// <summary>
    /// Stored by Initialize so that UpdateFaces can fetch the texture for the current monster.
    /// </summary>
    public string face_path;
    public UILabel face_level;

    public void Initialize(WorldDungeonRewardData dungeon)
    {
        dungeonData = dungeon;

        string worldName = GameDataTable.Instance().GetStageName(dungeon.world, dungeon.act, dungeon.stage, dungeon.difficulty);
        if (string.IsNullOrEmpty(worldName))
        {
            // A missing stage name falls back to a generic unknown-name key.
            worldName = "Text_Guerilla_Unknown_StageName";
        }
        dungeonTitle.text = Localization.Get(worldName);
        titleShadow.text = dungeonTitle.text;

        // Indexed by stage minus one, so stage 1 shows Easy and stage 10 shows Boss.
        string[] difficultyName = { "Easy", "Normal", "Hard", "Hell", "Penance", "Cry", "Inferno", "Intimate", "Eternity", "Boss" };

        // 스테이지의 최고 레벨 몬스터를 찾아온다.
        CharacterStatInfo bestMob = GetBestMob(dungeon);

        // After this early return, the title is already set, but the floor, difficulty, face,
        // markers and lock state keep whatever they showed before.
        if (bestMob == null)
        {
            Debug.LogError( "Dungeon Wave Mob Not Find!!");
            return;            
        }

        // The floor shows the stage number for PROP and ADVENT dungeons, and for WORLD only on
        // HELL difficulty.
        if(dungeon.world == WORLD_TYPE.PROP || dungeon.world == WORLD_TYPE.ADVENT)
        {
            if(floor != null)
            {
                floor.text = dungeon.stage.ToString();
            }
        }

        if(dungeon.world == WORLD_TYPE.WORLD && dungeon.difficulty == DUNGEON_DIFFICULTY.HELL)
        {
            if (floor != null)
            {
                floor.text = dungeon.stage.ToString();
            }
        }

        // A stage beyond the ten names leaves the difficulty label unchanged; for example, stage
        // 11 gives index 10, which fails the length check.
        if (difficultyName.Length > (dungeon.stage-1))
        {
            difficulty.text = "["+Localization.Get("Text_PropDungeon_" + difficultyName[dungeon.stage-1])+"]";
        }

        if (difficultyTitle != null)
        {
            string[] propertyName = { "Fire", "Water", "Forest", "Light", "Dark" };
            // ADVENT takes the property label from the best monster's property. WORLD hides both
            // difficulty labels, and every other world picks the label by act number, so act 2
            // shows Water.
            if (dungeon.world == WORLD_TYPE.ADVENT)
            {
                int monster_attr_type = 0;
                // Any property not listed keeps the default of 0, which maps to Fire.
                if (bestMob != null)
                {
                    if (bestMob.Type == CSDataLibrary.PROPERTY_TYPE.Fire )
                        monster_attr_type = 0;
                    else if (bestMob.Type == CSDataLibrary.PROPERTY_TYPE.Water)
                        monster_attr_type = 1;
                    else if (bestMob.Type == CSDataLibrary.PROPERTY_TYPE.Forest)
                        monster_attr_type = 2;
                    else if (bestMob.Type == CSDataLibrary.PROPERTY_TYPE.Light)
                        monster_attr_type = 3;
                    else if (bestMob.Type == CSDataLibrary.PROPERTY_TYPE.Dark)
                        monster_attr_type = 4;
                }
                difficultyTitle.text = Localization.Get("Text_GuerillaCondition_PROP_" + propertyName[monster_attr_type]);
            }
            else if (dungeon.world == WORLD_TYPE.WORLD)
            {
                difficultyTitle.gameObject.SetActive(false);
                difficulty.gameObject.SetActive(false);
            }
            else
            {
                difficultyTitle.text = Localization.Get("Text_GuerillaCondition_PROP_" + propertyName[dungeon.act-1]);
            }
        }

        LoadFaceIcons textureLoader = UtilFunctions.GetTextureLoader();
        face_path = bestMob.face_path;
        // Clearing the texture makes Update fetch the face for the new path.
        face.mainTexture = null;
        textureLoader.RequestHeroFace(bestMob.face_path);

        face_level.text = "LV." + bestMob.LEVEL;

        Resetmarkers();

        ResetTypeMarker(bestMob.Job);
        ResetPropertyMarker(bestMob.Type);
        // Adding 12 puts every non-negative star rate in SetStarMarker's highest band; for
        // example, STAR_RATE 3 gives 15 and a width of (15 - 12) * 16 = 48.
        SetStarMarker(bestMob.STAR_RATE + 12);

        // A missing stage record is treated as a stage that is not yet open.
        StageInfo info = UserDataManager.Instance().GetStageInfo(dungeon.world, dungeon.act, dungeon.stage, dungeon.difficulty);

        // disable and lockBtn are reset first, so a reused slot does not keep an earlier lock.
        disable.SetActive(false);
        lockBtn.SetActive(false);
        if (info == null)
        {
            disable.SetActive(true);
            clear.SetActive(false);
            lockBtn.SetActive(true);
            // A locked stage is also marked in the stored data by setting act to 0.
            dungeonData.act = 0; // Act set 0
        }
        else
        {
            if (info.clear)
            {
                clear.SetActive(true);
            }
            else
            {
                disable.SetActive(false);
                clear.SetActive(false);
                lockBtn.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Hides every job, property and star marker, so the calls that follow leave at most one of
    /// each kind visible.
    /// </summary>
    private void Resetmarkers()
    {
        if (typeMelee != null) typeMelee.gameObject.SetActive(false);
        if (typeHealer != null) typeHealer.gameObject.SetActive(false);
        if (typeRange != null) typeRange.gameObject.SetActive(false);
        if (typeSupport != null) typeSupport.gameObject.SetActive(false);
        if (typeTanker != null) typeTanker.gameObject.SetActive(false);

        if (attrDark != null) attrDark.gameObject.SetActive(false);
        if (attrFire != null) attrFire.gameObject.SetActive(false);
        if (attrForest != null) attrForest.gameObject.SetActive(false);
        if (attrLight != null) attrLight.gameObject.SetActive(false);
        if (attrWater != null) attrWater.gameObject.SetActive(false);

        if (star != null) star.gameObject.SetActive(false);
        if (awakenStar != null) awakenStar.gameObject.SetActive(false);
        if (awakenTwoLevelStar != null) awakenTwoLevelStar.gameObject.SetActive(false);
    }

    private void ResetTypeMarker(CSDataLibrary.JOB_TYPE type)
    {
        switch (type)
        {
            case CSDataLibrary.JOB_TYPE.Melee:
                if (typeMelee != null) typeMelee.gameObject.SetActive(true);
                break;

            case CSDataLibrary.JOB_TYPE.Healer:
                if (typeHealer != null) typeHealer.gameObject.SetActive(true);
                break;

            case CSDataLibrary.JOB_TYPE.Ranged:
                if (typeRange != null) typeRange.gameObject.SetActive(true);
                break;

            case CSDataLibrary.JOB_TYPE.Support:
                if (typeSupport != null) typeSupport.gameObject.SetActive(true);
                break;

            case CSDataLibrary.JOB_TYPE.Tanker:
                if (typeTanker != null) typeTanker.gameObject.SetActive(true);
                break;
        }
    }

    private void ResetPropertyMarker(CSDataLibrary.PROPERTY_TYPE type)
    {
        switch (type)
        {
            case CSDataLibrary.PROPERTY_TYPE.Dark:
                if (attrDark != null) attrDark.gameObject.SetActive(true);
                break;

            case CSDataLibrary.PROPERTY_TYPE.Fire:
                if (attrFire != null) attrFire.gameObject.SetActive(true);
                break;

            case CSDataLibrary.PROPERTY_TYPE.Forest:
                if (attrForest != null) attrForest.gameObject.SetActive(true);
                break;

            case CSDataLibrary.PROPERTY_TYPE.Light:
                if (attrLight != null) attrLight.gameObject.SetActive(true);
                break;

            case CSDataLibrary.PROPERTY_TYPE.Water:
                if (attrWater != null) attrWater.gameObject.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Each band uses its own sprite at 16 pixels of width per star: 1 to 6 on star, 7 to 12 on
    /// awakenStar, and above 12 on awakenTwoLevelStar. For example, 9 gives awakenStar a width of
    /// 48.
    /// </summary>
    public void SetStarMarker(int Star)
    {
        if (Star <= 6)
        {
            if (star == null)
            {
                return;
            }
            star.gameObject.SetActive(true);
            star.width = Star * 16;
        }
        else if (Star > 6 && Star <= 12)
        {
            if (awakenStar == null)
            {
                return;
            }
            awakenStar.gameObject.SetActive(true);
            awakenStar.width = (Star - 6) * 16;
        }
        else if (Star > 12)
        {
            if (awakenTwoLevelStar == null)
            {
                return;
            }
            awakenTwoLevelStar.gameObject.SetActive(true);
            awakenTwoLevelStar.width = (Star - 12) * 16;
        }
    }

	/// <summary>
	/// Returns the stat info of the strongest monster in the stage. It returns null when there are
	/// no zones, no wave data, no monsters, or no stat info for the chosen monster.
	/// </summary>
	public CharacterStatInfo GetBestMob(WorldDungeonRewardData rewardData)
	{
		SMonsterInfo bestMob			= null;
		int zoneCount = GameDataTable.Instance().GetZoneCount(rewardData.world, rewardData.act, rewardData.stage, rewardData.difficulty);

		if (zoneCount == 0)
		{
			return null;
		}

		// The zone count obtained above is passed straight into the wave lookup.
		SWaveInfo[] waveInfos = GameDataTable.Instance().GetWaveData(rewardData.world, rewardData.act, rewardData.stage, zoneCount, rewardData.difficulty);
		if( waveInfos == null )
		{
			Debug.LogWarning( "[SWaveInfo Null : "
				+rewardData.world.ToString()+"_"
				+rewardData.act.ToString()+"_"
				+rewardData.stage.ToString()+"_"
				+zoneCount.ToString()+"_"
				+rewardData.difficulty.ToString()
			);
			return null;
		}


		foreach (SWaveInfo wave in waveInfos)
		{
			List<SMonsterInfo> infos = GameDataTable.Instance().GetMonsterInfos(wave.waveNo);
			if( infos == null || infos.Count == 0 )
			{
				continue;
			}

			// A higher monsterType always wins. On equal monsterType the higher Level wins, and on
			// a full tie the first monster seen is kept; for example, type 2 level 10 beats type 1
			// level 50.
			foreach (SMonsterInfo monster in infos)
			{
				if( bestMob == null )
				{
					bestMob = monster;
				}
				else
				if( monster.monsterType > bestMob.monsterType )
				{
					bestMob = monster;
				}
				else
				if( monster.monsterType < bestMob.monsterType )
				{
					continue;
				}
				else
				if( monster.Level > bestMob.Level )
				{
					bestMob = monster;
				}
			}
		}

		if( bestMob == null )
		{
			return null;
		}

		// Stat info is requested at the chosen monster's own level.
		CharacterStatInfo bestMonsterInfo = GameDataTable.Instance().GetCharacterInfo(0, bestMob.No, bestMob.Level, false);

		if( bestMonsterInfo == null )
		{
			// A missing entry is reported in a message box, but null is still returned, and
			// Initialize then treats that as finding no monster.
			MessageBox.ShowOk("Not found hero's vnum = "+bestMob.No, (x) => { }, null, 10000, true);
		}

		return bestMonsterInfo;
	}

    void UpdateFaces()
    {
        LoadFaceIcons texture_loader = UtilFunctions.GetTextureLoader();
        // Keeps asking the loader until it returns a texture; while GetFace returns null, this
        // runs again on the next frame.
        if (face.mainTexture == null )
        {
            Texture tex = texture_loader.GetFace(face_path);
            face.mainTexture = tex;
        }
    }

    void Update()
    {
        UpdateFaces();
    }

}
