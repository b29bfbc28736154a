/*
 * Shows the match countdown as minutes and two-digit seconds, and hides the label during the
 * tutorial. On enable it shows the full battle duration, taken from the selected campaign battle
 * in campaign matches or from the ranked default otherwise. Each frame during a started match it
 * shows MatchManager's time left.
 */
using System;
using System.Text;
using UnityEngine;

public class TimeLeftUpdater : MonoBehaviour
{
    private string timeLeftText;

    private TimeSpan timeLeft;

    public UILabel timerLabel;

    private StringBuilder sb = new StringBuilder();

    private void Start()
    {
        if (timerLabel == null)
            timerLabel = GetComponent<UILabel>();
    }

    private void OnEnable()
    {
        if (!timerLabel)
            return;
        timerLabel.text = "--:--";
        CampaignBattleData campaignBattleData = (NGNetworkManager.instance && NGNetworkManager.instance._matchCategory == MatchCategory.CampaignMatch && CampaignItem.m_SelectedItem != null) ? CampaignItem.m_SelectedItem.m_Data : null;
        if (campaignBattleData != null)
        {
            timeLeft = TimeSpan.FromSeconds(campaignBattleData.BattleDuration);
            // With 125 seconds, Minutes is 2 and Seconds formats as 05, giving 2:05.
            timerLabel.text = timeLeft.Minutes.ToString() + ":" + timeLeft.Seconds.ToString("00");
        }
        else
        {
            timeLeft = TimeSpan.FromSeconds(GameConfig.RANKED_BATTLE_DURATION);
            timerLabel.text = timeLeft.Minutes.ToString() + ":" + timeLeft.Seconds.ToString("00");
        }
    }

    private void Update()
    {
        if (timerLabel == null)
            return;
        if (TutorialManager.Instance.IsInTutorial())
        {
            NGUITools.SetActive(timerLabel.gameObject, false);
        }
        else
        {
            NGUITools.SetActive(timerLabel.gameObject, true);
            // Before the match starts and during the result sequence, the label keeps its last
            // text.
            if (MatchManager.instance == null || !MatchManager.instance.matchStarted || MatchManager.instance.resultSequence)
                return;
            timeLeft = TimeSpan.FromSeconds(MatchManager.instance.totalTimeLeft);
            // The builder is reused each frame by clearing its length, rather than joining new
            // strings.
            sb.Length = 0;
            sb.AppendNumber(timeLeft.Minutes, false, false).Append(':');
            // Pads single-digit seconds by hand, matching the 00 format used in OnEnable.
            if (timeLeft.Seconds < 10)
                sb.Append('0');
            sb.AppendNumber(timeLeft.Seconds, false, false);
            timerLabel.text = sb.ToString();
        }
    }
}
