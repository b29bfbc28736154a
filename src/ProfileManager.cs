/*
 * Keeps the player's profile in static fields and syncs it with the game server from a single
 * persistent component. At Start it waits for the network manager and the configs, then fetches
 * the profile, clamps and stores its values and sets up the free chest state. It then raises
 * OnProfileLoaded and either hides the loading screen or starts the first-time tutorial. Saves
 * post the profile as JSON, wait until loading ends, and are sent only after a load request
 * returned without an error. Every request carries the headers from GetWWWHeader, whose token is
 * refreshed whenever the app resumes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ProfileManager : MonoBehaviour
{
	private static ProfileManager _instance;
	/// <summary>
	/// Stays empty until the profile loads; it is sent as the x-token header and replaced by
	/// RenewToken.
	/// </summary>
	internal static string m_ServerToken = string.Empty;
	internal static string m_PlayerId = string.Empty;
	internal static string m_PlayerName;
	internal static string m_clanId = string.Empty;
	internal static string m_clanName = string.Empty;
	/// <summary>
	/// A placeholder used until LoadPlayerData overwrites it with the clamped server score.
	/// </summary>
	internal static int m_PlayerMedals = 1000;
	internal static int m_PlayerXP = 0;
	internal static int m_PlayerRank = 1;
	private static int _PlayerGold = 0;
	/// <summary>
	/// Each currency setter raises OnCurrencyUpdate only when the value actually changes; assigning
	/// the current value does nothing.
	/// </summary>
	internal static int m_PlayerGold
	{
		get {
			return _PlayerGold;
		}
		set {
			if (_PlayerGold != value) {
				_PlayerGold = value;
				if (OnCurrencyUpdate != null)
				{
					OnCurrencyUpdate();
				}
			}
		}
	}
	private static int _PlayerSilverKeys = 0;
	internal static int m_PlayerSilverKeys
	{
		get
		{
			return _PlayerSilverKeys;
		}
		set
		{
			if (_PlayerSilverKeys != value)
			{
				_PlayerSilverKeys = value;
				if (OnCurrencyUpdate != null)
				{
					OnCurrencyUpdate();
				}
			}
		}
	}
	private static int _PlayerGoldenKeys = 0;
	internal static int m_PlayerGoldenKeys
	{
		get
		{
			return _PlayerGoldenKeys;
		}
		set
		{
			if (_PlayerGoldenKeys != value)
			{
				_PlayerGoldenKeys = value;
				if (OnCurrencyUpdate != null)
				{
					OnCurrencyUpdate();
				}
			}
		}
	}

	internal static int m_LastResultMedals = 0;
	internal static int m_LastResultXP = 0;
	internal static int m_LastResultGold = 0;
	internal static int m_LastResultSilverKeys = 0;
	internal static int m_LastResultGoldenKeys = 0;
	internal static int m_days = 0;
	internal static int m_sessions = 0;
	internal static int m_CampaignProgress = 0;
	internal static bool m_LastResultWin = false;
	internal static bool m_TutorialCompleted = false;
	
	/// <summary>
	/// Cleared when the live instance is destroyed, so subscribers must register again if the
	/// manager is recreated.
	/// </summary>
	internal static Action OnProfileLoaded = null;
	internal static Action OnCurrencyUpdate = null;
	
	internal static ProfileManager Instance
	{
		get
		{
			return _instance;
		}
	}

	internal Boolean Loaded
	{
		get
		{
			return _loaded;
		}
	}
	
	internal static bool day1XPBoost 
	{
		get
		{
			// Returns false when no instance exists, because the Unity object test on Instance
			// fails first.
			return Instance && Instance.m_day1XPBoost;
		}
	}
	
	protected bool m_day1XPBoost = false;

	private bool _loading;
	private bool _loaded;
	private bool _nameChanged;
	
	public void OnNameChange()
	{
		_nameChanged = true;
		SavePlayerName();
	}

	private void SavePlayerName()
	{
		// The name is read from the lobby's input field, so LobbyMainMenu.instance must exist when
		// a name change is reported.
		m_PlayerName = LobbyMainMenu.instance.playerNameInput.value;
		SavePlayer();
		_nameChanged = false;
	}
	
	internal void SavePlayer()
	{
		StartCoroutine(SavePlayerData());
	}

	private void Awake()
	{
		if (_instance)
		{
			Destroy(gameObject);
			return;
		}
		_instance = this;
		// The device name is the default name until the server returns a non-empty one.
		m_PlayerName = SystemInfo.deviceName;
		ToolKit.DontDestroyOnLoad(gameObject);
	}

	private void Start()
	{
		StartCoroutine(LoadPlayerData());
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
			OnProfileLoaded = null;
		}
	}

	private IEnumerator LoadPlayerData()
	{
		AnalyticsEventSender.StartLoading("Authenticating", "PRE");
		
		// It is possible for the network to not be created up yet. Test for it.
		while (!NGNetworkManager.instance)
		{
			yield return null;
		}
		GUIManager.instance.ShowLoadingScreen();
		// While this is true, any SavePlayerData coroutine waits, so saves requested during the
		// load are sent afterwards.
		_loading = true;

		while (!ConfigData.ConfigsLoaded())
		{
			yield return null;
		}

		Dictionary<string, string> header = GetWWWHeader();
		WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/player", null, header);
		yield return www;
		// On error the coroutine ends with _loaded still false, so later saves send nothing and
		// OnProfileLoaded is not raised.
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.LogError("Player data returned error on loading: " + www.error, 0);
			_loading = false;
			yield break;
		}
		else
		{
			JSONObject json = new JSONObject(www.text, -2, false, false);
			// If the text does not parse, the profile fields keep their previous values, but the
			// load is still marked complete below.
			if(json)
			{
				m_PlayerId = json.GetString("playerId", string.Empty);
				m_ServerToken = json.GetString("token", string.Empty);
				m_clanId = json.GetString("clan", string.Empty);

				if (!string.IsNullOrEmpty(json.GetString("name", string.Empty))) {
					m_PlayerName = json.GetString("name", string.Empty);
					LobbyMainMenu.instance.playerNameInput.value = m_PlayerName;
					LobbyMainMenu.instance.UpdateClanNameLabel(string.Empty);
				}
				else
				{
					// An empty server name causes the device name to be saved; this save waits
					// until _loading is cleared.
					StartCoroutine(SavePlayerData());
				}
				
				// Server values are clamped into fixed ranges; for example, gold of -5 becomes 0
				// and silver keys of 1500 become 1000.
				m_PlayerMedals = Mathf.Clamp(json.GetInt("score", 0), 0, 100000);
				m_PlayerXP = Mathf.Clamp(json.GetInt("xp", 0), 0, 200000);
				m_CampaignProgress = Mathf.Clamp(json.GetInt("campaign_progress", 0), 0, 100000);
				m_PlayerGold = Mathf.Clamp(json.GetInt("gold", 0), 0, 1000000000);
				m_PlayerSilverKeys = Mathf.Clamp(json.GetInt("silver_keys", 0), 0, 1000);
				m_PlayerGoldenKeys = Mathf.Clamp(json.GetInt("golden_keys", 0), 0, 1000);
				
				// The rank is derived from the clamped XP through the rank config, which is
				// available because of the config wait above.
				m_PlayerRank = GetRankForXP(m_PlayerXP);
				
				m_LastResultMedals = 0;
				m_LastResultXP = 0;
				m_LastResultGold = 0;
				m_LastResultSilverKeys = 0;
				m_LastResultGoldenKeys = 0;
				m_TutorialCompleted = json.GetBool("tutorial_completed", false);
				
				// The session count chooses the analytics event below: fewer than one session
				// reports a new player.
				json.GetField(ref m_sessions, "sessions");
				
				if (json.HasField("free_chest"))
				{
					JSONObject freeChestData = json["free_chest"];
					// The timestamp is a string of seconds since the Unix epoch; a value that does
					// not parse treats the chest as received now.
					string timerString = freeChestData.GetString("timestamp", "0");
					long timer = 0;
					DateTime lastChestReceived;
					if (!long.TryParse(timerString, out timer))
						lastChestReceived = DateTime.UtcNow;
					else
						lastChestReceived = UnixTimeStampToDateTime(timer);
					
					int chestsInStack = freeChestData.GetInt("stack", 0);
					FreeChestManager.InitChestStatus(lastChestReceived, chestsInStack);
				}
				else
				{
					FreeChestManager.initToDefault = true;
					FreeChestManager.InitToDefault();
				}
			   
				NotificationManager.Instance.ClearReceivedNotifications();

				TenjinSendSessionStartEvent(m_sessions < 1);
			}
		}

		// Remove the guard
		_loading = false;
		_loaded = true;

		if (OnProfileLoaded != null)
		{
			OnProfileLoaded();
		}
		
		// Both branches hide the loading screen; an unfinished tutorial then sets up a tutorial
		// match and starts the first-time tutorial.
		if (m_TutorialCompleted)
		{
			GUIManager.instance.HideLoadingScreen();
		}
		else
		{
			GUIManager.instance.HideLoadingScreen();

			// setup a fake network game
			NGNetworkManager.instance.SetupTutorialMatch();
			GUIManager.instance.ShowConnectingScreen(MatchCategory.Tutorial);

			TutorialManager.Instance.StartTutorial(TutorialManager.TutorialType.FTUE);
		}

		AnalyticsEventSender.EndLoading();
	}
	
	private IEnumerator SavePlayerData()
	{
		while (_loading)
		{
			yield return null;
		}
		// Nothing is sent unless a load reached its end; in that case the coroutine simply
		// finishes.
		if (_loaded)
		{
			JSONObject bundle = new JSONObject(JSONObject.Type.OBJECT);

			bundle.AddField("name", m_PlayerName); 
			bundle.AddField("score", m_PlayerMedals);
			bundle.AddField("xp", m_PlayerXP);
			bundle.AddField("gold", m_PlayerGold);
			bundle.AddField("silver_keys", m_PlayerSilverKeys);
			bundle.AddField("golden_keys", m_PlayerGoldenKeys);
			bundle.AddField("campaign_progress", m_CampaignProgress);
			bundle.AddField("tutorial_completed", m_TutorialCompleted);
			
			// The server receives the fields wrapped in an object under the key "bundle".
			JSONObject container = new JSONObject(JSONObject.Type.OBJECT);
			container.AddField("bundle", bundle);

			Dictionary<string, string> header = GetWWWHeader();
			header.Add("Content-Type", "application/json");
			header.Add("Content-Length", Encoding.UTF8.GetByteCount(container.ToString()) + string.Empty);

			UTF8Encoding encoding = new UTF8Encoding();
			// Passing a body makes WWW send a POST to this player's update path.
			WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/player/update/" + m_PlayerId, encoding.GetBytes(container.ToString()), header);
			yield return www;
			
			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.LogError("Player data returned error on saving: " + www.error, 0);
			}

			// This runs whether or not the save failed, cancelling all pending notifications and
			// rescheduling the free chest reminder.
			NotificationManager.Instance.ScheduleAllLocalNotifications(true);
		}
	}

	internal static Dictionary<string, string> GetWWWHeader()
	{
		// A new dictionary is built on every call, so callers may add their own keys without
		// duplicating keys from earlier requests.
		Dictionary<string, string> header = new Dictionary<string, string>();

		header.Add("x-dev", SystemInfo.deviceUniqueIdentifier);
		header.Add("x-token", m_ServerToken);
		
		header.Add("x-name", m_PlayerName);

		return header;
	}
	
	private void OnApplicationPause(bool bPause)
	{
		if (bPause)
		{
		}
		else // unpaused
		{
			// Only a resume after a player id is known refreshes the token; pausing does nothing.
			if (!string.IsNullOrEmpty(m_PlayerId))
			{
				StartCoroutine(RenewToken());
			}
		}
	}

	private bool m_RenewingToken = false;

	private IEnumerator RenewToken()
	{
		// Overlapping renewals are refused, so two responses cannot both set the token.
		if (m_RenewingToken)
		{
			Debug.LogError("Trying to Renew token while previous renewal pending", 0);
			yield break;
		}

		if (m_PlayerId == string.Empty)
		{
			Debug.LogError("Trying to Renew token without player id", 0);
			yield break;
		}
		
		m_RenewingToken = true;

		WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/player/renew_token/" + m_PlayerId, null, GetWWWHeader());
		yield return www;
		
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.LogError("/player/renew_token error: " + www.error, 0);
		}
		JSONObject json = new JSONObject(www.text, -2, false, false);
		// The token is replaced only on success; after an error the old token stays in use.
		if(json && string.IsNullOrEmpty(www.error))
		{
			m_ServerToken = json.GetString("token", string.Empty);
		}

		m_RenewingToken = false;
		
		// Every renewal, even a failed one, reports a returning-player session.
		TenjinSendSessionStartEvent(false);
	}

	#region Ranks

	internal static string GetRankIconNameForXP(int xp)
	{
		return GetRankIcon(GetRankForXP(xp));
	}
	
	internal static string GetRankIcon(int rank)
	{
		// Ranks below 10 are zero-padded; for example, 7 gives Rank_07 and 12 gives Rank_12.
		return "Rank_" + (rank >= 10 ? string.Empty : "0") + rank;
	}

	internal static int GetRankForXP(int xp)
	{
		return ConfigData.GetRankConfig().GetRankForXP(xp);
	}

	internal static int GetXPForRank(int rank)
	{
		return ConfigData.GetRankConfig().GetXPForRank(rank);
	}

	#endregion

	#region Tenjin and Misc
	
	private static DateTime UnixTimeStampToDateTime( long unixTimeStamp )
	{
		DateTime dtDateTime = new DateTime(1970,1,1,0,0,0,0, System.DateTimeKind.Utc);
		// Seconds are turned into milliseconds, so 90 adds 90000 ms to the epoch.
		dtDateTime = dtDateTime.AddMilliseconds(unixTimeStamp * 1000);
		return dtDateTime;
	}

	private static void TenjinSendSessionStartEvent(bool newPlayer)
	{
		Tenjin instance = Tenjin.getInstance(Loader._TenjinAPIKey);
		instance.SendEvent(newPlayer ? "NewPlayerLogin" : "OldPlayerLogin");
	}
	#endregion
}
