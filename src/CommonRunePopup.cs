/*
 * Shows one rune in runeSlot, keeps it in currentRuneInfo and restarts the tweens on this object
 * from their beginning.
 */
using UnityEngine;
using CSDataLibrary;

public class CommonRunePopup : MonoBehaviour 
{
	public RuneSlot runeSlot;

	protected RuneInformation currentRuneInfo;

	public void Initialize(RuneInformation runeInfo)
    {
		currentRuneInfo = runeInfo;
		
        runeSlot.Initialize(runeInfo);

        PlayTweens();
    }

    /// <summary>
    /// obj의 component중 UITweener를 찾아서 tween 활성화 시켜준다.
    /// </summary>
    protected void PlayTweens()
    {
        UITweener[] tweens = GetComponents<UITweener>();
        if (tweens != null)
        {
            foreach (UITweener tween in tweens)
            {
                tween.ResetToBeginning();
                tween.PlayForward();
            }
        }
    }

    #region Button

    /// <summary>
    /// Destroys the object, while OnClose only hides it so it can be shown again.
    /// </summary>
    public void OnDestroy()
    {
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    public void OnClose()
    {
        gameObject.SetActive(false);
    }


    #endregion
}
