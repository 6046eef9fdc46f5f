/*
 * Shows one tower floor as a door. Initialize stores the dungeon data, resets the markers, and
 * picks one of three states from the stored stage record: closed, cleared, or open and current. It
 * passes the matching condition to the reward script and shows a level requirement when the player
 * is too low. SetFloor writes the floor text to every floor label.
 */
using UnityEngine;

public class TowerOfExamSlot : MonoBehaviour
{
    public GameObject closeDoor;
    public GameObject openDoor;
    public GameObject clear;
    public GameObject currentObj;
    public GameObject levelLock;
    public UILabel[] floorLabels;

    public WorldDungeonRewardData dungeonData;

    public TowerOfExamSlotRewardScript RewardScript;

    /// <summary>
    /// With no stage record the slot is closed and its collider is disabled, so it cannot be
    /// pressed. A cleared stage shows the clear and open-door markers; an uncleared stage shows the
    /// open door and the current marker.
    /// </summary>
    public void Initialize(WorldDungeonRewardData data)
    {
        dungeonData = data;

        closeDoor.SetActive(false);
        openDoor.SetActive(false);
        clear.SetActive(false);
        currentObj.SetActive(false);

        // Falls back to a child reward script when none is assigned, before any state passes it a
        // condition.
        if (null == RewardScript)
        {
            RewardScript = GetComponentInChildren<TowerOfExamSlotRewardScript>();
        }

        StageInfo stageInfo = UserDataManager.Instance().GetStageInfo(dungeonData.world, dungeonData.act, dungeonData.stage
            , dungeonData.difficulty);

        if (null == stageInfo)
        {
            closeDoor.SetActive(true);
            gameObject.collider.enabled = false;
            RewardScript.Initialize(TowerOfExamSlotRewardScript.OpenCondition.CLOSE);
        }
        else if (null != stageInfo && stageInfo.clear)
        {
            clear.SetActive(true);
            openDoor.SetActive(true);
            gameObject.collider.enabled = true;

            RewardScript.Initialize(TowerOfExamSlotRewardScript.OpenCondition.CLEAR);
        }
        else if (null != stageInfo && !stageInfo.clear)
        {
            openDoor.SetActive(true);
            currentObj.SetActive(true);
            gameObject.collider.enabled = true;

            RewardScript.Initialize(TowerOfExamSlotRewardScript.OpenCondition.OPEN);
        }
        // The lock is hidden once the level reaches the limit; for example, limit 30 and level 30
        // hides it. It stays visible when no user info exists.
        if (levelLock)
        {
            int limitLevel = dungeonData.limited_userlevel;

            UILabel levelLockText = levelLock.GetComponent<UILabel>();
            if (levelLockText)
            {
                levelLockText.text = string.Format("Lv.{0}", limitLevel);
            }
            if (UserDataManager.Instance().userinfo != null &&
                UserDataManager.Instance().userinfo.level >= limitLevel )
            {
                levelLock.SetActive(false);
            }
            else
            {
                levelLock.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Every non-null label gets the same text; a null array is skipped.
    /// </summary>
    public void SetFloor(string floor)
    {
        if (null != floorLabels)
        {
            foreach (var label in floorLabels)
            {
                if (null == label)
                {
                    continue;
                }
                label.text = floor;
            }
        }
    }
}
