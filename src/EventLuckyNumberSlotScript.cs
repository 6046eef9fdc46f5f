/*
 * Represents one board card. Initialize gives it a 1-based index, a BOARD_NN id and object name,
 * marks it opened when a reward ID is given, shows that reward, and plays an entry tween delayed
 * by its index. CardOpen looks up a newly won reward, shows it and replays the tween.
 * OnOpeningFinish shows the front or back face depending on the opened state.
 */
using UnityEngine;
using System.Collections;

public class EventLuckyNumberSlotScript : MonoBehaviour
{
    // def
    public GameObject BackObj;
    public GameObject FrontObj;
    public string BoardID;
    public int SlotIndx;
    public UILabel IndxText;
    public UILabel RewardText;
    public RewardSlot rewardScript;
    public TweenRotation tween;

    private EventRewardData rewardData;
    /// <summary>
    /// True once a reward ID is known or AniPlay has started the flip.
    /// </summary>
    private bool bOpend;
    private string EventID;

    // value
    public bool ISOpend
    {
        get { return bOpend; }
    }

    public void Initialize(int Indx, string eventID ,string RewardID)
    {
        SlotIndx = Indx;
        EventID = eventID;
        // D2 pads to two digits: index 5 gives BOARD_05 and index 12 gives BOARD_12. The board
        // uses this ID as the key into reward_remap.
        BoardID = string.Format("BOARD_{0:D2}", Indx);
        name = BoardID;
        IndxText.text = SlotIndx.ToString();
        rewardData = null;

        // check opend and set value
        bOpend = !string.IsNullOrEmpty(RewardID);
        // The lookup runs only for opened cards; when it fails, rewardData stays null and the
        // reward UI is hidden.
        if (ISOpend && !GameDataTable.Instance().GetEventRewardData(EventID, RewardID, ref rewardData))
        {
            Debug.LogWarning("[EventID / RewardID ] No data");
        }

        // ui refresh
        if (rewardData != null)
        {
            EventUtility.Initialize(rewardScript, rewardData, null, true);
            RewardText.text = EventUtility.GetRewardText(rewardData);
        }
        else
        {
            rewardScript.gameObject.SetActive(false);
            RewardText.gameObject.SetActive(false);
        }

        StartCoroutine(OnOpeningAni());
    }

    public void CardOpen(string RewardID)
    {
        if (!GameDataTable.Instance().GetEventRewardData(EventID, RewardID, ref rewardData))
        {
            MessageBox.ShowOk(string.Format("RewardID : {0} No data", RewardID),
                ok => {
                });
            return;
        }

        rewardScript.gameObject.SetActive(true);
        RewardText.gameObject.SetActive(true);

        EventUtility.Initialize(rewardScript, rewardData, null, true);
        RewardText.text = EventUtility.GetRewardText(rewardData);

        OnInitAniPlay();
    }

    #region animacion
    public IEnumerator AniPlay()
    {
        if (ISOpend)
            yield break;

        // Set before the tween plays, so OnOpeningFinish shows the front face.
        bOpend = true;

        tween.gameObject.SetActive(true);
        tween.delay = 0.0f;
        tween.ResetToBeginning();
        tween.PlayForward();

        yield return null;
    }

    public void OnInitAniPlay()
    {
        StartCoroutine(AniPlay());
    }

    protected IEnumerator OnOpeningAni()
    {
        tween.gameObject.SetActive(true);
        // Staggers the entry animation by 0.04 s per index, so slot 10 starts 0.4 s after the
        // tween begins.
        tween.delay = 0.04f * SlotIndx;
        tween.PlayForward();

        yield return null;
    }

    public void OnOpeningFinish()
    {
        CardSwap(ISOpend);
    }
    #endregion

    protected void CardSwap(bool isTurn)
    {
        BackObj.SetActive(!isTurn);
        FrontObj.SetActive(isTurn);
    }
}
