/*
 * Animates the end-of-match progress display. On each profile load or enable it reads the player's
 * XP, medals, gold and keys, and gets the pre-match values by subtracting the last result. A
 * coroutine then counts from those values toward the current totals over two seconds. On each step
 * RefreshUI turns the interpolated XP into a level, a bar fill and a target-bar fill, and pushes
 * the counts into the ResultsScreen labels when that screen exists. A changed rank icon enables
 * the level-up animator, and ChangeRankIconEvent later applies the sprite RefreshUI stored.
 * OnDisable stops the coroutine, the animator and the looping sound, so a later enable starts
 * over.
 */
using UnityEngine;
using System.Collections;

public class PlayerRank : MonoBehaviour
{
    public UILabel m_RankLabel;
    public UISprite m_RankIcon;
    public UISprite m_RankBarSprite;
    public UISprite m_RankBarTargetSprite;
    public UILabel XPBoostLabel;
    public UILabel XPBoostPlusLabel;
    public Animator rankLevelUPAnimator;

    int CurrentRank;
    int FromRank;
    int ToRank;
    int MaxRank;

    float CurrentXP;
    float FromXP;
    float ToXP;

    float RankFill;
    float RankTargetFill;


    float CurrentMedals;
    float FromMedals;
    float ToMedals;

    float CurrentGold;
    float FromGold;
    float ToGold;

    float CurrentSilverKeys;
    float FromSilverKeys;
    float ToSilverKeys;

    float CurrentGoldenKeys;
    float FromGoldenKeys;
    float ToGoldenKeys;

    /// <summary>
    /// Looping sound started by RefreshRoutine; internal so ResultsScreen.OnDisable can stop it as
    /// well.
    /// </summary>
    internal AudioSource gainXPAudioSource;
    /// <summary>
    /// Remaining-XP value that the next drop must go below to play the slow gain sound on a loss;
    /// reset to 10 per run, so ticks start only once fewer than 10 XP remain.
    /// </summary>
    private int previousXpCountdownValue;
    /// <summary>
    /// Icon for the rank RefreshUI last computed, applied later by ChangeRankIconEvent.
    /// </summary>
    string nextLevelRankSprite;

    /// <summary>
    /// Non-null while RefreshRoutine runs; Refresh checks it so only one count-up runs at a time.
    /// </summary>
    Coroutine runningRefreshCoroutine;

	void Start()
	{
        // Removing before adding means the handler is never registered twice.
        ProfileManager.OnProfileLoaded -= Refresh;
        ProfileManager.OnProfileLoaded += Refresh;
	}

	void OnDestroy()
	{
        ProfileManager.OnProfileLoaded -= Refresh;
	}

	void OnEnable()
	{
		Refresh();
	}
    void OnDisable()
    {
        // Stopping the coroutine skips its own cleanup, so the handle, the animator and the
        // looping sound are reset here; clearing the handle lets the next Refresh start a new run.
        if(runningRefreshCoroutine != null)
        {
            StopCoroutine(runningRefreshCoroutine);
            runningRefreshCoroutine = null;
        }
        if( rankLevelUPAnimator != null )
        {
            rankLevelUPAnimator.enabled = false;
        }
     

        if (gainXPAudioSource && gainXPAudioSource.isPlaying)
        {
            AudioManager.instance.StopLooping(gainXPAudioSource);
        }
    }

    void Refresh()
	{
        // Nothing is updated until rank config is present; a later profile load calls this again.
        if (!ConfigData.GetRankConfig().HasConfig())
        {
            return;
        }		
    	
		MaxRank = ConfigData.GetRankConfig().MaxRank;

		// Start values are the totals before the last match, e.g. 1200 XP now with 150 gained
		// gives FromXP 1050 and ToXP 1200.
		CurrentXP = FromXP = ProfileManager.m_PlayerXP - ProfileManager.m_LastResultXP;
		ToXP = ProfileManager.m_PlayerXP;
        // With no target bar the XP is shown at its final value from the start, because the tween
        // loop below does not run without that sprite.
        if (!m_RankBarTargetSprite)
        {
            FromXP = CurrentXP = ToXP;
        }

		// FromRank is the level before the match; RefreshUI uses it to decide whether the bar
		// stays full at max rank.
		FromRank = ProfileManager.GetRankForXP(Mathf.RoundToInt(CurrentXP));

		CurrentMedals = FromMedals = ProfileManager.m_PlayerMedals - ProfileManager.m_LastResultMedals;
		ToMedals = ProfileManager.m_PlayerMedals;

        CurrentGold = FromGold = ProfileManager.m_PlayerGold - ProfileManager.m_LastResultGold;
        ToGold = ProfileManager.m_PlayerGold;

		CurrentSilverKeys = FromSilverKeys = ProfileManager.m_PlayerSilverKeys - ProfileManager.m_LastResultSilverKeys;
        ToSilverKeys = ProfileManager.m_PlayerSilverKeys;

        CurrentGoldenKeys = FromGoldenKeys = ProfileManager.m_PlayerGoldenKeys - ProfileManager.m_LastResultGoldenKeys;
		ToGoldenKeys = ProfileManager.m_PlayerGoldenKeys;

        // StartCoroutine fails on an inactive object, so the animation only starts while it is
        // shown; a count-up already running goes on to the new values instead of a second one.
        if (gameObject && NGUITools.GetActive(gameObject) && runningRefreshCoroutine == null)
		{
            runningRefreshCoroutine = StartCoroutine(RefreshRoutine());

        }
    }


    /// <summary>
    /// Sets the icon to the sprite RefreshUI stored when the rank changed, and plays the level-up
    /// sound.
    /// </summary>
    public void ChangeRankIconEvent()
    {
        if(m_RankIcon)
        {
            m_RankIcon.SetSpriteKeepProportins(nextLevelRankSprite);
        }
        AudioManager.instance.PlayOneShot(AudioManager.instance.levelupSound);
    }

	IEnumerator RefreshRoutine()
	{
		// The pre-match icon is shown first, so when the rank changes during the count-up the icon
		// differs and the animator is triggered.
		if(m_RankIcon)
		{
			m_RankIcon.SetSpriteKeepProportins(ProfileManager.GetRankIcon(FromRank));
		}

		RefreshUI();
        // The starting values stay on screen for one second before counting begins.
        yield return new WaitForSeconds(1);
		float tweenTime = 2F;
		float factor = 0F;

        // The looping gain sound plays only after a win shown on a victory or defeat panel.
        if (GUIManager.CurrentPanel == GUIManager.Panel.VictoryScreen || GUIManager.CurrentPanel == GUIManager.Panel.DefeatScreen)
        {
            if (ProfileManager.m_LastResultWin)
            {

                gainXPAudioSource = AudioManager.instance.PlayLooping(AudioManager.instance.gainXPSound);
            }
        }
        previousXpCountdownValue = 10;

        // factor grows by deltaTime / 2 each frame, so every value reaches its target in about two
        // seconds (about 0.0083 per frame at 60 fps); Mathf.Lerp clamps a factor above 1 to the
        // target.
        while (factor < 1 && m_RankBarTargetSprite != null)
		{
			factor += Time.deltaTime / tweenTime;
		    CurrentXP = Mathf.Lerp(FromXP, ToXP, factor);

            CurrentMedals = Mathf.Lerp(FromMedals, ToMedals, factor);
            CurrentGold = Mathf.Lerp(FromGold, ToGold, factor);
			CurrentSilverKeys = Mathf.Lerp(FromSilverKeys, ToSilverKeys, factor);
            CurrentGoldenKeys = Mathf.Lerp(FromGoldenKeys, ToGoldenKeys, factor);
		
			RefreshUI();

			yield return null;
        }
        if (gainXPAudioSource)
        {
            AudioManager.instance.StopLooping(gainXPAudioSource);
        }
        // A final update after the loop shows the end values.
        RefreshUI();

        runningRefreshCoroutine = null;
	}

	void RefreshUI ()
	{
        
        // Calculate left side info
        CurrentRank = ProfileManager.GetRankForXP(Mathf.RoundToInt(CurrentXP));
        ToRank = ProfileManager.GetRankForXP(Mathf.RoundToInt(ToXP));

        if (FromRank<1)
        {
            FromRank = 1;
        }
        if (ToRank<1)
        {
            ToRank = 1;
        }


        // Bar fill is progress within the current level: with thresholds 100 and 250 and CurrentXP
        // 175, RankFill is 75/150 = 0.5.
        float CurrentXPRank = ProfileManager.GetXPForRank(CurrentRank);
        float NextXPRank = ProfileManager.GetXPForRank(CurrentRank + 1);
        float RankXPLength = NextXPRank - CurrentXPRank;
        
    
        RankFill = ((CurrentXP - CurrentXPRank) / RankXPLength);

        // Once the pre-match rank is at or above MaxRank, the bar is drawn full.
        if (FromRank >= MaxRank)
        {
            RankFill = 1;
        }

        // The target fill marks the final XP within the same level span, e.g. ToXP 220 gives
        // 120/150 = 0.8; when the final level is higher, the target bar is full.
        RankTargetFill = ((ToXP - CurrentXPRank) / RankXPLength);

        if( ToRank > CurrentRank )
        {
            RankTargetFill = 1;
        }


        // Push info into widgets
        if(m_RankLabel)
		{
            m_RankLabel.text = "LEVEL " + CurrentRank.ToString();
		}

        if(m_RankBarSprite)
		{
			m_RankBarSprite.fillAmount = RankFill;
		}

        if(m_RankBarTargetSprite)
		{
			m_RankBarTargetSprite.fillAmount = RankTargetFill;
		}

		if(m_RankIcon)
        {
            nextLevelRankSprite = ProfileManager.GetRankIcon(CurrentRank);
            // A differing icon means the tweened XP has reached a new rank; the animator is
            // enabled and plays the hide clip, while the stored sprite is applied by
            // ChangeRankIconEvent.
            if (m_RankIcon.spriteName != nextLevelRankSprite)
            {
                if (rankLevelUPAnimator != null)
                {
                    rankLevelUPAnimator.enabled = true;
                    rankLevelUPAnimator.Play("Result_Rank_HideOld");
                }
            }
        }



		if(ResultsScreen.instance)
		{
			RefreshResultScreen();
		}
        if(XPBoostLabel != null)
        {
           XPBoostLabel.enabled = ProfileManager.day1XPBoost;
        }
        if(XPBoostPlusLabel != null)
        {
            XPBoostPlusLabel.enabled = ProfileManager.day1XPBoost;
        }
    }

    private void RefreshResultScreen()
    {
        if(ResultsScreen.instance == false)
        {
            return;
        }

        if (ResultsScreen.instance.m_RewardXPLabel)
        {
            // Reward labels count down the amount still to be added while the totals count up,
            // e.g. 150 remaining XP falls to 0 as the tween ends.
            int extraXp = Mathf.FloorToInt(ToXP - CurrentXP);
            ResultsScreen.instance.SetRewardLabel(ResultsScreen.instance.m_RewardXPLabel, extraXp, " XP" );
            // On a loss, each drop of the remaining XP below the last recorded value (starting at
            // 10) plays a slow tick, e.g. 12, 9, 9, 7 ticks at 9 and at 7.
            if(ProfileManager.m_LastResultWin == false && previousXpCountdownValue > extraXp)
            {
                Debug.Log("CurrentXP = " + Mathf.FloorToInt(CurrentXP) + ",Previous = " + previousXpCountdownValue + ", value = " + extraXp );
                previousXpCountdownValue = extraXp;
                AudioManager.instance.PlayOneShot(AudioManager.instance.gainXPSlowSound);
            }
        }

        if (ResultsScreen.instance.m_PlayerMedalsLabel)
        {
            // Totals are clamped at zero, so a negative pre-match value is never shown.
            ResultsScreen.instance.m_PlayerMedalsLabel.text = Mathf.Max(0, Mathf.RoundToInt(CurrentMedals)).ToString();
        }
        if (ResultsScreen.instance.m_RewardMedalsLabel)
        {
            int extraMedals = Mathf.FloorToInt(ToMedals - CurrentMedals);
            ResultsScreen.instance.SetRewardLabel(ResultsScreen.instance.m_RewardMedalsLabel, extraMedals, " Medals", " Medal");
        }

        if (ResultsScreen.instance.m_PlayerGoldLabel)
        {
            ResultsScreen.instance.m_PlayerGoldLabel.text = Mathf.Max(0, Mathf.RoundToInt(CurrentGold)).ToString();
        }
        if (ResultsScreen.instance.m_RewardGoldLabel)
        {
            int extraGold = Mathf.FloorToInt(ToGold - CurrentGold);
            ResultsScreen.instance.SetRewardLabel(ResultsScreen.instance.m_RewardGoldLabel, extraGold, " Gold");
        }

        if (ResultsScreen.instance.m_PlayerSilverKeysLabel)
		{
			ResultsScreen.instance.m_PlayerSilverKeysLabel.text = Mathf.Max(0, Mathf.RoundToInt(CurrentSilverKeys)).ToString();
		}
		if (ResultsScreen.instance.m_RewardSilverKeysLabel)
		{
			int extraSilverKeys = Mathf.FloorToInt(ToSilverKeys - CurrentSilverKeys);
			ResultsScreen.instance.SetRewardLabel(ResultsScreen.instance.m_RewardSilverKeysLabel, extraSilverKeys, " Silver Keys", " Silver Key");
		}

		if (ResultsScreen.instance.m_PlayerGoldenKeysLabel)
		{
			ResultsScreen.instance.m_PlayerGoldenKeysLabel.text = Mathf.Max(0, Mathf.RoundToInt(CurrentGoldenKeys)).ToString();
		}
        if (ResultsScreen.instance.m_RewardGoldenKeysLabel)
        {
            int extraGoldenKeys = Mathf.FloorToInt(ToGoldenKeys - CurrentGoldenKeys);
            ResultsScreen.instance.SetRewardLabel(ResultsScreen.instance.m_RewardGoldenKeysLabel, extraGoldenKeys, " Golden Keys", " Golden Key");
        }
	}
}
