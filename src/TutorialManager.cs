using UnityEngine;
using CharacterModule;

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

    bool _enemySpawned;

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
    /// The tutorial battle shows no intro, so its wait ends as soon as the match is starting. The
    /// match runs no bot think loop in the tutorial, so the tutorial's enemy squad is spawned here
    /// once the match runs. The battle keeps no clock and the match itself does not end it when a
    /// side's points run out, so it ends here then.
    /// </summary>
    void Update()
    {
        MatchManager match = MatchManager.instance;
        if (!IsInTutorial() || !match || !match.isServer)
        {
            return;
        }
        if (match.matchStarting)
        {
            match.StopPrebattleAnim();
        }
        if (!match.matchStarted || match.resultSequence)
        {
            return;
        }
        if (!_enemySpawned)
        {
            _enemySpawned = true;
            SpawnEnemy();
        }
        if (match.team0score <= 0 || match.team1score <= 0)
        {
            match.RpcBaseCaptured();
        }
    }

    /// <summary>
    /// Picks the unit and its positions as the match's bot does.
    /// </summary>
    void SpawnEnemy()
    {
        CharacterManager.CharacterTypes type = CharacterManager.CharacterTypes.LIGHT_INFANTRY;
        int rank = 1;
        int level = 1;
        BotAI.Configure();
        BotAI.NextUnitToSpawn(ref type, ref rank, ref level);
        Vector3 spawnPos = BotAI.GetSpawnPosition();
        Vector3 targetPos = BotAI.BotFindTargetPosition(spawnPos);
        if (type == CharacterManager.CharacterTypes.PARATROOPER)
        {
            spawnPos = targetPos + Vector3.up * 260f;
        }
        MatchManager.instance.SpawnBotAt(1, type, rank, level, spawnPos, targetPos);
    }

    public bool IsInTutorial()
    {
        return currentTutorial != TutorialType.None;
    }

    public void StartTutorial(TutorialType type)
    {
        currentTutorial = type;
        _enemySpawned = false;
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
