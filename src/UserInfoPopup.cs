/*
 * Shows another player's profile (name, level, guild and face) with an optional open/close tween,
 * and offers add-friend and visit actions. Initialize asks the texture loader for the face, and
 * Update polls the loader each frame until the texture arrives. The add-friend coroutine and its
 * button handler share a flag that lets only one request run at a time.
 */
using UnityEngine;
using System.Collections;

public class UserInfoPopup : MonoBehaviour {
	public UITexture faceTex;
	public UILabel nickname;
	public UILabel level;
	public UILabel GuildName;
	public UITweener open_closeTweens;

	private string face_path;
	/// <summary>
	/// True while AddFriendProcess runs; every exit of that coroutine clears it, so taps that come
	/// during a request are ignored.
	/// </summary>
	private bool bRequestAddFriend;
	public long nfguid { get; private set; }
	
	public void Initialize(string name, string strFace, int level, long nfguid, string guildName)
	{
		gameObject.SetActive(true);
		nickname.text = name;
		this.level.text = level.ToString();
		this.nfguid = nfguid;

		// GuildName may be left unassigned; Unity's bool conversion is false then. An empty or
		// null guild name shows the localized no-guild text instead.
		if (GuildName) {
			if (false == string.IsNullOrEmpty (guildName)) {
				GuildName.text = guildName;
			} else {
				GuildName.text = Localization.Get ("Text_Chat_NoGuild");
			}
		}

		// Clearing the texture hides the previous player's face until the new one loads, and
		// setting a non-empty face_path lets Update start polling.
		faceTex.mainTexture = null;
		face_path = strFace;
		UtilFunctions.GetTextureLoader().RequestHeroFace(face_path);

		// 트윈이 있다면, 실행
		if( open_closeTweens != null )
		{
			open_closeTweens.PlayForward();
		}
	}

	public void OnClose()
	{
		if( open_closeTweens != null )
		{
			open_closeTweens.PlayReverse();
			// Hiding waits for the tween's duration, so the reverse animation finishes before the
			// object is deactivated.
			Invoke( "InvokeClose", open_closeTweens.duration );
		}
		else
		{
			InvokeClose();
		}
	}

	void InvokeClose()
	{
		gameObject.SetActive(false);
	}

	public void OnAddFriend()
	{
		if (bRequestAddFriend)
			return;

		bRequestAddFriend = true;
		StartCoroutine (AddFriendProcess ());
	}

    public void OnVisit()
    {
        if (UserDataManager.Instance().userinfo.nfguid == nfguid)
        {
            // Visiting yourself is refused. Below, a null world map script is reported with the
            // in-battle message.
            MessageBox.ShowOk(Localization.Get("Text_CantVisit_Own"), (bool _) => { return; }, null);
            return;
		}

        WorldMapScript w = UtilFunctions.GetWorldMapScript();
        if (w == null)
        {
            MessageBox.ShowOk(Localization.Get("Text_CantVisit_InBattle"), (bool _) => { return; }, null);
            return;
        }

        w.OpenOtherUser(nfguid);        
    }

	IEnumerator AddFriendProcess()
	{
		// A zero id or the player's own id ends the request early with a message, and the flag is
		// cleared so the button works again.
		if (nfguid == 0 || UserDataManager.Instance ().userinfo.nfguid == nfguid) {
            yield return MessageBox.ShowOk("Text_Chat_Cant_RequestedAddFriend_Me", (bool r) => { return; }, null, 150010, false, string.Empty, string.Empty, false);
            bRequestAddFriend = false;

			yield break;
		}	

		GameObject loading = UtilFunctions.GetLoadingProgress (0); // show loading
		bool bsuccess = false;
		// The network manager uses its chat-specific request, and any other manager uses the base
		// one. In both cases the callback sets bsuccess before the awaited coroutine ends.
		if (UserDataManager.Instance() is UserDataManagerNetwork) {
			UserDataManagerNetwork networkManager = UserDataManager.Instance() as UserDataManagerNetwork;
			yield return StartCoroutine(networkManager.RequestAddFriendForChat( nfguid, (isSuccess) => {
					bsuccess = isSuccess;
				})
			);
		} else {
			yield return StartCoroutine(UserDataManager.Instance().RequestAddFriend( nfguid, (isSuccess) => {
					bsuccess = isSuccess;
				})
			);
		}

		// Only success shows a confirmation. The loading indicator is removed whether or not the
		// request succeeded.
		if (bsuccess) {
            yield return MessageBox.ShowOk("Text_Chat_RequestedAddFriend", (bool r) => { return; }, null, 150010, false, string.Empty, string.Empty, false);
		}
		loading.SendMessage ("SetDestroy");
		
		bRequestAddFriend = false;
	}

	private void Update()
	{
		// face_path is set to null once the loader returns a texture, which stops the per-frame
		// lookup.
		if (false == string.IsNullOrEmpty (face_path)) {
			Texture tex = UtilFunctions.GetTextureLoader ().GetFace (face_path);
			if (tex != null) {
				faceTex.mainTexture = tex;
				face_path = null;
			}
		}
	}
}
