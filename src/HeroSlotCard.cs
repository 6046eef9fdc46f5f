/*
 * Extends the hero slot with labels for the hero's Prop and Job. After base initialization they
 * are localized and, for Prop, tinted from the hero's proto, while the awake label is always
 * hidden.
 */
using UnityEngine;

public class HeroSlotCard : HeroSlot
{
    public UILabel awakeInfo = null;

	public UILabel  propInfo = null;
	public UILabel  jobInfo = null;

    public Color[] propColor;

    public override void Initialize(BaseInformation info)
    {
        base.Initialize(info);

        // The awake label is hidden on every call.
        if (awakeInfo)
        {
            awakeInfo.enabled = false;
        }

        // With no hero info, both labels are hidden and nothing else runs.
        if (currentInfo == null)
        {
            if (propInfo != null)
            {
                propInfo.enabled = false;
            }
            if (jobInfo != null)
            {
                jobInfo.enabled = false;
            }
            return;
        }

        // 속성 정보
        if (propInfo)
        {
            propInfo.enabled = true;
            propInfo.text = Localization.Get("Text_Common_Prop_" + currentInfo.proto.Prop);

            // propColor is indexed by the enum's numeric value, so it must be longer than the
            // largest of the five values used. Properties not listed stay white, and an empty
            // array leaves the label color unchanged.
            if(0 < propColor.Length)
            {
                Color transColor = Color.white;
                if (currentInfo.proto.Prop == CSDataLibrary.PROPERTY_TYPE.Water)
                    transColor = propColor[(int)CSDataLibrary.PROPERTY_TYPE.Water];
                else if (currentInfo.proto.Prop == CSDataLibrary.PROPERTY_TYPE.Fire)
                    transColor = propColor[(int)CSDataLibrary.PROPERTY_TYPE.Fire];
                else if (currentInfo.proto.Prop == CSDataLibrary.PROPERTY_TYPE.Forest)
                    transColor = propColor[(int)CSDataLibrary.PROPERTY_TYPE.Forest];
                else if (currentInfo.proto.Prop == CSDataLibrary.PROPERTY_TYPE.Light)
                    transColor = propColor[(int)CSDataLibrary.PROPERTY_TYPE.Light];
                else if (currentInfo.proto.Prop == CSDataLibrary.PROPERTY_TYPE.Dark)
                    transColor = propColor[(int)CSDataLibrary.PROPERTY_TYPE.Dark];

                propInfo.color = transColor;
            }
        }

        // Job 정보
        if(jobInfo)
        {
            // Job Max means no job is shown, so the label is disabled and cleared.
            if(currentInfo.proto.Job == CSDataLibrary.JOB_TYPE.Max)
            {
                jobInfo.enabled = false;
                jobInfo.text = string.Empty;
            }
            else
            {
                jobInfo.enabled = true;
                jobInfo.text = Localization.Get("TextCommonCharacter_Job_" + currentInfo.proto.Job);
            }
        }
    }
}
