/*
 * Coroutine that fills HeroSpots with hero models. It collects prefab names from a pending-result
 * object's player list, or, when that object is absent, from the ScenarioPlayer's entry party. It
 * loads them through the asset bundle manager and places one per spot in list order. A hero whose
 * costume style is not NONE uses its FACE name instead of the default prefab. ActivateObj is
 * switched on at the end whether or not any hero loaded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScenarioPartyLoader : MonoBehaviour 
{
    public GameObject[]    HeroSpots;
    public GameObject      ActivateObj;

	public IEnumerator Initialize () 
    {
        GameObject[] prefabs            = null;
        List<string> heroes             = new List<string>(8);

        GameObject pendingResultObj     = GameObject.Find("PendingResultInfo");
        if(pendingResultObj){
            ResultPendingInfoComp pendingResultInfo = pendingResultObj.GetComponent<ResultPendingInfoComp>();

            foreach(ResultPendingInfo.PLAYER_INFO pi in pendingResultInfo.info.players)
            {
                string prefabString         = GameDataTable.Instance().GetHeroInfo(pi.vnum).PREFAB;

                // Only heroes found in UserDataManager's charInfo can switch to a costume name;
                // the others keep the table prefab.
                if(UserDataManager.Instance().charInfo.ContainsKey(pi.id))
                {
                    CharacterInformation hero = UserDataManager.Instance().charInfo[pi.id];
                    if(hero.show_style != CostumeState.NONE)
                    {
                        prefabString        = hero.FACE;
                    }
                }
                UnityEngine.Debug.Log(string.Format("[Party] {0} - {1}", pi.vnum, prefabString));
                heroes.Add(prefabString);
            }
        }else{
            GameObject scenarioPlayer       = GameObject.Find("ScenarioPlayer");
            if(scenarioPlayer != null)
            {
                ScenarioPlayer comp         = scenarioPlayer.GetComponent<ScenarioPlayer>();
                if(comp != null && comp.currentPartyInfo != null)
                {
                    Party enterParty          = comp.currentPartyInfo.enterParty;
                    long[] ids                = { enterParty.slot0, enterParty.slot1, enterParty.slot2, enterParty.slot3, enterParty.slot4, enterParty.slot5, enterParty.slot6, enterParty.slot7 };

                    for (int i = 0; i < 8; i++)
                    {
                        // Slots with id 0 are skipped, so the names are packed. With slots 0 and 2
                        // filled, heroes holds two entries and they go to spots 0 and 1.
                        if (ids[i] == 0) continue;

                        CharacterInformation charInfo   = comp.currentPartyInfo.charInfos[ids[i]];
                        string prefabString             = charInfo.proto.PREFAB;

                        if(charInfo.show_style != CostumeState.NONE)
                        {
                            prefabString                = charInfo.FACE;
                        }
                        UnityEngine.Debug.Log(string.Format("[Party] {0} - {1} - ", i, charInfo.vnum, prefabString));

                        heroes.Add(prefabString);
                    }
                }
            }
        }
        if(0 < heroes.Count)
        {
		    // The load runs only when there is at least one name. Otherwise prefabs stays null and
		    // the spots are left untouched.
		    yield return StartCoroutine( AssetBundleManager.Instance().LoadHeros(heroes.ToArray(), (inPrefabs) => { prefabs = inPrefabs; }, false) );
        }
        if(prefabs != null)
        {
            for (int i = 0; i < HeroSpots.Length; i++)
            {
                // Existing heroes, inactive ones included, are removed from each spot first, so
                // spots beyond the loaded count end up empty.
                PlayerController[] olds = HeroSpots[i].GetComponentsInChildren<PlayerController>(true);
                foreach (PlayerController old in olds)
                    Destroy(old.gameObject);
    
                if (i < prefabs.Length)
                {
                    GameObject hero             = Instantiate(prefabs[i]) as GameObject;
                    PlayerController pc         = hero.GetComponent<PlayerController>();
                    // The controller is disabled, leaving the model for display only.
                    if (pc) pc.enabled          = false;

                    hero.transform.SetParent( HeroSpots[i].transform, false);
                    hero.AddComponent<SetupEnvironmentMaterial>();
                }
            }
        }
        if(ActivateObj)
        {
            ActivateObj.SetActive(true);
        }

        yield return null;
	}
}
