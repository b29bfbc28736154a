using UnityEngine;

/// <summary>
/// Knows whether a tutorial is running and the rules the battle code reads while it runs; marks the
/// tutorial done on the profile and saves it when it ends.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    public enum TutorialType
    {
        None,
        FTUE
    }

    public static TutorialManager Instance;

    public TutorialType currentTutorial = TutorialType.None;
    public bool generateResources = true;
    public bool losePoints = true;

    void Awake()
    {
        if (Instance && Instance != this)
        {
            Destroy(this);
            return;
        }
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// The tutorial battle keeps no clock and the match itself does not end it when a side's
    /// points run out, so it ends here then.
    /// </summary>
    void Update()
    {
        MatchManager match = MatchManager.instance;
        if (IsInTutorial() && match && match.isServer && match.matchStarted && !match.resultSequence
            && (match.team0score <= 0 || match.team1score <= 0))
        {
            match.RpcBaseCaptured();
        }
    }

    public bool IsInTutorial()
    {
        return currentTutorial != TutorialType.None;
    }

    public void StartTutorial(TutorialType type)
    {
        currentTutorial = type;
        generateResources = true;
        losePoints = true;
    }

    public void EndTutorial()
    {
        if (!IsInTutorial())
        {
            return;
        }
        currentTutorial = TutorialType.None;
        ProfileManager.m_TutorialCompleted = true;
        if (ProfileManager.Instance)
        {
            ProfileManager.Instance.SavePlayer();
        }
    }
}
