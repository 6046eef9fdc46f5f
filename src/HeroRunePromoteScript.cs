/*
 * Runs rune promotion, where a target rune and one matching material rune are combined through
 * either a fixed promotion paid in soul coin or a random one paid in gold. Initialize has two
 * modes. With no target it lists unequipped level-3 runes as target candidates. With a target it
 * previews the promoted grade and level, shows which promotion kinds apply, prices both and lists
 * matching materials. Clicks in the candidate container go to OnTargetRuneClick or
 * OnMaterialRuneClick depending on the mode. Both promote coroutines validate, confirm, call user
 * data and show the result, then reopen on the result rune or return to target picking.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HeroRunePromoteScript : MonoBehaviour
{
    public RuneSlot TargetRuneSlot;
    public RuneSlot MaterialRuneSlot;
    public RuneSlot FixedPromoteResultRuneSlot;
    public RuneSlot RandomPromoteResultRuneSlot;
    public UILabel FixedPromoteCost;
    public UILabel RandomPromoteCost;
    public InventoryRuneSplitContainer MaterialCandidatesContainer;
    public UILabel FixedPromoteOnlyText;
    public GameObject RandomPromoteDisabled;
    public UILabel RandomPromoteOnlyText;
    public GameObject FixedPromoteDisabled;
    public RuneSlot ResultRuneSlot;
    public HeroRuneScript RuneScript;

    
    public void Initialize(RuneInformation targetRune)
    {
        if (targetRune == null)
        {
            // Target-picking mode clears every slot and cost, shows the random result slot without
            // its disabled overlay and hides the fixed-only note.
            TargetRuneSlot.Initialize(null);
            MaterialRuneSlot.Initialize(null);
            FixedPromoteResultRuneSlot.Initialize(null);
            RandomPromoteResultRuneSlot.Initialize(null);
            FixedPromoteCost.text = string.Empty;
            RandomPromoteCost.text = string.Empty;
            FixedPromoteOnlyText.enabled = false;
            RandomPromoteResultRuneSlot.gameObject.SetActive(true);
            RandomPromoteDisabled.SetActive(false);
            
            // Target candidates are LEVEL 3 and unequipped; lock state is not filtered here.
            var candidates = UserDataManager.Instance().RUNES.Values
                .Where(runeInfo => runeInfo.LEVEL == 3 && runeInfo.equip_char_id == 0)
                .ToList();

            MaterialCandidatesContainer.Initialze(0, candidates, null, OnTargetRuneClick);
        }
        else
        {
            TargetRuneSlot.Initialize(targetRune);
            MaterialRuneSlot.Initialize(null);
            
            CSDataLibrary.RUNE_GRADE grade = targetRune.grade;
            // Below LEGEND the preview is the next grade at level 1; a LEGEND target stays LEGEND
            // at level 3.
            int level = 1;
            if (targetRune.grade != CSDataLibrary.RUNE_GRADE.LEGEND)
                grade = grade + 1;
            else
                level = 3;

            FixedPromoteResultRuneSlot.Initialize(grade, targetRune.itemType, level);
            
            // Special runes allow only fixed promotion: the random preview is cleared and covered
            // by its disabled overlay.
            if (targetRune.IS_SPECIAL_RUNE)
            {
                RandomPromoteResultRuneSlot.Initialize(null);
                FixedPromoteOnlyText.enabled = true;
                RandomPromoteResultRuneSlot.gameObject.SetActive(false);
                RandomPromoteDisabled.SetActive(true);

                RandomPromoteOnlyText.enabled = false;
                FixedPromoteResultRuneSlot.gameObject.SetActive(true);
                FixedPromoteDisabled.SetActive(false);
            }
            else
            {
                RandomPromoteResultRuneSlot.Initialize(grade, targetRune.itemType, level);
                
                FixedPromoteOnlyText.enabled = false;
                RandomPromoteResultRuneSlot.gameObject.SetActive(true);
                RandomPromoteDisabled.SetActive(false);
                
                // Non-special runes of HERO grade or lower allow only random promotion; above HERO
                // both kinds are offered.
                if (targetRune.grade <= CSDataLibrary.RUNE_GRADE.HERO)
                {
                    FixedPromoteResultRuneSlot.Initialize(null);
                    RandomPromoteOnlyText.enabled = true;
                    FixedPromoteResultRuneSlot.gameObject.SetActive(false);
                    FixedPromoteDisabled.SetActive(true);
                }
                else
                {
                    FixedPromoteResultRuneSlot.Initialize(grade, targetRune.itemType, level);
                    RandomPromoteOnlyText.enabled = false;
                    FixedPromoteResultRuneSlot.gameObject.SetActive(true);
                    FixedPromoteDisabled.SetActive(false);
                }
            }
            
            FixedPromoteCost.text = UtilFunctions.GetMoneyUnit(targetRune.FIXED_PROMOTE_PRICE);
            RandomPromoteCost.text = UtilFunctions.GetMoneyUnit(targetRune.RANDOM_PROMOTE_PRICE);
            
            // Materials must match the target's type, LEVEL and grade, and be unlocked and
            // unequipped; the target itself is listed even when locked or equipped, and
            // OnMaterialRuneClick ignores it.
            var candidates = UserDataManager.Instance().RUNES.Values
                .Where(runeInfo => ((runeInfo.is_lock == false && runeInfo.equip_char_id == 0) || runeInfo.id == targetRune.id) && 
                                   runeInfo.itemType == targetRune.itemType && 
                                   runeInfo.LEVEL == targetRune.LEVEL && 
                                   runeInfo.grade == targetRune.grade)
                .ToList();

            MaterialCandidatesContainer.Initialze(targetRune.id, candidates, null, OnMaterialRuneClick);
        }
    }
    
    private void OnTargetRuneClick(RuneSlot targetRuneSlot)
    {
        Initialize(targetRuneSlot.CurrentInfo);
    }
    
    private void OnMaterialRuneClick(RuneSlot materialRuneSlot)
    {
        // Clicking the current material deselects it, since only one material is held at a time.
        if (MaterialRuneSlot.UID == materialRuneSlot.UID)
        {
            MaterialCandidatesContainer.SelectItem(MaterialRuneSlot.UID, false);
            MaterialRuneSlot.Initialize(null);
						UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_SlotOff);
        }
        else
        {
            if (TargetRuneSlot.UID == materialRuneSlot.UID)
                return;
            
            // The previous material's highlight is cleared before the slot takes the new rune, so
            // only one candidate stays selected.
            MaterialCandidatesContainer.SelectItem(MaterialRuneSlot.UID, false);
            MaterialRuneSlot.Initialize(materialRuneSlot.CurrentInfo);
            MaterialCandidatesContainer.SelectItem(MaterialRuneSlot.UID, true);
            UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_SlotOn);
            // Restarts the slot's tween from the beginning so the new material plays its
            // animation.
            UITweener tweener = MaterialRuneSlot.GetComponentInChildren<UITweener>();
            
            if (tweener != null)
            {
                tweener.ResetToBeginning();
                tweener.PlayForward();
            }
        }
    }
    
    public void OnRemoveTargetRune()
    {
        Initialize(null);
    }

    public void OnFixedPromote()
    {
        StartCoroutine(FixedPromoteProcess());
    }

    private IEnumerator FixedPromoteProcess()
    {
        // Checks run in order: target, material, then soul coin against FIXED_PROMOTE_PRICE.
        if (TargetRuneSlot.isEmpty)
        {
            yield return MessageBox.ShowOk("Text_Rune_NoSelectedRuneToPromote", (b) => { });
            yield break;
        }
        
        if (MaterialRuneSlot.isEmpty)
        {
            yield return MessageBox.ShowOk("Text_Rune_NoSelectedMaterialRuneToPromote", (b) => { });
            yield break;
        }
        
        if (UserDataManager.Instance().userinfo.soulcoin < TargetRuneSlot.CurrentInfo.FIXED_PROMOTE_PRICE)
        {
            yield return MessageBox.ShowOk("Text_CrystalShop_NotEnoughSoulCoin", (b) => { });
            yield break;
        }

        // Starts true, so the flow stops unless the dialog callback passes false.
        bool bCancel = true;
        yield return MessageBox.ShowYesNo("Text_Rune_FixedPromoteConfirm", object_ => { bCancel = object_; });
        
        if (bCancel)
        {
            yield break;
        }
        
        RuneInformation resultRune = null;
        yield return StartCoroutine(UserDataManager.Instance().FixedPromoteRune(TargetRuneSlot.UID, MaterialRuneSlot.UID, (r) => { resultRune = r; }));

        // If the callback left the result null, the coroutine ends here without changing the
        // panel.
        if (resultRune == null)
        {
            yield break;
        }

        ResultRuneSlot.Initialize(resultRune);
        ResultRuneSlot.gameObject.SetActive(true);
    
        // A result at its max level is reopened as the new target; otherwise the panel returns to
        // target picking.
        if (resultRune.LEVEL == resultRune.MAX_LEVEL)
            Initialize(resultRune);
        else
            Initialize(null);
    }
    
    public void OnRandomPromote()
    {
        StartCoroutine(RandomPromoteProcess());
    }
    
    private IEnumerator RandomPromoteProcess()
    {
        if (TargetRuneSlot.isEmpty)
        {
            yield return MessageBox.ShowOk("Text_Rune_NoSelectedRuneToPromote", (b) => { });
            yield break;
        }
        
        if (MaterialRuneSlot.isEmpty)
        {
            yield return MessageBox.ShowOk("Text_Rune_NoSelectedMaterialRuneToPromote", (b) => { });
            yield break;
        }
        
        // Same flow as the fixed promotion, but checked against gold and RANDOM_PROMOTE_PRICE.
        if (UserDataManager.Instance().userinfo.gold < TargetRuneSlot.CurrentInfo.RANDOM_PROMOTE_PRICE)
        {
            yield return MessageBox.ShowOk("Text_NotEnoughGold", (b) => { });
            yield break;
        }
        
        bool bCancel = true;
        yield return MessageBox.ShowYesNo("Text_Rune_RandomPromoteConfirm", (b) => { bCancel = b; });
        
        if (bCancel)
        {
            yield break;
        }

        RuneInformation resultRune = null;
        yield return StartCoroutine(UserDataManager.Instance().RandomPromoteRune(TargetRuneSlot.UID, MaterialRuneSlot.UID, (r) => { resultRune = r; }));

        if (resultRune == null)
        {
            yield break;
        }

        ResultRuneSlot.Initialize(resultRune);
        ResultRuneSlot.gameObject.SetActive(true);
    
        if (resultRune.LEVEL == resultRune.MAX_LEVEL)
            Initialize(resultRune);
        else
            Initialize(null);
    }
    
    public void OnClose()
    {
        // The parent views are refreshed because promotion may have changed the runes they show.
        RuneScript.RefreshEquippedSlots();
        RuneScript.RefreshInventory(false);
        gameObject.SetActive(false);
    }
    
    public void OnCloseResultPopUp()
    {
        // Clears and hides the result shown after a promotion.
        ResultRuneSlot.Initialize(null);
        ResultRuneSlot.gameObject.SetActive(false);
    }
}
