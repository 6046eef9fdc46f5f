/*
 * Drives the mileage screen. Initialize shows the user's points on a gauge and shows RewardOffBtn
 * in place of RewardBtn at MAX grade, and OnReward runs a confirm-and-claim coroutine. The list
 * panel fills a grid with one MileageRewardSlotScript clone per reward row of the chosen grade
 * tab. IsRewwardProcessing keeps claims to one at a time, and three per-grade lists record which
 * hero vnums the current grid already shows, so repeated hero rewards are skipped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MileageScript : MonoBehaviour
{
    public UIButton RewardBtn;
    public GameObject RewardOffBtn;
    public UISlider MileageGage;
    public UISprite GageBar;
    public GameObject ListPanel;
    public UIToggle FristToggle;
    public CSUIElementViewGrid elementGrid;
    public GameObject ListBase;
    public UILabel PointProgress;

    /// <summary>
    /// Set for the whole claim coroutine and cleared on each of its exit paths; OnReward refuses to
    /// start another claim while it is set.
    /// </summary>
    protected bool IsRewwardProcessing = false;

    protected List<MileageRewardSlotScript> Rewardlist = new List<MileageRewardSlotScript>();

    /// <summary>
    /// Hero vnums already placed in the grid, kept per grade; GridInit clears all three before each
    /// rebuild.
    /// </summary>
    protected List<string> Rare_HeroVnum = new List<string>();
    protected List<string> Hero_HeroVnum = new List<string>();
    protected List<string> Legend_HeroVnum = new List<string>();

    public void Initialize()
    {
        GageCheck();

        if (UserDataManager.Instance().userinfo.MILEAGE_GRADE == MileageData.REWARD_GRADE.MAX)
        {
            RewardOffBtn.SetActive(true);
            RewardBtn.gameObject.SetActive(false);
        }
        else
        {
            RewardOffBtn.SetActive(false);
            RewardBtn.gameObject.SetActive(true);
        }
    }

    protected void GageCheck()
    {
        int Point = UserDataManager.Instance().userinfo.MileagePoint;
        // Gauge fill is points over 7000, clamped to 0..1: 3500 points gives 0.5 and 8400 gives 1,
        // while the label still reads "8400 / 7000".
        float Value = (float)Point / 7000f;
        float ClampValue = Mathf.Clamp01(Value);
        MileageGage.value = ClampValue;
        PointProgress.text = string.Format("{0} / {1}", Point, 7000);
    }

    public void OnReward(UIButton button)
    {
        if (button.isEnabled)
        {
            if (IsRewwardProcessing == true)
                return;

            StartCoroutine(ReawardProcess());
        }
    }

    protected IEnumerator ReawardProcess()
    {
        IsRewwardProcessing = true;
        MileageData.REWARD_GRADE grade = UserDataManager.Instance().userinfo.MILEAGE_GRADE;

        // Stays null for any grade other than RARE, HERO or LEGEND; MAX exits below before the key
        // is used.
        string gradeKey = null;

        if (grade == MileageData.REWARD_GRADE.RARE)
        {
            gradeKey = Localization.Get("Text_Mileage_RARE");
        }
        else if (grade == MileageData.REWARD_GRADE.HERO)
        {
            gradeKey = Localization.Get("Text_Mileage_HERO");
        }
        else if (grade == MileageData.REWARD_GRADE.LEGEND)
        {
            gradeKey = Localization.Get("Text_Mileage_LEGEND");
        }

        if (grade == MileageData.REWARD_GRADE.MAX)
        {
            yield return MessageBox.ShowOk(Localization.Format("Mileage Not Enough"), delegate(bool ok)
            {
            });

            IsRewwardProcessing = false;
            yield break;
        }

        bool bSuccess = false;
        // bSuccess is reused: here it holds the negated dialog result, and a false value ends the
        // claim.
        yield return MessageBox.ShowYesNo(Localization.Format("Text_Mileage_YesNo", gradeKey), delegate(bool isSuccess)
            {
                bSuccess = !isSuccess;
            });

        if (bSuccess == false)
        {
            IsRewwardProcessing = false;
            yield break;
        }

        // Waits for MileageGoodGet to finish and report through the callback before choosing which
        // message to show.
        yield return StartCoroutine(UserDataManager.Instance().MileageGoodGet(delegate(bool isSuccess)
            {
                bSuccess = isSuccess;
            }));
        if (bSuccess)
        {
            yield return MessageBox.ShowOk(Localization.Format("Text_Mileage_RewardGood", gradeKey), delegate(bool ok)
                {
                });

            // Re-runs Initialize so the gauge and the claim or off button follow the user data
            // after the claim.
            Initialize();
        }
        else
        {
            yield return MessageBox.ShowOk(Localization.Format("MileageGood Getting Fail"), delegate(bool ok)
            {
            });
        }

        IsRewwardProcessing = false;
        yield return null;
    }

    public void ListPanelOpen(UIButton button)
    {
        ListPanel.SetActive(true);
        // Switching the first toggle on selects its tab; RewardListClick acts only for toggles
        // that are on.
        FristToggle.value = true;
    }

    public void RewardListClick(UIToggle toggle)
    {
        // Toggle names must be exactly RARE, HERO or LEGEND; any other name leaves DataArr null
        // when it reaches GridInit.
        if (toggle.value)
        {
            MileageData[] DataArr = null;
            if (toggle.name == "RARE")
            {
                DataArr = GameDataTable.Instance().GetMileageDataReward(MileageData.REWARD_GRADE.RARE);
            }
            else if (toggle.name == "HERO")
            {
                DataArr = GameDataTable.Instance().GetMileageDataReward(MileageData.REWARD_GRADE.HERO);
            }
            else if (toggle.name == "LEGEND")
            {
                DataArr = GameDataTable.Instance().GetMileageDataReward(MileageData.REWARD_GRADE.LEGEND);
            }
            GridInit(DataArr);
        }
    }

    /// <summary>
    /// Returns true the first time a vnum is seen for a grade and false for repeats. For RARE, once
    /// any of the five listed vnums is recorded, every later new vnum is still recorded but
    /// rejected: the sequence 801500, 080100, 080300, 815500 gives true, true, false, false.
    /// </summary>
    protected bool HeroVnumFristCheck(MileageData.REWARD_GRADE grade, string vnum)
    {
        if (grade == MileageData.REWARD_GRADE.RARE)
        {
            if (Rare_HeroVnum.Contains(vnum) == false)
            {
                if (Rare_HeroVnum.Contains("080100") ||
                    Rare_HeroVnum.Contains("080200") ||
                    Rare_HeroVnum.Contains("080300") ||
                    Rare_HeroVnum.Contains("080400") ||
                    Rare_HeroVnum.Contains("080500"))
                {
                    Rare_HeroVnum.Add(vnum);
                    return false;
                }
                
                Rare_HeroVnum.Add(vnum);
                return true;
            }
        }
        else if (grade == MileageData.REWARD_GRADE.HERO)
        {
            if (Hero_HeroVnum.Contains(vnum) == false)
            {
                Hero_HeroVnum.Add(vnum);
                return true;
            }
        }
        else if (grade == MileageData.REWARD_GRADE.LEGEND)
        {
            if (Legend_HeroVnum.Contains(vnum) == false)
            {
                Legend_HeroVnum.Add(vnum);
                return true;
            }
        }

        return false;
    }

    protected void GridInit(MileageData[] dataArr)
    {
        // Resetting the seen-vnum lists makes each tab switch filter heroes afresh.
        Rare_HeroVnum.Clear();
        Hero_HeroVnum.Clear();
        Legend_HeroVnum.Clear();


        foreach (MileageRewardSlotScript ptn in Rewardlist)
        {
            if (ptn == ListBase)
                continue;
            
            ptn.gameObject.SetActive(false);
            Destroy(ptn.gameObject);
        } 
        Rewardlist.Clear();
       
        // The template is active only while clones are made, and it is hidden again before the
        // grid repositions and the scroll view resets.
        ListBase.SetActive(true);
        elementGrid.Initialize();
        foreach (MileageData data in dataArr)
        {
            // Only HERO rewards go through the duplicate check; every other row gets its own
            // clone.
            if (data.reward_0_type == CSDataLibrary.REWARD_TYPE.HERO)
            {
                if (HeroVnumFristCheck(data.Grade, data.reward_0_value_0) == false)
                    continue;
            }
            
            GameObject obj = UtilFunctions.MakeClone(ListBase);
            MileageRewardSlotScript Script = obj.GetComponent<MileageRewardSlotScript>();
            Script.Initialize(data);
            Rewardlist.Add(Script);
        }
        ListBase.SetActive(false);
        elementGrid.Reposition();
        elementGrid.scrollView.ResetPosition();
    }

    public void ListPanelClose()
    {
        ListPanel.SetActive(false);
    }

  
}
