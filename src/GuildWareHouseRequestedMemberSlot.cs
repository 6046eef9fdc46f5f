/*
 * Displays one guild member in a warehouse request list with level, name and leader face, plus a
 * check marker switched by Select and UnSelect.
 */
using UnityEngine;

public class GuildWareHouseRequestedMemberSlot : MonoBehaviour
{
    public UITexture face = null;
    public UILabel lv = null;
    public UILabel name = null;
    public GameObject check = null;

    /// <summary>
    /// Set only by Initialize; ID and GetName read it directly, so they need Initialize to have run
    /// first.
    /// </summary>
    private GuildMemberInformation memberinfo = null;

    public long ID
    {
        get
        {
            return memberinfo.nfguid;
        }
    }

    public string GetName
    {
        get
        {
            return memberinfo.name;
        }
    }

    public void Initialize(GuildMemberInformation info)
    {
        memberinfo = info;

        if (lv != null)
        {
            lv.text = string.Format("Lv {0}", memberinfo.level);
        }

        if(name != null)
        {
            name.text = memberinfo.name;
        }

        if(face != null)
        {
            // Clearing the texture first lets UpdateFace fill it, since UpdateFace skips a slot
            // that already has a texture.
            face.mainTexture = null;

            LoadFaceIcons textureLoader = UtilFunctions.GetTextureLoader();
            // Like UpdateFace, this skips the request when leaderInfo is null.
            if (memberinfo.leaderInfo != null)
                textureLoader.RequestHeroFace(memberinfo.leaderInfo.FACE);
            // The face appears now only if the loader already holds it; otherwise the slot stays
            // blank after this call.
            UpdateFace();

            face.gameObject.SetActive(true);
        }
    }

    protected void UpdateFace()
    {
        if (face == null)
            return;

        // An existing texture is kept, so repeated calls never replace a face already shown.
        if (face.mainTexture != null)
            return;

        if (face != null && memberinfo.leaderInfo != null)
        {
            LoadFaceIcons textureLoader = UtilFunctions.GetTextureLoader();
            var texture = textureLoader.GetFace(memberinfo.leaderInfo.FACE);

            if (texture != null)
                face.mainTexture = texture;
        }
    }

    public void Select()
    {
        if (check == null)
            return;

        check.SetActive(true);
    }

    public void UnSelect()
    {
        if (check == null)
            return;

        check.SetActive(false);
    }
}
