/*
 * Fills a friend entry with name, level and optional last-play text, keeping the friend's nfguid
 * as its UID.
 */
using UnityEngine;
using System.Collections;

public class FriendSlot : SlotBase {
    public UILabel levelLabel;
    public UILabel lastPlayTime;

    // A friend is no BaseInformation: the slot is filled through Initialize(FriendInformation).
    public override void Initialize(BaseInformation info)
    {
    }

    public void Initialize(FriendInformation info)
    {
        UID = info.nfguid;
        displayName.text = info.name;
        levelLabel.text = string.Format("Lv.{0}", info.level);

        // Slots without this label skip it.
        if (lastPlayTime != null)
            lastPlayTime.text = info.LastPlayTimeSpan;
    }

    IEnumerator SetThumbnail(string faceName)
    {
        // The portrait comes from the icon asset named faceName.
        portrait.mainTexture = AssetBundleManager.Instance().GetIcon(faceName);
        yield return null;
    }
}
