/*
 * Fills a friend-progress panel. The first entry's dungeon sets the stage title and floor label.
 * The grid is then rebuilt with one initialized clone of the template slot per entry, and the grid
 * and scroll view are laid out again.
 */
using UnityEngine;

public class TowerStageFriendInfo : MonoBehaviour {
	public FriendStageInfoSlot FriendSlotBase;
	public UIGrid Grid;
	public UIScrollView ScrollView;
	public UILabel Title;
	public UILabel Floor;
		
	public void Initialize(FriendStageInfo[] infos) {
		if(0 < infos.Length) {
			// Only the first entry is read for the header, so an empty array leaves the title and
			// floor unchanged.
			WorldDungeonRewardData data = GameDataTable.Instance().GetWorldDungeonInfo(infos[0].dungeon_id);
			if(Title)
				Title.text = Localization.Get(GameDataTable.Instance().GetStageName(data.world, data.act, data.stage, data.difficulty));
			if(Floor)
				Floor.text = data.stage.ToString();
		}
		if(Grid && FriendSlotBase) {
			var arr = Grid.GetComponentsInChildren<FriendStageInfoSlot>(true);
			for(int i = 0; i < arr.Length; ++i) {
				var slot = arr[i];
				if(slot != FriendSlotBase) {
					// Deactivating first hides the old slot at once, because Destroy only takes
					// effect at the end of the frame.
					slot.gameObject.SetActive(false);
					Destroy(slot.gameObject);
				}
			}

			int position = 0;
			foreach(var info in infos) {
				var go = UtilFunctions.MakeClone(FriendSlotBase.gameObject, false);
				// Names use a two-digit index, e.g. position 3 gives 03_Info.
				go.name = string.Format("{0:D2}_Info", position);
				go.SetActive(true);

				var slot = go.GetComponent<FriendStageInfoSlot>();
				if(slot)
					slot.Initialize(info);
				
				++position;
			}
			Grid.Reposition();
			if(ScrollView)
				ScrollView.ResetPosition();
		}
	}

}
