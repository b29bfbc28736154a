/*
 * Drives the ranked battle menu. Toggles choose a match type, which is stored on the network
 * manager and saved to PlayerPrefs. The battle button shows the connecting screen and starts a
 * coroutine. That coroutine waits until unit, weapon, character and config data have loaded, then
 * lists matches for this server version and domain and hands the result to TryToJoin. OnEnable
 * restores the saved toggle selection.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.Networking.Match;
using UnityEngine.Networking;

using PlayerUnitsModule;
using WeaponModule;
using CharacterModule;

public class BattleMenu : MonoBehaviour {
	public UILabel BattleTitleLabel;
	public UILabel BattleDescriptionLabel;

	/// <summary>
	/// Falls back to VictoryPointControl when no type was chosen. It saves the type under the key
	/// OnEnable reads back, then shows the connecting screen before the search starts.
	/// </summary>
	public void OnBattleClicked(){
		NGNetworkManager.instance._matchCategory = MatchCategory.RankedMatch;
		if(NGNetworkManager.instance._matchType == MatchType.None)
		{
			NGNetworkManager.instance._matchType = MatchType.VictoryPointControl;
		}
		PlayerPrefs.SetString("ranked_match_type", NGNetworkManager.instance._matchType.ToString());
		PlayerPrefs.Save();
		GUIManager.instance.ShowConnectingScreen(MatchCategory.RankedMatch);
		StartCoroutine(FindMatches());
	}

	/// <summary>
	/// Does nothing until the network manager exists. The saved type is matched against toggle
	/// GameObject names, so each toggle must be named after a MatchType member.
	/// </summary>
	void OnEnable() {
		if(!NGNetworkManager.instance) {
			return;
		}
		var _currentMatchType = PlayerPrefs.GetString("ranked_match_type", MatchType.VictoryPointControl.ToString());
		if(_currentMatchType == "none")
		{
			_currentMatchType = MatchType.VictoryPointControl.ToString();
		}

		// The true argument includes inactive children. instantTween is set only around each Set
		// call so the state changes without animation. Clearing all toggles first leaves only
		// those named after the saved type switched on.
		var _toggles = GetComponentsInChildren<UIToggle>(true);
		for(int i = 0; i < _toggles.Length; ++i) {
			var _toggle = _toggles[i];
			_toggle.instantTween = true;
			_toggle.Set(false);
			_toggle.instantTween = false;
		}

		for(int i = 0; i < _toggles.Length; ++i) {
			var _toggle = _toggles[i];
			if(_toggle.name == _currentMatchType) {
				_toggle.instantTween = true;
				_toggle.Set(true);
				_toggle.instantTween = false;
			}
		}
	}

	/// <summary>
	/// Polls once per frame for each data set in turn. It starts the matchmaker only if none is
	/// running, then requests the first page of up to 20 matches.
	/// </summary>
	IEnumerator FindMatches() {
		while(!PlayerUnitsManager.playerUnitsLoaded) {
			yield return null;
		}
		while(!WeaponManager.weaponStatsLoaded) {
			yield return null;
		}
		while(!CharacterManager.characterStatsLoaded) {
			yield return null;
		}
		while(!ConfigData.ConfigsLoaded()) {
			yield return null;
		}

		AnalyticsEventSender.MatchmakingStarted();

		var _netManager = NGNetworkManager.instance;
		if(_netManager.matchMaker == null) {
			_netManager.StartMatchMaker();
		}
		var req = new ListMatchRequest();
		req.pageNum = 0;
		req.pageSize = 20;
		// With serverVersion 12 the filter is "v12--", so only matches whose names carry this
		// version prefix are listed.
		req.nameFilter = "v" + NGNetworkManager.serverVersion + "--";
		req.domain = NGNetworkManager.server_domain;
		_netManager.matchMaker.ListMatches (req, OnMatchListReceived);
	}

	/// <summary>
	/// A null response or match list sends the same request again with this method as the callback,
	/// so it keeps retrying until a list arrives.
	/// </summary>
	void OnMatchListReceived(ListMatchResponse response) {
		if(response == null || response.matches == null) {
			NGNetworkManager.instance.matchMaker.ListMatches(new ListMatchRequest { pageNum = 0, pageSize = 20, nameFilter = "v" + NGNetworkManager.serverVersion + "--", domain = NGNetworkManager.server_domain }, OnMatchListReceived);
		} else {
			NGNetworkManager.instance.TryToJoin(response);
		}
	}

	/// <summary>
	/// UI callback for the match type toggles. When a toggle turns on, its name is parsed into
	/// _matchType, the title and description labels are updated and the toggle's label is made
	/// bold. When it turns off, the label goes back to normal. If parsing fails, an error is logged
	/// and the switch runs on whatever _matchType holds afterwards.
	/// </summary>
	public void Toggle(UIToggle toggle) {
		if(!NGNetworkManager.instance)  {
			return;
		}
		if(!toggle)  {
			return;
		}
		UILabel _label = toggle.GetComponentInChildren<UILabel>();
		if(toggle.value) {
			if (!ToolKit.TryParseEnum<MatchType>(ref NGNetworkManager.instance._matchType, toggle.name))
			{
				Debug.LogError("Invalid match type toggled " + toggle.name);
			}
			switch(NGNetworkManager.instance._matchType)
			{
				case MatchType.DestroyHQ:
				{
					if(BattleTitleLabel) {
						BattleTitleLabel.text = "DESTROY HQ";
					}
					if(BattleDescriptionLabel) {
						BattleDescriptionLabel.text = "Destroy Opponent's HQ to win the battle.";
					}
				}
				break;
				// Any type other than DestroyHQ, including unknown values, shows the Victory Point
				// Control text.
				case MatchType.VictoryPointControl: // same as default
				default:
				{
					if(BattleTitleLabel) {
						BattleTitleLabel.text = "VICTORY POINT CONTROL";
					}
					if(BattleDescriptionLabel) {
						BattleDescriptionLabel.text = "Capture Victory Point in the middle to diminish opponent's battle points.";
					}
				}
				break;
			}
			if(_label) {
				_label.fontStyle = FontStyle.Bold;
			}
		} else {
			if(_label) {
				_label.fontStyle = FontStyle.Normal;
			}
		}
	}
}
