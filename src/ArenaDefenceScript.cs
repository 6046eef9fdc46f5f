/*
 * Fetches the player's arena defence list and rebuilds a grid of slot clones from it. Initialize
 * stores the arena info and starts InitializeProcess. That coroutine hides the container and shows
 * a loading indicator, then waits for UserDataManager to return the list. It then destroys the
 * previous clones, clones baseSlot once per entry, repositions the grid and dismisses the loading
 * indicator. baseSlot acts only as a template and is left inactive after each rebuild.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CSDataLibrary;

public class ArenaDefenceScript : MonoBehaviour
{
	public GameObject defenceContainer;
	public CSUIElementViewGrid elementViewScript;
	public ArenaOpponentUserSlot baseSlot;

	/// <summary>
	/// Clones made by the last rebuild; getChildCount reports how many there are.
	/// </summary>
	protected List<ArenaOpponentUserSlot> slotList = new List<ArenaOpponentUserSlot>();

	public ArenaInfomation currentArenaInfo = null;

    public int getChildCount
    {
        get { return slotList.Count; }
    }
	public void Initialize( ArenaInfomation arenaInfo )
	{
		currentArenaInfo = arenaInfo;
		StartCoroutine(InitializeProcess());
	}

    IEnumerator InitializeProcess()
    {
        defenceContainer.SetActive(false);

        GameObject loading = UtilFunctions.GetLoadingProgress();

        {
            List<ArenaOpponentInformation> defenceList = null;
            yield return StartCoroutine(UserDataManager.Instance().GetArenaDefenceList(result => { defenceList = result; }));

            defenceContainer.SetActive(true);

            foreach (ArenaOpponentUserSlot slot in slotList)
            {
                // The template is skipped here so that it survives the teardown and can be cloned
                // again.
                if (slot == baseSlot)
                    continue;

                slot.gameObject.SetActive(false);
                GameObject.Destroy(slot.gameObject);
            }
            slotList.Clear();

            // A null list still leaves the old clones destroyed, so the grid ends up empty.
            if (defenceList != null)
            {
                // The template is switched on before cloning so that the clones start active, and
                // it is hidden again once all entries are cloned.
                baseSlot.gameObject.SetActive(true);
                elementViewScript.Initialize();

                foreach (ArenaOpponentInformation defence in defenceList )
                {
                    GameObject newDefence = UtilFunctions.MakeClone(baseSlot.gameObject);
                    ArenaOpponentUserSlot slot = newDefence.GetComponent<ArenaOpponentUserSlot>();
                    slot.Initialize(defence);

                    slotList.Add(slot);
                }

                baseSlot.gameObject.SetActive(false);
            }
        }


        elementViewScript.Reposition();
        loading.SendMessage("SetDestroy");
    }
}
