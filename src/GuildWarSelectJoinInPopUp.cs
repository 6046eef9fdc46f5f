/*
 * Lets a player choose whether to join the guild war. Initialize shows the popup and fetches the
 * current choice to preset the toggles. OnSelect sends the selected value, asking for confirmation
 * first when it differs from the fetched one, then hides the popup.
 */
using UnityEngine;
using System.Collections;

public class GuildWarSelectJoinInPopUp : MonoBehaviour {
    public UIToggle JoinIn;
    public UIToggle DoNotJoinIn;

    /// <summary>
    /// The choice loaded from the server, compared on save to decide whether a confirmation is
    /// needed.
    /// </summary>
    private bool bJoinInOnInit = false;

    public void Initialize()
    {
        gameObject.SetActive(true);
        StartCoroutine(Initializing());
    }

    IEnumerator Initializing()
    {
        GameObject loading = UtilFunctions.GetLoadingProgress(0);

        bool bJoinIn = false;
        yield return StartCoroutine(UserDataManager.Instance().GetGuildWarJoinIn(response => {
            bJoinIn = response;
        }));

        loading.SendMessage("SetDestroy");

        if(bJoinIn) {
            JoinIn.value = true;
        }else {
            DoNotJoinIn.value = true;
        }

        bJoinInOnInit = bJoinIn;
    }

    public void OnSelect()
    {
        StartCoroutine(SetGuildWarJoinIn());
    }

    IEnumerator SetGuildWarJoinIn()
    {
        bool bJoinIn = JoinIn.value;
        // An unchanged choice skips the confirmation but is still sent to the server.
        if(bJoinIn != bJoinInOnInit)
        {
            if(bJoinIn)
            {
                bool bCancel = true;
                // When the callback passes true, the save ends without sending anything.
                yield return MessageBox.ShowYesNo("Text_GuildWar_JoinInGuildWarConfirm",
                    cancel => {
                        bCancel = cancel;
                    });

                if(bCancel)
                { yield break; }
            }
            else
            {
                bool bCancel = false;
                yield return MessageBox.ShowYesNo("Text_GuildWar_DoNotJoinInGuildWarConfirm",
                    cancel => {
                        bCancel = cancel;
                    });

                if(bCancel)
                { yield break; }
            }
        }

        GameObject loading = UtilFunctions.GetLoadingProgress(0);
        // The popup hides only after the request coroutine has finished.
        yield return StartCoroutine(UserDataManager.Instance().SetGuildWarJoinIn(bJoinIn));

        loading.SendMessage("SetDestroy");

        gameObject.SetActive(false);
    }
}
