/*
 * Drives one act's map: on Initialize it decides from the player's stage records whether the act
 * is open, which rails and cursor show, and how a closed act is greyed and labelled. It then
 * registers touch targets with the parent grid's touch script, either one per rail or a single
 * hell icon on HELL difficulty. The grid later calls SetRailAlpha while scrolling and plays or
 * stops the effects as the current act changes. A touch comes back through OpenStageFromTouch.
 */
using UnityEngine;

/// <remarks>
/// 이 스크립트는 월드 맵의 각 Act별 맵을 제어합니다.
/// </remarks>
public class WorldMapRailContainer : MonoBehaviour
{
	public GameObject railContainerObject;
	public GameObject[] rails;
	public GameObject closed_object;
	public GameObject cursor;

  public GameObject bossIconObject;
	public GameObject hellIconObject;

  public ParticleTerminator hellIconEffect;
	public ParticleTerminator LandEffect;

	/// <summary>
	/// True when the player has no record for stage 1 of this act at the given difficulty.
	/// </summary>
	protected bool bClosed = false;
	protected int Act = 0;
	public Color bgColor = Color.white;
	public Color MapColor = Color.white;

	public Color hellColor = Color.white;
	public Color hellMapColor = Color.gray;

	/// <summary>
	/// Difficulty from the last Initialize; it picks the normal or hell effect in PlayLandEffect
	/// and StopLandEffect.
	/// </summary>
	protected DUNGEON_DIFFICULTY currentDifficult;

	public bool CLOSED {
		get { return this.bClosed; }
	}

  public int ACT
  {
    get
    {
        return Act;
    }
  }

  /// <summary>
  /// Must be called before the other methods, because it sets Act and currentDifficult, which they
  /// read.
  /// </summary>
  public void Initialize(int act, DUNGEON_DIFFICULTY difficult)
  {
		currentDifficult = difficult;

    WorldMapScript worldMap = UtilFunctions.GetWorldMapScript();
    WorldInfoScript worldInfo = worldMap.GetWorldInfo();
    this.Act = act;

    StageInfo stage = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, this.Act, 1, worldInfo.DIFFICULT);

    bClosed = false;

    if (stage != null)
    {
      // Rail i stands for stage i + 1. The cursor is reparented to each shown rail in turn, so it
      // ends on the highest-indexed rail that has a record.
      for (int i = 0; i < rails.Length; i++)
      {
        StageInfo s = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, this.Act, i + 1, worldInfo.DIFFICULT);

        if (s != null)
        {
          this.rails[i].SetActive(true);

          if (this.cursor != null)
          {
            this.cursor.SetActive(true);
            this.cursor.transform.parent = this.rails[i].transform;
            this.cursor.transform.localPosition = new Vector3(0f, 0f, 0f);
          }
        }
        else
        {
          this.rails[i].SetActive(false);
        }
      }
    }
    else
    {
      this.bClosed = true;
      for (int i = 0; i < rails.Length; i++)
      {
        this.rails[i].SetActive(false);
      }

      if (this.cursor != null)
        this.cursor.SetActive(false);
    }

    // Once stage 8 of this act is cleared, the cursor is hidden.
    StageInfo finalBossInfo = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, this.Act, 8, worldInfo.DIFFICULT);
    if (finalBossInfo != null && finalBossInfo.clear == true)
    {
      if(this.cursor)
        this.cursor.SetActive(false);
    }

    MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
    if (meshRenderer != null && meshRenderer.material != null)
    {
        // The shader gray value is 1 for a closed act and 0 for an open one.
        meshRenderer.material.SetFloat("_GrayValue", this.bClosed ? 1f : 0f);

		if (closed_object != null)
		{
			closed_object.SetActive(bClosed);

			if (bClosed)
			{
				const string ConditionLableKey = "ConditionLabel";
				bool bBlockClosedMessage = false;
				int blockAct = this.Act - 1;
				DUNGEON_DIFFICULTY otherDifficulty = worldInfo.DIFFICULT;

				// A nonzero open key points at the stage whose clear unlocks this act, and its act
				// and difficulty fill the condition text. Key 0 switches to the scheduled-updates
				// text.
				int openKey = GameDataTable.Instance().GetStageOpendKey(WORLD_TYPE.DUNGEON, this.Act, 1, worldInfo.DIFFICULT);
				if (openKey != 0)
				{
					var clearInfo = GameDataTable.Instance().GetWorldDungeonInfo(openKey);
					blockAct = clearInfo.act;
					otherDifficulty = clearInfo.difficulty;
				}
				else
				{
					bBlockClosedMessage = true;
				}

				string meshText = string.Empty;
				if (!bBlockClosedMessage)
				{
					string actName = Localization.Get("Text_StageName_Act_" + blockAct.ToString());
					string difficulty = Localization.Get("Text_Difficulty_" + otherDifficulty.ToString());
					meshText = string.Format(Localization.Get("Text_DungeonClearCondition"), difficulty, actName);
				}
				else
				{
					meshText = string.Format(Localization.Get("Text_ScheduledUpdates"));
				}

				// Every TextMesh on the ConditionLabel child under the closed object gets the same
				// text.
				var conditionLabelGambeObj = UtilFunctions.FindChild(closed_object, ConditionLableKey, true);
				var conditionTextMesh = conditionLabelGambeObj.GetComponents<TextMesh>();
				foreach (var item in conditionTextMesh)
				{
					item.text = meshText;
				}
			} // if bClosed 
		} // if closed_object (not null)
    }

    if (this.bClosed)
        this.SetClosed();

    // The touch script is reached through the nearest WorldMapGrid among the parents, so this
    // container must sit under one.
    WorldMapGrid grid = NGUITools.FindInParents<WorldMapGrid>(this.gameObject);
		if (difficult != DUNGEON_DIFFICULTY.HELL)
		{
			if (hellIconObject != null)	hellIconObject.SetActive(false);
			if (bossIconObject != null)	bossIconObject.SetActive(true);
			this.railContainerObject.SetActive(true);

			// A touch target is registered for every rail, including rails hidden above.
			for (int i = 0; i < rails.Length; ++i)
			{
				GameObject rail = rails[i];
				grid.railTouchScript.AddTouch(this, this.Act, i + 1, difficult, rail);
			}

			if (meshRenderer != null && meshRenderer.material != null)
				meshRenderer.material.color = MapColor;
		}
		else
		{
			this.railContainerObject.SetActive(false);

			if (bossIconObject != null)	bossIconObject.SetActive(false);
			// In HELL, a closed act gets no touch target at all, and an open act gets one for
			// stage 1, attached to the hell icon.
			if (hellIconObject != null && !this.bClosed)
            {
                hellIconObject.SetActive(true);
                grid.railTouchScript.AddTouch(this, this.Act, 1, difficult, hellIconObject);
            }

            if (meshRenderer != null && meshRenderer.material != null)
            	meshRenderer.material.color = hellMapColor;

            if (LandEffect != null)
            	LandEffect.gameObject.SetActive(false);
		}
  }

  /// <summary>
  /// Hides the hell icon and both effects, which are the parts a closed act does not show.
  /// </summary>
  protected void SetClosed()
  {
  	if (hellIconObject != null) hellIconObject.SetActive(false);
  	if (LandEffect != null) LandEffect.gameObject.SetActive(false);
  	if (hellIconEffect != null) hellIconEffect.gameObject.SetActive(false);
  }

  public Color GetBGColor(DUNGEON_DIFFICULTY difficult)
  {
		if (difficult == DUNGEON_DIFFICULTY.HELL)
			return this.hellColor;
    return this.bgColor;
  }

  /// <summary>
  /// Ignores touches on a closed act or on a stage with no record. Otherwise it opens the hell
  /// dungeon or the battle info, depending on difficulty, and then scrolls the grid to this act.
  /// </summary>
  public void OpenStageFromTouch(int stage)
  {
    WorldMapScript worldMap = UtilFunctions.GetWorldMapScript();
    WorldInfoScript worldInfo = worldMap.GetWorldInfo();

  	if (this.bClosed)
  		return;

    StageInfo s = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, this.Act, stage, worldInfo.DIFFICULT);
    if (s == null)
      return;

    GameObject uiRoot = UtilFunctions.GetUIRoot();
    WorldMapScript worldMapScript = uiRoot.GetComponent<WorldMapScript>();
    WorldMapGrid grid = worldMapScript.GetWorldMap().GetComponentInChildren<WorldMapGrid>();

    if (uiRoot != null && !!worldMap)
    {
      if (worldInfo.DIFFICULT == DUNGEON_DIFFICULTY.HELL)
      {
        worldMapScript.GetWorldInfo().OpenHellDungeon();
      }
      else
      {
        worldMap.OpenBattleInfo(WORLD_TYPE.DUNGEON, this.Act, stage, worldInfo.DIFFICULT, null, null);
      }

      grid.SetCurrentAct(this.Act);
    }
  }

  public void SetRailAlpha(float alpha)
  {
    // The fade is doubled and capped, so an input of 0.25 gives an alpha of 0.5, and any input of
    // 0.5 or more makes the rails fully transparent.
    alpha = Mathf.Min(1.0f, alpha * 2.0f);
    foreach (GameObject go in rails)
    {
        if (go != null)
        {
            var meshRender = go.GetComponent<MeshRenderer>();
            if (meshRender != null)
            {
                Color color = meshRender.material.color;
                color.a = 1.0f - alpha;
                meshRender.material.color = color;
            }
        }
    }

    if(cursor != null)
    {
        var meshRenderer = cursor.GetComponent<MeshRenderer>();
        if (meshRenderer != null)
        {
            Color color = meshRenderer.material.color;
            color.a = 1.0f - alpha;
            meshRenderer.material.color = color;
        }
    }

    if (hellIconObject != null)
    {
    	MeshRenderer[] meshRenderers = hellIconObject.GetComponentsInChildren<MeshRenderer>();
    	foreach (MeshRenderer meshRenderer in meshRenderers)
    	{
    		Color color = meshRenderer.material.color;
    		color.a = 1.0f - alpha;
            meshRenderer.material.color = color;
    	}
    }
  }

  public void PlayLandEffect()
  {
    // Normal difficulties use LandEffect and HELL uses hellIconEffect, so only one of them is
    // affected per call.
    if (LandEffect != null && currentDifficult != DUNGEON_DIFFICULTY.HELL)
      LandEffect.Play();
    if (hellIconEffect != null && currentDifficult == DUNGEON_DIFFICULTY.HELL)
      hellIconEffect.Play();
  }

  public void StopLandEffect()
  {
    if (LandEffect != null && currentDifficult != DUNGEON_DIFFICULTY.HELL)
      LandEffect.PlzDestroy();
    if (hellIconEffect != null && currentDifficult == DUNGEON_DIFFICULTY.HELL)
      hellIconEffect.PlzDestroy();
  }
}
