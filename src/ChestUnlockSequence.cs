/*
 * Runs the chest opening sequence as a state machine: tap to unlock, unlock animation, collect
 * gold, collect unit or command, collect keys, then end. NextState moves to the next value in enum
 * order, and ChangeState always runs ExitState on the old state before EnterState on the new one.
 * Entering USER_ACTION starts the server request coroutine alongside the tap screen. The reply
 * fills the collect labels and sets m_ServerCallDone, which PlayUnlockAnim waits on. Each collect
 * state reads its label and skips itself when there is nothing to show. A failed or error reply
 * jumps to END, which hides the dialogs and returns to NONE for the next start.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using CharacterModule;
using CommandModule;
using PlayerCommandsModule;
using PlayerUnitsModule;

public class ChestUnlockSequence : MonoBehaviour 
{
	/// <summary>
	/// Declaration order is the flow, because NextState picks the smallest value greater than the
	/// current one. Reordering members reorders the sequence.
	/// </summary>
	private enum UnlockState {
		NONE,
		START,
		USER_ACTION,
		UNLOCK_ANIM,
		COLLECT_GOLD,
		COLLECT_UNIT,
		COLLECT_KEYS,
		END,
	}
	
	[Header("Tap To Unlock")]
	public GameObject 			m_UnlockStartObj 		= null;
	public UISprite 			m_ChestSprite 			= null;
	public UIButton 			m_UnlockChestButton 	= null;
	public Animator				m_UnlockChestAnimator	= null;
	public UIPlaySound 			m_UnlockPlaySound 		= null;
	public AudioClip 			m_UnlockSoundFree 		= null;
	public AudioClip 			m_UnlockSoundPremium 	= null;

	[Header("Unlock Animation")]
	public GameObject 			m_UnlockAnimObj 		= null;
	public UISprite 			m_ChestOpenSprite 		= null;
	public UIButton 			m_UnlockAnimSkipButton 	= null;
	public Animator				m_UnlockBoomAnimator	= null;
	/// <summary>
	/// Set by the skip button, or by PlayUnlockAnim once the animator reaches a state tagged END.
	/// </summary>
	private bool 				m_SkipUnlockBoom 		= false;
	
	[Header("Collect Gold")]
	public GameObject 			m_CollectGoldObj 		= null;	
	public UILabel 				m_CollectGoldAmountLabel= null;
	public UIButton 			m_CollectGoldButton 	= null;
	
	[Header("Collect Unit")]
	public GameObject 			m_CollectUnitObj 		= null;
	public UIButton 			m_CollectUnitButton 	= null;
    public CardInfoPanel        m_CardInfoPanel         = null;
	public CardStars 			m_CollectUnitStars 		= null;
	public UILabel 				m_CollectUnitNameLabel 	= null;
    public UILabel              m_CollectUnitLevelLabel = null;
	public Animator				m_CollectUnitAnimator	= null;
	
	[Header("Collect Keys")]
	public GameObject 			m_CollectKeysObj 		= null;	
	public UILabel 				m_CollectKeysAmountLabel= null;
	public UIButton 			m_CollectKeysButton 	= null;
		
	private UnlockState 		m_State 				= UnlockState.NONE;
	/// <summary>
	/// Cleared on START and when the request starts. Set true only as the last step of a successful
	/// OnChestOpenResponse.
	/// </summary>
	private bool 				m_ServerCallDone		= false;

	/// <summary>
	/// Rank from the server reply, defaulting to 1. It feeds the unit reveal animator parameters.
	/// </summary>
	private int 				m_Stars 				= 1;
	
	void Start () 
	{ 
		if (m_UnlockChestButton) {
			// The three collect buttons only advance the sequence. Their screens are hidden by
			// ExitState.
			EventDelegate.Set (m_UnlockChestButton.onClick, OnUnlockChestTap);
		}
		if (m_UnlockAnimSkipButton) {
			EventDelegate.Set (m_UnlockAnimSkipButton.onClick, UnlockAnimSkip);
		}
		if (m_CollectGoldButton) {
			EventDelegate.Set (m_CollectGoldButton.onClick, NextState);
		}
		if (m_CollectUnitButton) {
			EventDelegate.Set (m_CollectUnitButton.onClick, NextState);
		}		
		if (m_CollectKeysButton) {
			EventDelegate.Set (m_CollectKeysButton.onClick, NextState);
		}		
	}
	
	void OnDestroy() {}
	void OnEnable() {}
	
	public void OnChestUnlockStartClicked() {
		// Starting is allowed only from NONE. END always moves on to NONE, so a finished sequence
		// can be started again.
		if (m_State != UnlockState.NONE) {
			return; // Already unlocking
		}
		
		ChangeState (UnlockState.START);
	}
	
	public void NextState()
	{
		if (m_State == UnlockState.NONE || m_State == UnlockState.END) {
			return;			
		}
		
		// Enum.GetValues returns values in ascending order, so COLLECT_GOLD moves to COLLECT_UNIT.
		// END is refused above because no value is greater and First would throw.
		ChangeState (System.Enum.GetValues (typeof(UnlockState)).Cast<UnlockState> ().First (e => e > m_State));
	}
	
	private void ChangeState(UnlockState _state)
	{
		// m_State is set before EnterState runs, so states that immediately call NextState or
		// ChangeState nest their transitions. Each one exits the new state correctly.
		ExitState (m_State);
		m_State = _state;
		EnterState (m_State);
	}
	
	private void ExitState(UnlockState _state)
	{
		switch (_state) {
		
		case UnlockState.NONE:
			break;
			
		case UnlockState.START:
			break;
			
		case UnlockState.USER_ACTION:
			NGUITools.SetActive (m_UnlockStartObj, false);
			// Disabling the animator matters because OnUnlockChestTap plays the tap animation only
			// while the animator is disabled.
			m_UnlockChestAnimator.enabled = false;
			// A second tap or a failed request leaves before the first tap's delayed step fires.
			CancelInvoke ("NextState");
			break;
			
		case UnlockState.UNLOCK_ANIM:
			NGUITools.SetActive (m_UnlockAnimObj, false);
			GUIManager.instance.HideDialog (GUIManager.Dialog.ChestUnlockDialog);
			break;
			
		case UnlockState.COLLECT_GOLD:
			NGUITools.SetActive (m_CollectGoldObj, false);
			break;
			
		case UnlockState.COLLECT_UNIT:
			NGUITools.SetActive (m_CollectUnitObj, false);
			// Enabled again in EnterState only after the Stars and RevealType parameters are set.
			m_CollectUnitAnimator.enabled = false;
			break;
			
		case UnlockState.COLLECT_KEYS:
			NGUITools.SetActive (m_CollectKeysObj, false);
			break;
			
		case UnlockState.END:
			break;
			
		}	
	}
	
	private void EnterState(UnlockState _state)
	{
		switch (_state) {
		
		case UnlockState.NONE:
			break;
			
		case UnlockState.START:

			// Resets the flag so that a reply from an earlier run does not count for this one.
			m_ServerCallDone = false;

			// Without a GUIManager or a selection, ChangeState(END) runs END and then NONE. The
			// NextState below then returns because the state is NONE. Otherwise NextState moves on
			// to USER_ACTION.
			if (!GUIManager.instance || ChestItem.m_SelectedItem == null) {
				ChangeState (UnlockState.END);
			} else {
				NGUITools.SetActive (m_UnlockStartObj, false);
			}
			NGUITools.SetActive (m_UnlockAnimObj, false);
			NGUITools.SetActive (m_CollectGoldObj, false);
			NGUITools.SetActive (m_CollectUnitObj, false);
			NGUITools.SetActive (m_CollectKeysObj, false);
			NextState ();
			break;
			
		case UnlockState.USER_ACTION:
			{
                ChestItem chestItem = ChestItem.m_SelectedItem;
                m_ChestSprite.spriteName = chestItem.m_Sprite.spriteName;
                // The open sprite name is the chest sprite name with "C" appended, for example
                // "Chest1" becomes "Chest1C".
                m_ChestOpenSprite.spriteName = chestItem.m_Sprite.spriteName + "C";

                // Free chests use the free clip and both key currencies use the premium clip. Any
                // other currency, or a missing clip, leaves the current clip unchanged.
                if (m_UnlockPlaySound != null) {
                    if (chestItem.m_Currency == InGameCurrency.FREE && m_UnlockSoundFree != null) {
                        m_UnlockPlaySound.audioClip = m_UnlockSoundFree;
                    }
                    if ((chestItem.m_Currency == InGameCurrency.SILVER_KEYS || chestItem.m_Currency == InGameCurrency.GOLDEN_KEYS) &&
                        m_UnlockSoundPremium != null) {
                        m_UnlockPlaySound.audioClip = m_UnlockSoundPremium;
                    }
                }
                GUIManager.instance.ShowDialog(GUIManager.Dialog.ChestUnlockDialog, true);
                NGUITools.SetActive(m_UnlockStartObj, true);

                // The request runs while the tap screen is shown, so the reply may arrive before
                // or after the player taps.
                StartCoroutine(RequestChestOpen());

                if (chestItem.m_Currency == InGameCurrency.FREE)
                    FreeChestManager.ChestOpened();
			}
			break;
			
		case UnlockState.UNLOCK_ANIM:
			m_SkipUnlockBoom = false;
			GUIManager.instance.ShowDialog (GUIManager.Dialog.ChestUnlockDialog, true);
			NGUITools.SetActive (m_UnlockAnimObj, true);
			StartCoroutine (PlayUnlockAnim ());
			break;
			
		case UnlockState.COLLECT_GOLD:
			// "+0" is the text OnChestOpenResponse writes for zero gold. Zero gold, or a missing
			// label, skips straight to COLLECT_UNIT.
			if (!m_CollectGoldAmountLabel || m_CollectGoldAmountLabel.text == "+0") {
				NextState ();
			} else {
				GUIManager.instance.ShowDialog (GUIManager.Dialog.CollectDialog, true);
				NGUITools.SetActive (m_CollectGoldObj, true);
			}
			break;
			
		case UnlockState.COLLECT_UNIT:
			// OnChestOpenResponse leaves the name empty when the reply has no unit or command, and
			// this skips the card reveal.
			if (!m_CollectUnitNameLabel || m_CollectUnitNameLabel.text == string.Empty) {
				NextState();
			} else {
				GUIManager.instance.ShowDialog (GUIManager.Dialog.CollectDialog, true);
				NGUITools.SetActive (m_CollectUnitObj, true);
				if (m_CollectUnitAnimator) {
					m_CollectUnitAnimator.SetInteger("Stars", m_Stars);
					// RevealType is one less than the rank, so a 3-star card sets Stars 3 and
					// RevealType 2.
					m_CollectUnitAnimator.SetInteger("RevealType", m_Stars - 1);
					m_CollectUnitAnimator.enabled = true;
				}
			}
			break;
			
		case UnlockState.COLLECT_KEYS:
			if (!m_CollectKeysAmountLabel || m_CollectKeysAmountLabel.text == "+0") {
				NextState ();
			} else {
				GUIManager.instance.ShowDialog (GUIManager.Dialog.CollectDialog, true);
				NGUITools.SetActive (m_CollectKeysObj, true);
			}
			break;
			
		case UnlockState.END:			
			// Both dialogs are hidden before returning to NONE, which lets
			// OnChestUnlockStartClicked start a new run.
			if (GUIManager.instance) {
				GUIManager.instance.HideDialog(GUIManager.Dialog.ChestUnlockDialog);
				GUIManager.instance.HideDialog (GUIManager.Dialog.CollectDialog);
			}
			ChangeState (UnlockState.NONE);
			break;
			
		}
	}
	
	/// <summary>
	/// Picks the boom trigger by currency: golden is premium, silver is common, and anything else
	/// is free. It then waits first for the server reply and then for skip or the end of the
	/// animation. It advances only if the state is still UNLOCK_ANIM, so a failed request that
	/// already ended the sequence does not advance it again.
	/// </summary>
	private IEnumerator PlayUnlockAnim() {

		if (m_UnlockBoomAnimator) {
			m_UnlockBoomAnimator.enabled = true;
			if(ChestItem.m_SelectedItem.m_Currency == InGameCurrency.GOLDEN_KEYS)
				m_UnlockBoomAnimator.SetTrigger ("PremiumBoom");
			else if (ChestItem.m_SelectedItem.m_Currency == InGameCurrency.SILVER_KEYS)
				m_UnlockBoomAnimator.SetTrigger ("CommonBoom");
			else m_UnlockBoomAnimator.SetTrigger ("FreeBoom");
			m_ChestOpenSprite.enabled = true;
		}
		
		// Wait for server response to allow reward popup.
		while (!m_ServerCallDone && m_State == UnlockState.UNLOCK_ANIM) {
			if (m_UnlockBoomAnimator) {
				
				// If end of animation, turn off opened sprite so that backdrop can be more visible
				AnimatorStateInfo info = m_UnlockBoomAnimator.GetCurrentAnimatorStateInfo(0);
				// Checks layer 0 only. The END tag is the signal, for both this loop and the next,
				// that the boom animation has finished.
				if (info.IsTag ("END")) {
					m_ChestOpenSprite.enabled = false;
				}
			}
			yield return null;
		}
		
		// Wait for skip or unlock animation end
		while (!m_SkipUnlockBoom && m_State == UnlockState.UNLOCK_ANIM) {
			// Yielding before the check means at least one frame passes here. With no animator,
			// the skip flag is set after that single frame.
			yield return null;
			if (m_UnlockBoomAnimator) {
				AnimatorStateInfo info = m_UnlockBoomAnimator.GetCurrentAnimatorStateInfo(0);
				m_SkipUnlockBoom = info.IsTag ("END");
			} else {
				m_SkipUnlockBoom = true;
			}
		}
		
		m_ChestOpenSprite.enabled = false;

        // Show collect dialog, unless a failed request has already ended the sequence
        if (m_State == UnlockState.UNLOCK_ANIM) {
            // The collect dialog is shown here, one frame before NextState, so it is already
            // present when COLLECT_GOLD shows its screen.
            GUIManager.instance.ShowDialog(GUIManager.Dialog.CollectDialog, true);
        }
        
        // !!! Wait just one frame to make the collect dialog be always on top of the unlock chest
        // animations. Otherwise due to popup system or enter animation timing not being deterministic
        // the end result might vary.
        yield return null;
        
        if (m_State == UnlockState.UNLOCK_ANIM) {
			NextState();
		}
	}
	
	private void UnlockAnimSkip() {
		m_SkipUnlockBoom = true;
	}
	
	private IEnumerator RequestChestOpen() {
		m_ServerCallDone = false;
		
		// The request path is the player id followed by the selected chest id. With null post
		// data, WWW sends a GET carrying the profile headers.
		string url = NetworkRequestManager.SERVER_URL + "/chest/open/" + ProfileManager.m_PlayerId + "/" + ChestItem.m_SelectedItem.m_Id;
		WWW www = new WWW(url, null, ProfileManager.GetWWWHeader());
		yield return www;
		
		if (!string.IsNullOrEmpty(www.error)) {
			// Server call has failed, end the sequence
			Debug.LogError("/chest/open returned error: "+www.error);
            // ChangeState is called only while a sequence is running, so an idle menu does not go
            // through END again.
            if (m_State != UnlockState.NONE) {
                ChangeState (UnlockState.END);
            }
        } else {
            OnChestOpenResponse(www.text);            
        }
		
		yield break;
	}
	
	void OnChestOpenResponse(string _jsonStr) 
	{
		// A reply with a "msg" field is treated as an error and ends the sequence. Otherwise the
		// reward fields are read with their defaults.
		JSONObject jItem = new JSONObject(_jsonStr);
		if(jItem != null)
		{
            // Invalid response.
			if (jItem.HasField("msg")) {
                if (m_State != UnlockState.NONE) {
                    ChangeState (UnlockState.END);
                }
                return;
            }
			
            // Get results.
			CharacterManager.CharacterTypes unitType	= jItem.GetEnum<CharacterManager.CharacterTypes>("unit", CharacterManager.CharacterTypes.NONE);
			CommandManager.CommandTypes commandType= jItem.GetEnum<CommandManager.CommandTypes>("command", CommandManager.CommandTypes.NONE);
			int stars 				= jItem.GetInt("rank", 1);
            // Card stats are always set up at level 1 here.
            int level               = 1;
			int gold 				= jItem.GetInt("gold", 0);
            int goldenKeys          = jItem.GetInt("golden_keys", 0);
            
            if(unitType != CharacterManager.CharacterTypes.NONE)
            {
                if (m_CardInfoPanel != null) {
                    m_CardInfoPanel.InitUnitStats(unitType, level, stars);
                }
                if (m_CollectUnitNameLabel) {
                    m_CollectUnitNameLabel.text = jItem.GetString ("unit", string.Empty);
                }
            }
            else
            {
                if(commandType != CommandManager.CommandTypes.NONE) {
                    if (m_CardInfoPanel != null) {
                        m_CardInfoPanel.InitCommandStats(commandType, level, stars);
                    }
                    if (m_CollectUnitNameLabel) {
                        m_CollectUnitNameLabel.text = jItem.GetString ("command", string.Empty);
                    }
                } else if (m_CollectUnitNameLabel) {
                    // No card won: an empty name skips the collect step.
                    m_CollectUnitNameLabel.text = string.Empty;
                }
            }
            
			if (m_CollectUnitStars) {
				m_CollectUnitStars.SetStars (stars, 7, true);
			}
			m_Stars = stars;
			
			if (m_CollectGoldAmountLabel) {
				// Zero gold writes "+0", which COLLECT_GOLD treats as nothing to collect. The keys
				// label below works the same way for COLLECT_KEYS.
				m_CollectGoldAmountLabel.text = "+" + gold.ToString ();
			}
			if (m_CollectKeysAmountLabel) {
				m_CollectKeysAmountLabel.text = "+" + goldenKeys.ToString ();
			}

            // Analytics for chest opening
            string currencyType = "TRADE";
            string chestID = ChestItem.m_SelectedItem.m_Id;
            string tier = string.Empty;

            string currencyItemId = "KEY";
            string currencyItemName = ChestItem.m_SelectedItem.m_Currency == InGameCurrency.GOLDEN_KEYS ? "Gold key" : "Silver key";
            int currencyItemAmount = ChestItem.m_SelectedItem.m_Cost;
            IAPProductCurrency currencyItem = new IAPProductCurrency(currencyItemId, currencyItemName, currencyItemAmount);

            string chestUnlockId = "Chest unlock";
            string goldItemId = "GOLD";
            string goldItemName = "Gold";
            int goldItemAmount = gold;
            IAPProductCurrency goldItem = new IAPProductCurrency(goldItemId, goldItemName, goldItemAmount);

            string premiumItemId = "KEY";
            string premiumItemName = "Gold key";
            int premiumItemAmount = goldenKeys;
            IAPProductCurrency premiumItem = new IAPProductCurrency(premiumItemId, premiumItemName, premiumItemAmount);

            string unitId = "Unit";
            string unitName = unitType.ToString();
            IAPProductCurrency unitItem = new IAPProductCurrency(unitId, unitName, 1);

            AnalyticsEventSender.SendIAPEvent(chestUnlockId, currencyType, tier, chestID, goldItem, premiumItem, null, unitItem, currencyItem, null);

            // Apply balance changes
            ProfileManager.m_PlayerGold = Mathf.Clamp (jItem.GetInt ("gold_balance", ProfileManager.m_PlayerGold), 0, 1000000000);
            ProfileManager.m_PlayerSilverKeys = Mathf.Clamp (jItem.GetInt ("silver_key_balance", ProfileManager.m_PlayerSilverKeys), 0, 1000);
            ProfileManager.m_PlayerGoldenKeys = Mathf.Clamp (jItem.GetInt ("gold_key_balance", ProfileManager.m_PlayerGoldenKeys), 0, 1000);

			if (ProfileManager.OnProfileLoaded != null) {
				// Profile listeners are told after all three balances are written, so they read
				// consistent values.
				ProfileManager.OnProfileLoaded ();
			} 
			
            // Apply list changes.
            if (jItem.HasField("all_units")) {
                // The squad page is rebuilt after each list is reloaded. When both lists are
                // present, InitPage runs twice.
                PlayerUnitsManager.LoadPlayerUnitsFromJSON (jItem.GetField ("all_units"));
				if (SquadSelectionScreen.instance != null) {
					SquadSelectionScreen.instance.InitPage();
				}
            }
			
            if (jItem.HasField("all_commands")) {
                PlayerCommandsManager.LoadPlayerCommandsFromJSON (jItem.GetField ("all_commands"));
				if (SquadSelectionScreen.instance != null) {
					SquadSelectionScreen.instance.InitPage();
				}
            }
			
			ChestMenu chestMenu = gameObject.GetComponent<ChestMenu>();
			if(chestMenu)
			{
				// A ChestMenu on the same GameObject recomputes affordability from the new
				// balances.
				chestMenu.Refresh();
			}

			// Set last, so PlayUnlockAnim leaves its first wait only after every label and balance
			// has been updated.
			m_ServerCallDone = true;
		}
	}
	
	private void OnUnlockChestTap() {
        // The first tap finds the animator disabled, plays the tap animation and schedules the
        // advance. A golden chest plays "ChestTapToUnlock_Tap_Premium" and a silver one
        // "ChestTapToUnlock_Tap_Common". A tap while the animator is enabled advances at once.
        if (m_UnlockChestAnimator && !m_UnlockChestAnimator.enabled) {
		
            m_UnlockChestAnimator.enabled = true;
            m_UnlockChestAnimator.Play("ChestTapToUnlock_Tap_" + ((ChestItem.m_SelectedItem.m_Currency == InGameCurrency.GOLDEN_KEYS) ? "Premium" : (ChestItem.m_SelectedItem.m_Currency == InGameCurrency.SILVER_KEYS) ? "Common" : "Free"));
            // The 0.7 second delay lets the tap animation play before advancing; a second tap
            // meanwhile calls NextState directly, and leaving USER_ACTION cancels the delay.
            Invoke("NextState", 0.7f);
        }
        else {
            // Just pass over right away
            NextState();
        }
    }
}
