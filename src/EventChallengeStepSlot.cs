/*
 * Shows one challenge step through layer objects keyed by E_StateLayer, switching which ones are
 * visible as progress changes. Initialize must run first: it builds the layer map, wires the
 * reward button to the callback, shows the None layer and fills the labels and reward previews
 * from the trigger row. UpdateProgress then chooses among None, Proceeding, Reward and Complete,
 * and PlayStampEffect animates only in Complete.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EventChallenge;

public class EventChallengeStepSlot : MonoBehaviour
{
    public enum E_StateLayer
    {
        None = 0,
        Proceeding,
        Complete,
        Reward,
        MAX
    }

    [Serializable]
    struct LayerObject
    {
        public E_StateLayer type;
        public GameObject layerObj;
    }

	public GameObject LayerRoot;

    [SerializeField]
    LayerObject[] layerObj = new LayerObject[(int)E_StateLayer.MAX];

	[SerializeField]
	UILabel labelStepCount;
	
    [SerializeField]
    UILabel labelNoneLayer_Desc;

	[SerializeField]
    UILabel labelProceedingLayer_Desc;

    [SerializeField]
    RewardSlot[] processdingLayer_RewardPreView;

	[SerializeField]
    UILabel labelRewardLayer_Desc;

    [SerializeField]
    UILabel labelProceeding_Total;
    
    [SerializeField]
    UILabel labelProceeding_Current;
	
	[SerializeField]
    UIButton btnRewardRec;

	[SerializeField]
	UILabel btnLabel;

	[SerializeField]
	UIGrid gridRewardSlot;

	[SerializeField]
	UILabel title;

	[SerializeField]
	TweenScale tweenScale;

	[SerializeField]
	TweenAlpha proceedingTweenScale;

    EventTriggerData triggerData;

	private Dictionary<E_StateLayer, GameObject> dicLayer = new Dictionary<E_StateLayer, GameObject>();

    private E_StateLayer currentState;

    /// <summary>
    /// Receives this slot when the reward button is clicked; OnClickReward does nothing while it is
    /// null.
    /// </summary>
    private Action<EventChallengeStepSlot> onClickCallBack;

    public E_StateLayer CurrentState { get { return currentState; } }

    public EventTriggerData TriggerData { get { return triggerData; } }

    public void Initialize(EventTriggerData triggerData, Action<EventChallengeStepSlot> callBack)
	{
		this.dicLayer.Clear();
		for(int i = 0; i < layerObj.Length; ++i)
		{
			this.dicLayer.Add(layerObj[i].type, layerObj[i].layerObj);
		}

        btnRewardRec.onClick.Clear();
        btnRewardRec.onClick.Add(new EventDelegate(OnClickReward));

        this.onClickCallBack = callBack;

        ChageStateLayer(E_StateLayer.None);
        UpdateSlot(triggerData);

        // UpdateProgress reads this field for the start type, so it needs Initialize to have run
        // first.
        this.triggerData = triggerData;
    }

    public void UpdateProgress(EventTriggerProgressData prevData, EventTriggerProgressData currentData)
    {
        // When prevData is present, it must be finished, and also rewarded when this step's
        // StartType is REWARD; otherwise the slot stays on the None layer. A null prevData goes
        // straight on to Proceeding.
        bool reqFlag = true;
        if(prevData != null)
        {
            // 변동
            bool isChange = true;

            isChange &= (prevData.finish == reqFlag);
            if(this.triggerData.StartType == EVENT_START_TYPE.REWARD)
            {
                isChange &= (prevData.reward == reqFlag);
            }

            if(!isChange)
            {
                ChageStateLayer(E_StateLayer.None);
                return;
            }
        }
            
        // Without a progress record yet, the labels keep the values set by UpdateSlot.
        if(currentData != null)
        {
            labelProceeding_Current.text = currentData.count.ToString();
            labelProceeding_Total.text = currentData.goal.ToString();
        }
        // Proceeding is the default. A finished but unrewarded record moves the slot to Reward, a
        // finished and rewarded one to Complete, and both stop the proceeding effect.
        ChageStateLayer(E_StateLayer.Proceeding);
        EnableProceedingEffect(true);

        if(currentData != null)
        {
            if(currentData.finish && !currentData.reward)
            {
                ChageStateLayer(E_StateLayer.Reward);
                EnableProceedingEffect(false);
            }
            else if(currentData.finish && currentData.reward)
            {
                ChageStateLayer(E_StateLayer.Complete);
                EnableProceedingEffect(false);
            }
        }
    }

    public void PlayStampEffect()
    {
        if(this.currentState != E_StateLayer.Complete) { return; }
        if(this.tweenScale != null)
        {
            tweenScale.ResetToBeginning();
            tweenScale.enabled = true;
            tweenScale.PlayForward();
        }
    }

    private void EnableProceedingEffect(bool isPlay)
    {
        if(proceedingTweenScale == null) { return; }
        proceedingTweenScale.gameObject.SetActive(isPlay);
    }

	/// <summary>
	/// Hides every layer and then shows the requested one. Complete and Reward also re-show the
	/// Proceeding layer so the progress stays visible beneath them. Every state passed in needs an
	/// entry in the map.
	/// </summary>
	public void ChageStateLayer(E_StateLayer state)
	{
		foreach(var layer in dicLayer)
		{
			layer.Value.gameObject.SetActive(false);
		}

        Func<E_StateLayer, GameObject> getObject = (layerState) =>
        {
            GameObject layerObject;
            if(!dicLayer.TryGetValue(layerState, out layerObject))
            {
                return null;
            }

            return layerObject;
        };

        var obj = getObject(state);
        obj.SetActive(true);

        if((state == E_StateLayer.Complete) || (state == E_StateLayer.Reward))
        {
            var proceedingObj = getObject(E_StateLayer.Proceeding);
            proceedingObj.SetActive(true);
        }
		
		// PlayStampEffect relies on this stored state to decide whether to animate.
		this.currentState = state;
	}

	private void UpdateSlot(EventTriggerData triggerData)
	{
        // 제목
		title.text = EventUtility.GetEventTypeStringName(triggerData);

        // step 
        var splitData = triggerData.TriggerID.Split('_');
        string text = Localization.Get("Text_EVENT_ETC_CHALLENGE_StepName");
		// The second piece of the underscore-split TriggerID is the step number; "STEP_4" gives
		// "4".
		labelStepCount.text = string.Format(text, splitData[1]);

        // Description
		labelProceedingLayer_Desc.text = EventUtility.GetEventTypeStringOverView(triggerData);

		string endLavelText = Localization.Get("Text_EVENT_ETC_CHALLENGE_StepSlot_None");
		string noneLabelDesc = string.Empty;
		// The None layer names the step that gates this one, taken from StartVal in the same
		// format, followed by a suffix. It stays empty when the start type is NONE.
		if(triggerData.StartType != EVENT_START_TYPE.NONE)
		{
			string[] spData = triggerData.StartVal.Split('_');
			noneLabelDesc = string.Format("{0}{1}", string.Format(text, spData[1]), endLavelText);
		}

        // none
		labelNoneLayer_Desc.text = noneLabelDesc;

        // reward
		labelRewardLayer_Desc.text = Localization.Get("Text_EVENT_ETC_CHALLENGE_MissionComplete");

        // button
		btnLabel.text = Localization.Get("Text_EVENT_ETC_GetReward");

        // Progress
		labelProceeding_Total.text = triggerData.Goal.ToString();
        labelProceeding_Current.text = "0";

		// Every preview slot is hidden first, so slots left over from an earlier call stay hidden
		// when there are fewer rewards.
		var listData = new List<EventRewardData>();
		GameDataTable.Instance().GetEventRewardData(triggerData.EventID, triggerData.TriggerID, ref listData);
		for(int i = 0; i < processdingLayer_RewardPreView.Length; ++i)
		{
			var slot = processdingLayer_RewardPreView[i];
			slot.gameObject.SetActive(false);
		}

		for(int i = 0; i < listData.Count; ++i)
		{
			var data = listData[i];
			if(data == null)
            {
                continue;
			}

			// Rewards beyond the number of preview slots are dropped, and null entries leave their
			// slot hidden.
			if(processdingLayer_RewardPreView.Length <= i)
			{
				continue;
			}

			var slot = processdingLayer_RewardPreView[i];
			slot.gameObject.SetActive(true);
			if(slot != null)
			{
				EventUtility.Initialize(slot, data, null, true);
			}
		}

		// Repositions the grid after slots are toggled, so the previews lay out without gaps.
		gridRewardSlot.repositionNow = true;
		gridRewardSlot.Reposition();
	}

	void OnClickReward()
	{
        if(this.onClickCallBack == null) { return; }
        
        this.onClickCallBack(this);
    }
}
