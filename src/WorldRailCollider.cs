/*
 * Overlays UI buttons on the 3D rails: AddTouch clones a button per registered rail, and each
 * frame Update projects each rail's world position through the main camera into the UI camera.
 * Only buttons of the current act stay active. Button presses go to the owning container through
 * OnRailTouch, and OnPress exposes the press state that WorldMapGrid polls for dragging.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class WorldRailTouchScript : MonoBehaviour {
    protected class CRailRectInfo {
        public GameObject railObject;

        public WorldMapRailContainer railContainer;

        public int act;
        public int stage;

        public DUNGEON_DIFFICULTY difficult;
    }

  public GameObject railTouchBase;
	public GameObject railTouchBase_Hell;
  public bool isPressed = false;

  /// <summary>
  /// Keyed by the cloned button, so each registration gets its own entry.
  /// </summary>
  protected Dictionary<UIButton, CRailRectInfo> railInfos = new Dictionary<UIButton, CRailRectInfo>();

  /// <summary>
  /// Keys are copied to an array before the button objects are destroyed, then the map is emptied.
  /// </summary>
  public void Clear() {
    UIButton[] tortalKeys = railInfos.Keys.ToArray();
    foreach (var key in tortalKeys) {
        Destroy(key.gameObject);
    }

    railInfos.Clear();
  }

  public void AddTouch(WorldMapRailContainer rail, int Act, int Stage, DUNGEON_DIFFICULTY difficult, GameObject railObj) {
		GameObject railTouchPrefab = difficult == DUNGEON_DIFFICULTY.HELL ? railTouchBase_Hell : railTouchBase;

		// The prefab is activated only for the clone, so the clone starts active while the
		// template stays hidden.
		railTouchPrefab.SetActive(true);
		GameObject touchObj = UtilFunctions.MakeClone(railTouchPrefab);
		railTouchPrefab.SetActive(false);

     UIButton uiButton = touchObj.GetComponent<UIButton>();
	  // Buttons are named act_stage, for example 3_2.
	  uiButton.name = "" + Act.ToString() + "_" + Stage.ToString();

    CRailRectInfo info = new CRailRectInfo();

    info.railObject = railObj;
    info.railContainer = rail;
    info.act = Act;
    info.stage = Stage;
		info.difficult = difficult;

    railInfos.Add(uiButton, info);

	}

  public void OnRailTouch(UIButton btn)
  {
    if(railInfos.ContainsKey(btn) == true)
    {
      CRailRectInfo info = railInfos[btn];

      info.railContainer.OpenStageFromTouch(info.stage);

      return;
    }
  }

  void Update()
  {
    WorldMapScript worldMap = UtilFunctions.GetWorldMapScript();
    WorldInfoScript worldInfo = worldMap.GetWorldInfo();

    Camera uiCam = UICamera.mainCamera;
    Camera RenderCam = Camera.main;

    if (RenderCam == null || uiCam == null)
    {
      return;
    }

    int worldAct = worldInfo.ACT;

    foreach (var kv_pair in railInfos)
    {
      var button = kv_pair.Key;
      var info = kv_pair.Value;

      var screenPos = RenderCam.WorldToScreenPoint(info.railObject.transform.position);

      Vector3 touchPos = uiCam.ScreenToWorldPoint(screenPos);

      button.transform.position = touchPos;

      if(worldAct != info.railContainer.ACT)
      {
        button.gameObject.SetActive(false);
      }
      else
      {
        button.gameObject.SetActive(true);
      }
    }
  }

  private void OnPress(bool bPressed)
  {
    isPressed = bPressed;
    if (isPressed)
      Debug.Log("Pressed");
    else
      Debug.Log("Released");
  }
}

/// <summary>
/// Forwards press and release from another object to the shared isPressed flag.
/// </summary>
public class WorldRailTouchSlot : MonoBehaviour {
  public WorldRailTouchScript worldRailTouchScript;

  private void OnPress(bool bPressed)
  {
    worldRailTouchScript.isPressed = bPressed;
  }
}
