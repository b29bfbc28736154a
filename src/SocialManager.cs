/*
 * Initializes the Facebook SDK and, whenever the player is logged in after init or after login,
 * requests /me/friends and stores the returned data list. OnFriendsReceived fires after every
 * reply, whether it succeeded or failed, so listeners re-read GetFriendAmount. Instance is the
 * most recently awoken object.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// Facebook sign-in and the player's friend list.
/// </summary>
public class SocialManager : MonoBehaviour
{
    public static SocialManager Instance;
    public static Action OnFriendsReceived;

    List<object> _friends = new List<object>();

    void Awake()
    {
        Instance = this;
        if (!FB.IsInitialized)
        {
            // If the SDK was already initialized, OnInitComplete is not called here, so friends
            // load only after ConnectToFacebook.
            FB.Init(OnInitComplete);
        }
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    void OnInitComplete()
    {
        if (FB.IsLoggedIn)
        {
            FB.API("/me/friends", HttpMethod.GET, OnFriendsLoaded);
        }
    }

    public bool IsConnectedToFacebook()
    {
        return FB.IsInitialized && FB.IsLoggedIn;
    }

    public void ConnectToFacebook()
    {
        if (FB.IsInitialized && !FB.IsLoggedIn)
        {
            FB.LogInWithReadPermissions(new List<string> { "public_profile", "user_friends" }, OnLoggedIn);
        }
    }

    public int GetFriendAmount()
    {
        return _friends.Count;
    }

    void OnLoggedIn(ILoginResult result)
    {
        // The login result is not inspected; OnInitComplete checks IsLoggedIn, so a cancelled
        // login requests nothing.
        OnInitComplete();
    }

    void OnFriendsLoaded(IGraphResult result)
    {
        object data;
        // An error or an unexpected reply keeps the previous friend list and count.
        if (string.IsNullOrEmpty(result.Error) && result.ResultDictionary != null && result.ResultDictionary.TryGetValue("data", out data) && data is List<object>)
        {
            _friends = (List<object>)data;
        }
        if (OnFriendsReceived != null)
        {
            OnFriendsReceived();
        }
    }
}
