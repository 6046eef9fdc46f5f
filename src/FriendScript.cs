using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Friend tabs. Lists are shown by broadcasting UpdateGrid with an array to the grid scripts below
/// this object.
/// </summary>
public class FriendScript : MonoBehaviour {
    public GameObject gameFriendPanel;
    public GameObject recommendListPanel;
    public GameObject addAwaitingScrollView;
    public GameObject requestFriendScrollView;
    public UIToggle[] toggleMenus;
    public GameObject bottomMenuNotify;

    void OnEnable()
    {
        StartCoroutine(StartOpenPanel());
    }

    IEnumerator StartOpenPanel()
    {
        // The tab selection is deferred one frame after enabling.
        yield return null;

        // Setting a toggle to the value it already has raises no change, so an already selected
        // tab is refreshed by a direct call.
        if (toggleMenus[0].value)
            OnSelectGameFriendTab(toggleMenus[0]);
        else
            toggleMenus[0].value = true;
    }

    void OnDisable()
    {
        // Both panels are hidden on disable, so the next open starts from the game friend tab
        // only.
        gameFriendPanel.SetActive(false);
        recommendListPanel.SetActive(false);
    }

    public void OnSelectGameFriendTab(UIToggle toggle)
    {
        gameFriendPanel.SetActive(toggle.value);
        if(toggle.value)
            RefreshGameFriendList();
    }

    public void OnSelectKakaoFriendTab(UIToggle toggle)
    {

    }

    public void OnSelectRecommendFriendTab(UIToggle toggle)
    {
        recommendListPanel.SetActive(toggle.value);
        if (toggle.value)
        {
            // The recommend tab always opens on the awaiting list, not on the sent requests list.
            requestFriendScrollView.SetActive(false);
            addAwaitingScrollView.SetActive(true);
            bottomMenuNotify.SetActive(false);

            RefreshRecommendFriendList();
            RefreshAddAwaitingList();
        }
    }

    public void OnSelectInviteFriendTab(UIToggle toggle)
    {

    }

    public void OnViewAddAwaitingList()
    {
        addAwaitingScrollView.SetActive(true);
        requestFriendScrollView.SetActive(false);
        StartCoroutine(StartRefreshAddAwaitingList());
    }

    public void OnViewRequestAddFriendList()
    {
        addAwaitingScrollView.SetActive(false);
        requestFriendScrollView.SetActive(true);
        StartCoroutine(StartRefreshRequestAddFriendList());
    }

    public void OnAcceptFriend(FriendSlot slot)
    {
        StartCoroutine(StartAnswerFriendRequest(true, slot.UID));
    }

    public void OnRefuseFirned(FriendSlot slot)
    {
        StartCoroutine(StartAnswerFriendRequest(false, slot.UID));
    }

    public void OnCancelRequest(FriendSlot slot)
    {
        StartCoroutine(StartCancelRequest(slot.UID));
    }

    public void OnDeleteFriend(FriendSlot slot)
    {
        StartCoroutine(StartDeleteFriend(slot.UID));
    }

    public void OnSendFriendship(FriendSlot slot)
    {

    }

    public void OnRequestAddFriend(GameObject obj)
    {
        StartCoroutine(StartRequestAddFriend(obj.GetComponent<FriendSlot>().UID));
        // The button is hidden at once, before the request finishes and whether or not it
        // succeeds.
        UtilFunctions.GetChildObjectByName(obj, "Button_RequestAdd", false).SetActive(false);
    }

    public void OnSortFriendByName()
    {
        var ret = from item in UserDataManager.Instance().friendInfos.Values
                  orderby item.name
                  select item;

        // BroadcastMessage reaches every UpdateGrid receiver under this object, not only the game
        // friend grid.
        gameObject.BroadcastMessage("UpdateGrid", ret.ToArray(), SendMessageOptions.DontRequireReceiver);
    }

    public void OnSortFriendByLastPlayTime()
    {
        var ret = from item in UserDataManager.Instance().friendInfos.Values
                  orderby item.lastPlayTime descending
                  select item;
        
        gameObject.BroadcastMessage("UpdateGrid", ret.ToArray(), SendMessageOptions.DontRequireReceiver);
    }

    public void RefreshRecommendFriendList()
    {
        // The recommend grid is emptied first, so stale entries are not shown while the request
        // runs.
        UtilFunctions.GetChildObjectByName(gameObject, "RecommendListPanel", false).BroadcastMessage("UpdateGrid", new List<FriendInformation>().ToArray(), SendMessageOptions.DontRequireReceiver);
        StartCoroutine(StartRefreshRecommendFriendList());
    }

    void RefreshGameFriendList()
    {
        StartCoroutine(StartRefreshFriendList());
    }

    void RefreshAddAwaitingList()
    {
        StartCoroutine(StartRefreshAddAwaitingList());
    }

    IEnumerator StartRefreshRecommendFriendList()
    {
        List<FriendInformation> recommendFriendList = null;

        yield return StartCoroutine(UserDataManager.Instance().GetRecommendFriendList((List<FriendInformation> r) =>
        {
            recommendFriendList = r;
        }));

        // With a null result the grid stays empty after the clear above.
        if(recommendFriendList != null)
            UtilFunctions.GetChildObjectByName(gameObject, "RecommendListPanel", false).BroadcastMessage("UpdateGrid", recommendFriendList.ToArray(), SendMessageOptions.DontRequireReceiver);
    }

    IEnumerator StartRefreshFriendList()
    {
        yield return StartCoroutine(UserDataManager.Instance().GetGameFriendList());
        // friendInfos is read only after the fetch coroutine has finished.
        gameObject.BroadcastMessage("UpdateGrid", UserDataManager.Instance().friendInfos.Values.ToArray(), SendMessageOptions.DontRequireReceiver);
    }

    IEnumerator StartRequestAddFriend(long target)
    {
        bool bsuccess = false;

        yield return StartCoroutine(UserDataManager.Instance().RequestAddFriend(target, (bool isSuccess) =>
        {
            bsuccess = isSuccess;
        }));

        if (bsuccess)
        {
            // 친구 신청을 보냈습니다.
            yield return MessageBox.ShowOk("친구 신청을 보냈습니다", _ => { });
        }
    }

    IEnumerator StartRefreshAddAwaitingList()
    {
        List<FriendInformation> awaitingList = null;
        yield return StartCoroutine(UserDataManager.Instance().GetAddAwaitingList((List<FriendInformation> r) =>
        {
            awaitingList = r;
        }));

        if (awaitingList != null && addAwaitingScrollView != null)
            addAwaitingScrollView.BroadcastMessage("UpdateGrid", awaitingList.ToArray(), SendMessageOptions.DontRequireReceiver);
    }

    IEnumerator StartRefreshRequestAddFriendList()
    {
        List<FriendInformation> addRequestList = null;
        yield return StartCoroutine(UserDataManager.Instance().GetRequestAddFriendList((List<FriendInformation> r) =>
        {
            addRequestList = r;
        }));

        if (addRequestList != null && requestFriendScrollView != null)
            requestFriendScrollView.BroadcastMessage("UpdateGrid", addRequestList.ToArray(), SendMessageOptions.DontRequireReceiver);
    }

    IEnumerator StartAnswerFriendRequest(bool answer, long targetNFGUID)
    {
        // The callback result is ignored. The message and refresh depend only on answer.
        yield return StartCoroutine(UserDataManager.Instance().AnswerToFriendAddRequest(answer, targetNFGUID, (bool b, string str) =>
        {

        }));

        if (answer)
        {
            //친구 신청을 받아들였습니다.
            yield return MessageBox.ShowOk("친구 신청을 수락하였습니다", _ => { });
        }
        else
        {
            // 친구 신청을 거절하였습니다.
            yield return MessageBox.ShowOk("친구 신청을 거절하였습니다", _ => { });
        }

        // The awaiting list is reloaded so the answered request drops out.
        yield return StartCoroutine(StartRefreshAddAwaitingList());
    }

    IEnumerator StartCancelRequest(long targetNFGUID)
    {
        yield return StartCoroutine(UserDataManager.Instance().CancelAddRequest(targetNFGUID));
        // 친구 신청을 취소하였습니다.
        yield return MessageBox.ShowOk("친구 신청을 취소하였습니다", _ => { });
        yield return StartCoroutine(StartRefreshRequestAddFriendList());
    }

    IEnumerator StartDeleteFriend(long targetNFGUID)
    {
        // This starts as true, so the deletion counts as successful if the callback is never
        // invoked.
        bool bsuccess = true;
        yield return StartCoroutine(UserDataManager.Instance().DeleteFriend(targetNFGUID, (bool isSuccess) => 
        {
            bsuccess = isSuccess;
        }));

        // On failure there is no message and no refresh.
        if (!bsuccess)
            yield break;

        // 친구를 삭제하였습니다.
        yield return MessageBox.ShowOk("친구를 삭제하였습니다", _ => { });
        yield return StartCoroutine(StartRefreshFriendList());
    }
}
