/*
 * Chat user card showing a player's name, level, guild and a leader-hero portrait, with
 * add-friend, visit and block/unblock actions. Initialize fills the labels, builds the portrait
 * from the leader's numbers, plays the open tween and syncs the block buttons with ChatManager's
 * mute state. OnBlock toggles that mute state and refreshes the buttons. AddFriendProcess runs
 * behind a flag so only one friend request is in flight.
 */
using UnityEngine;
using System.Collections;
using CSDataLibrary;

public class UserInfoSlot : MonoBehaviour {
	public HeroSlot portrait;
	public UILabel nickname;
	public UILabel level;
	public UILabel GuildName;
	public UITweener open_closeTweens;
	public GameObject BlockButton;
	public GameObject UnblockButton;

	/// <summary>
	/// Id of the player shown. OnBlock, OnVisit, UpdateBlockButton and AddFriendProcess all read
	/// it.
	/// </summary>
	protected long nfguid;
	private bool bRequestAddFriend;

	public void Initialize (string name, int leader_vnum, int leader_cnum, int level, long nfguid, string guildName) 
	{
		gameObject.SetActive (true);
		nickname.text = name;
		this.level.text = level.ToString();
		this.nfguid = nfguid;
		if (GuildName) {
			if (false == string.IsNullOrEmpty (guildName)) {
				GuildName.text = guildName;
			} else {
				GuildName.text = Localization.Get ("Text_Chat_NoGuild");
			}
		}
		
		// The portrait takes a BaseInformation, so a CharacterInformation is filled with only the
		// level and the leader's vnum and cnum.
		CharacterInformation charInfo = new CharacterInformation ();
		charInfo.level = level;
		charInfo.vnum = leader_vnum;
		charInfo.cnum = leader_cnum;
		
		portrait.Initialize ((BaseInformation)charInfo);

		// 트윈이 있다면, 실행
		if( open_closeTweens != null ) {
			open_closeTweens.PlayForward();
		}

		// Runs after nfguid is set, because the buttons reflect the mute state stored for that id.
		UpdateBlockButton ();
	}

	public void OnClose() {
		if( open_closeTweens != null ) {
			open_closeTweens.PlayReverse();
			// Deactivation is delayed by the tween's duration so the closing animation can play
			// out.
			Invoke( "InvokeClose", open_closeTweens.duration );
		} else {
			InvokeClose();
		}
	}
	
	void InvokeClose() {
		gameObject.SetActive(false);
	}
	
	public void OnAddFriend()
	{
		// Ignores taps while a request coroutine is still running.
		if (bRequestAddFriend)
			return;
		
		bRequestAddFriend = true;
		StartCoroutine (AddFriendProcess ());
	}

	public void OnBlock() 
	{
		// XOR with true flips the current state: muted (true ^ true) becomes false, unmuted
		// becomes true. So the same handler works for both block and unblock.
		bool value = true;
		
		// Blocking yourself is refused with a message and leaves the mute state untouched.
		if (nfguid == UserDataManager.Instance().userinfo.nfguid) {
			MessageBox.ShowOk ("Text_Chat_Cant_BlockMyself", (x) => { }, null, 150010, false, string.Empty, string.Empty, false);
			return;
		} 
		else 
		{
			bool bmute = ChatManager.Instance().IsMute(nfguid);
			bmute  = bmute ^ value;

			ChatManager.Instance().SetMute(nfguid, bmute);
			Debug.Log(string.Format("[OnBlock] {0} -> {1}", nfguid, bmute));
			UpdateBlockButton();
		}
	}

    public void OnVisit( GameObject btn)
    {
        // Own id is refused. A null world map script is reported with the in-battle message.
        if (UserDataManager.Instance().userinfo.nfguid == nfguid)
        {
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
	
	void UpdateBlockButton() 
	{
		// Exactly one of the two buttons is shown, when both are assigned: Block while not muted,
		// Unblock while muted.
		bool blocking = ChatManager.Instance ().IsMute (nfguid);
		if (BlockButton) {
			BlockButton.SetActive (false == blocking);
		}
		if (UnblockButton) {
			UnblockButton.SetActive (true == blocking);
		}
	}
		
	IEnumerator AddFriendProcess()
	{
		// A zero or own id ends early, and the flag is reset here because this path skips the
		// reset at the end.
		if (nfguid == 0 || UserDataManager.Instance ().userinfo.nfguid == nfguid) {
            yield return MessageBox.ShowOk("Text_Chat_Cant_RequestedAddFriend_Me", (bool r) => { return; }, null, 150010, false, string.Empty, string.Empty, false);
            bRequestAddFriend = false;

            yield break;
		}
		
		GameObject loading = UtilFunctions.GetLoadingProgress (0); // show loading
		bool bsuccess = false;
		// Network managers use the chat-specific request. The callback sets bsuccess before the
		// awaited coroutine finishes.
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
		
		if (bsuccess) {
            yield return MessageBox.ShowOk("Text_Chat_RequestedAddFriend", (bool r) => { return; }, null, 150010, false, string.Empty, string.Empty, false);
		}
		// The loading indicator is removed on success and on failure, and only success shows a
		// confirmation.
		loading.SendMessage ("SetDestroy");
		
		bRequestAddFriend = false;
	}
}
