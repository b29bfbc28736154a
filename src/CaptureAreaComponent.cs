/*
 * Runs a networked capture zone. On the server, characters entering and leaving its trigger are
 * grouped into per-team lists, and every half second of unscaled time the largest group moves one
 * shared progress value up or down, giving ownership at 1 and clearing it at 0. Ownership changes
 * record the previous owner, adjust per-team score increases for Energy points and recolour border
 * lines. A coroutine started in Start acts for the owning team on a timer that depends on the
 * point type. Networkm_ setters mark the sync variables dirty, and the serializer sends them in a
 * fixed field order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class CaptureAreaComponent : NGNetworkBehaviour
{
    /// <summary>
    /// Shared by every zone: incremented each time any team completes a capture of a neutral zone,
    /// whichever team it is.
    /// </summary>
    public static int playerCapturedAmount = 0;

    [SyncVar]
    protected int m_amountCaptured = 0;
    /// <summary>
    /// Progress each team member adds per tick, and the drain per tick when the zone is empty. Each
    /// team's data copies it when that team first enters, so later changes only reach new teams.
    /// </summary>
    [SyncVar]
    public float m_capturerPowerStep = 0.05f;

    /// <summary>
    /// -1 means neutral; 0 and 1 are the team numbers that CheckSupply and UpdatePointGain act on.
    /// </summary>
    [SyncVar]
    protected int m_currentTeamOwner = -1;
    [SyncVar]
    protected int m_capturingTeam = -1;
    [SyncVar]
    protected int m_previousTeamOwner = -1;
    /// <summary>
    /// Seconds, counted from level load less m_timeElapsedSinceStart, before the zone starts
    /// processing capturers.
    /// </summary>
    [SyncVar]
    protected float m_startLockdownTime = 8.0f;
	#pragma warning disable 414
	[SyncVar]
	protected float m_timeElapsedSinceStart;
	#pragma warning restore 414
    /// <summary>
    /// While true, Update only checks the lockdown timer and capturers are not counted.
    /// </summary>
    [SyncVar]
    protected bool m_isOnLockdown = true;

    /// <summary>
    /// One entry per team that has ever entered. Entries stay in the list with zero members after
    /// everyone leaves or dies, so they still take part in power comparisons with 0 power.
    /// </summary>
    public List<CapturerTeamData> m_capturerTeams;

    protected Collider m_captureAreaCollider;

    [Header("No Mans Land")]
    public List<GameObject> m_borderLines = new List<GameObject>();
    public List<Material> m_borderMaterials = new List<Material>();

    /// <summary>
    /// Placeholder until Awake resolves the index of the "Character" layer used by isCharacter.
    /// </summary>
    protected int m_characterLayer = 1;
    /// <summary>
    /// Seconds of unscaled time between capture ticks.
    /// </summary>
    protected float m_captureAmountUpdateInterval = 0.5f;

    private GameObject m_capBar;
    private GameObject m_circularBar;

    public float Radius = 10f;
    public bool ShouldLose = true;

    public enum PointType
    {
        None,
        Flag,
        Energy,
        Supply
    }

    /// <summary>
    /// Cached waits reused on every loop of UpdatePointGain instead of creating a new one per
    /// yield; Energy and the default case use 5 s, Flag 1 s and Supply 5 s.
    /// </summary>
    protected WaitForSeconds m_Wait = new WaitForSeconds(5.0f);
    protected WaitForSeconds m_FlagWait = new WaitForSeconds(1.0f);
    protected WaitForSeconds m_SupplyWait = new WaitForSeconds(5.0f);

    /// <summary>
    /// Set on the server by HandleCaptureAmount: true while the top team is gaining, false while
    /// progress drains or is contested. It is not a SyncVar.
    /// </summary>
    public bool IsCapturing;
    public PointType CurrentType = PointType.None;

    public int AmountCaptured
    {
        get { return m_amountCaptured; }
    }

    public int CurrentTeamOwner
    {
        get { return m_currentTeamOwner; }
    }

    public int CapturingTeam
    {
        get
        {
            return m_capturingTeam;
        }
    }

    public int PreviousTeamOwner
    {
        get { return m_previousTeamOwner; }
    }

    public float StartLockdownTime
    {
        get { return m_startLockdownTime; }
    }

    public bool IsMine(int team)
    {
        return team == CurrentTeamOwner;
    }

    public float CaptureAreaExtentX
    {
        // Reads the Collider fetched in Awake, so the GameObject must have one.
        get { return m_captureAreaCollider.bounds.extents.x; }
    }

    // PRIVATE
    protected float m_elapsedTime;

    [HideInInspector, SyncVar]
    public float m_totalCaptureAmount = 0;

    /// <summary>
    /// GUI bars are created once per instance and destroyed in OnDestroy; the instance is also
    /// registered in allInstances here and removed there.
    /// </summary>
    protected virtual void Awake()
    {
        if (m_capBar == null)
        {
            m_capBar = GUIManager.instance.AddCaptureBar(this, new Vector3(0f, 0f, 7f));
        }

        if (m_circularBar == null)
        {
            m_circularBar = GUIManager.instance.AddCircularBar(this, new Vector3(-5f, 0f, -8f));
        }

        m_characterLayer = LayerMask.NameToLayer("Character");
        m_capturerTeams = new List<CapturerTeamData>();

        m_captureAreaCollider = gameObject.GetComponent<Collider>();
        allInstances.Add(this);
    }

    protected virtual void Start()
    {
        // UpdatePointGain exits at once if the server is not active when Start runs.
        StartCoroutine(UpdatePointGain());
    }

    [ServerCallback]
    protected virtual void Update()
    {
        // Guarded both by the ServerCallback attribute and by explicit checks, so clients never
        // run capture logic.
        if (!NetworkServer.active)
        {
            return;
        }

        if (!isServer)
        {
            return;
        }

        if (m_isOnLockdown)
        {
            HandleLockdownTime();
        }
        else
        {
            // Dead characters are pruned before counting, so they stop adding power on the tick
            // they die.
            RemoveDeadCapturers();

            // Unscaled time keeps the tick rate independent of Time.timeScale.
            m_elapsedTime += Time.unscaledDeltaTime;

            // No tick runs until some team has entered at least once. After that the list stays
            // non-empty, so an emptied zone keeps ticking and drains.
            if (m_elapsedTime > m_captureAmountUpdateInterval && m_capturerTeams.Count > 0)
            {
                m_elapsedTime = 0;

                CapturerTeamData capturingTeam = null;
                int previousTeam = -1;

                // Calculate total amount for capture based on the biggest team
                int biggestTeamAmount = 0;
                // Strict greater-than: ties keep the earlier team in the list, and teams with zero
                // members are never chosen, so a zone whose teams are all empty passes null.
                for (int i = 0; i < m_capturerTeams.Count; i++)
                {
                    if (m_capturerTeams[i].m_capturerTeamMembers.Count > biggestTeamAmount)
                    {
                        previousTeam = m_capturerTeams[i].m_capturerTeam;
                        biggestTeamAmount = m_capturerTeams[i].m_capturerTeamMembers.Count;
                        capturingTeam = m_capturerTeams[i];
                    }
                }

                HandleCaptureAmount(capturingTeam);
            }
        }
    }

    protected void HandleLockdownTime()
    {
        // With the default 8 s and m_timeElapsedSinceStart at 0, lockdown lifts on the first
        // server frame more than 8 s after level load.
        if (Time.timeSinceLevelLoad - m_timeElapsedSinceStart > m_startLockdownTime)
        {
            Networkm_isOnLockdown = false;
        }
    }

    /// <summary>
    /// Applies one tick for the team with the most members. An empty zone drains progress. The
    /// owner tops up toward 1 against the strongest other team. Any other team either builds
    /// progress on a neutral zone or drains the owner's. All changes go through
    /// Networkm_totalCaptureAmount so clients receive them.
    /// </summary>
    protected void HandleCaptureAmount(CapturerTeamData team)
    {
        if (team == null)
        {
            // No more capturers, the point is getting uncaptured
            if (!ShouldLose)
            {
                // With ShouldLose false, an empty zone keeps both its owner and its progress.
                return;
            }

            IsCapturing = false;

            // The total can fall slightly below 0 since it is not clamped; ownership clears once
            // it has drained to 0 or below, so an owner keeps the zone while progress drains.
            if (m_totalCaptureAmount >= 0)
            {
                // Example: from 1.0 with the default step 0.05, ownership clears after about 20
                // ticks, roughly 10 s.
                Networkm_totalCaptureAmount = m_totalCaptureAmount - m_capturerPowerStep;
            }

            if (m_totalCaptureAmount <= 0)
            {
                SetOwnershipToTeam(-1);
            }

            return;
        }

        if (m_currentTeamOwner == team.m_capturerTeam)
        {
            // If the top capturer's team is the owner of the  point point, just increase amount
            if (m_totalCaptureAmount >= 1)
            {
                // At full progress the owner is left unchanged, even if smaller teams are also
                // present.
                IsCapturing = true;
                return;
            }
            else
            {
                IsCapturing = true;
                // Net gain is the owner's power minus the strongest other team's, never negative:
                // 3 owners (0.15) against 1 enemy (0.05) add 0.10 per tick.
                float strongestContender = GetStrongestContenderAgainstTeam(team);
                // The chain writes the unclamped sum to the shared total and the clamped value to
                // the team, so the total can pass 1 (0.95 + 0.10 = 1.05) while the team records 1.
                team.CapturedAmount = Networkm_totalCaptureAmount = m_totalCaptureAmount + Mathf.Max(0, team.CapturerPower - strongestContender);
                return;
            }
        }

        if (m_currentTeamOwner != team.m_capturerTeam)
        {
            if (m_currentTeamOwner == -1)
            {
                IsCapturing = true;

                // Starts from the top team and swaps in any team with more stored CapturedAmount,
                // so a smaller team that built progress earlier still counts as strongest; ties
                // keep the top team.
                CapturerTeamData strongestCapturerTeam = team;
                for (int i = 0; i < m_capturerTeams.Count; i++)
                {
                    if (m_capturerTeams[i].CapturedAmount > strongestCapturerTeam.CapturedAmount)
                    {
                        strongestCapturerTeam = m_capturerTeams[i];
                    }
                }

                float strongestContender = GetStrongestContenderAgainstTeam(team);

                if (team.m_capturerTeam == strongestCapturerTeam.m_capturerTeam)
                {
                    // If the top capturer's team is the strongest team among all capturers, increase their captured amount
                    IsCapturing = true;

                    // Same net-gain rule as in the owner case, applied to the neutral zone.
                    team.CapturedAmount = Networkm_totalCaptureAmount = m_totalCaptureAmount + Mathf.Max(0, team.CapturerPower - strongestContender);

                    // The clamp in CapturedAmount turns any overshoot into exactly 1, so this
                    // equality holds once the sum reaches 1: 0.95 + 0.10 gives a clamped 1 and the
                    // zone is taken. The early return skips setting m_capturingTeam.
                    if (team.CapturedAmount == 1)
                    {
                        SetOwnershipToTeam(team);
                        playerCapturedAmount++;
                        return;
                    }
                }
                else
                {
                    IsCapturing = false;
                    // Decrease the strongestCapturerTeam's by the difference between it and this turn's top capturer
                    strongestCapturerTeam.CapturedAmount = Networkm_totalCaptureAmount = m_totalCaptureAmount - Mathf.Max(0, team.CapturerPower - strongestCapturerTeam.CapturerPower);
                }

                // Records for clients which team is leading the contest; reached whenever the
                // neutral zone is not taken on this tick.
                Networkm_capturingTeam = team.m_capturerTeam;
            }

            if (m_currentTeamOwner != -1)
            {
                // If a new capturer becomes top who's not the owner of the point...
                // start decreasing the amount of the current owner's capture amount then;
                // after you decreased it enough, just give the ownership to the new team.
                IsCapturing = false;

                // Looks up the owner's entry in the capturer list to get its present power, which
                // is 0 once all its members have left.
                CapturerTeamData currentTeamOwner = GetCurrentTeamOwner();
                // The top team has at least as many members as the owner, so with the same step
                // this is zero or positive: 4 attackers against 2 owners drain 0.20 - 0.10 = 0.10
                // per tick.
                float powerDifference = team.CapturerPower - currentTeamOwner.CapturerPower;
                currentTeamOwner.CapturedAmount = Networkm_totalCaptureAmount = m_totalCaptureAmount - powerDifference;

                // The clamp turns a negative result into exactly 0, so the owner is cleared once
                // progress is drained; the attacker then has to build progress from neutral on
                // later ticks.
                if (currentTeamOwner.CapturedAmount == 0)
                {
                    SetOwnershipToTeam(-1);
                }
            }
        }
    }

    // Capturable Points Tug of War calculation
    protected float GetStrongestContenderAgainstTeam(CapturerTeamData strongestCapturerTeam)
    {
        // Returns the highest power among all teams other than the given one, or 0 when that team
        // is alone; empty teams contribute 0.
        List<CapturerTeamData> contenderTeams = new List<CapturerTeamData>();
        for (int i = 0; i < m_capturerTeams.Count; i++)
        {
            if (m_capturerTeams[i].m_capturerTeam != strongestCapturerTeam.m_capturerTeam)
            {
                contenderTeams.Add(m_capturerTeams[i]);
            }
        }

        float strongestPower = 0;
        for (int i = 0; i < contenderTeams.Count; i++)
        {
            strongestPower = Mathf.Max(strongestPower, contenderTeams[i].CapturerPower);
        }

        return strongestPower;
    }

    protected CapturerTeamData GetCurrentTeamOwner()
    {
        // Returns null when the owning team has no entry in the list.
        CapturerTeamData currentTeamOwner = null;
        for (int i = 0; i < m_capturerTeams.Count; i++)
        {
            if (m_capturerTeams[i].m_capturerTeam == m_currentTeamOwner)
            {
                currentTeamOwner = m_capturerTeams[i];
                break;
            }
        }
        return currentTeamOwner;
    }

    protected void SetOwnershipToTeam(int team)
    {
        // The previous owner is saved before the new one is written, so CheckSupply and the border
        // refresh can compare them.
        Networkm_previousTeamOwner = m_currentTeamOwner;
        Networkm_currentTeamOwner = team;
        CheckSupply();

        ShowCaptureBattleEvent(m_previousTeamOwner);

        OnCaptureBorderRefresh();
    }

    protected void SetOwnershipToTeam(CapturerTeamData team)
    {
        Networkm_previousTeamOwner = m_currentTeamOwner;
        // A null team maps to neutral; otherwise this matches the int overload.
        Networkm_currentTeamOwner = (team == null) ? -1 : team.m_capturerTeam;
        CheckSupply();

        ShowCaptureBattleEvent(m_previousTeamOwner);

        OnCaptureBorderRefresh();
    }

    private void CheckSupply()
    {
        // Only Energy points change the match's per-team score increase: the new owner gains 1 and
        // the previous owner loses 1, for teams 0 and 1 only. Example: a team 1 zone cleared and
        // then taken by team 0 first lowers team 1 by 1, then raises team 0 by 1. Flag and None
        // change nothing here.
        if (CurrentType == PointType.Supply)
        {
            return;
        }
        else if (CurrentType == PointType.Energy)
        {
            if (m_previousTeamOwner != m_currentTeamOwner)
            {
                if (m_currentTeamOwner == 0)
                {
                    MatchManager.instance.team0scorecapincrease = MatchManager.instance.team0scorecapincrease + 1;
                    if (m_previousTeamOwner == 1)
                        MatchManager.instance.team1scorecapincrease = MatchManager.instance.team1scorecapincrease - 1;
                }
                else if (m_currentTeamOwner == 1)
                {
                    MatchManager.instance.team1scorecapincrease = MatchManager.instance.team1scorecapincrease + 1;
                    if (m_previousTeamOwner == 0)
                        MatchManager.instance.team0scorecapincrease = MatchManager.instance.team0scorecapincrease - 1;
                }
                else if (m_currentTeamOwner == -1)
                {
                    if (m_previousTeamOwner == 0)
                        MatchManager.instance.team0scorecapincrease = MatchManager.instance.team0scorecapincrease - 1;
                    else if (m_previousTeamOwner == 1)
                        MatchManager.instance.team1scorecapincrease = MatchManager.instance.team1scorecapincrease - 1;
                }
            }
        }
    }

    protected void RemoveDeadCapturers()
    {
        for (int i = 0; i < m_capturerTeams.Count; i++)
        {
            CapturerTeamData capturerTeam = m_capturerTeams[i];
            // Walks members backwards so RemoveAt does not shift an unvisited entry into the
            // current index. Teams left empty are kept.
            for (int j = capturerTeam.m_capturerTeamMembers.Count - 1; j >= 0; j--)
            {
                if (!capturerTeam.m_capturerTeamMembers[j].isAlive)
                {
                    capturerTeam.m_capturerTeamMembers.RemoveAt(j);
                }
            }
        }
    }

    [ServerCallback]
    protected virtual IEnumerator UpdatePointGain()
    {
        // Checked once when the coroutine starts; if the server is not active then, this instance
        // never runs any rewards.
        if (!NetworkServer.active)
        {
            yield break;
        }

        // Initial 5 s wait, then a frame-by-frame wait until the match manager and both HQ
        // buildings exist.
        yield return m_Wait;

        while (MatchManager.instance == null || Building_HQ.team1 == null
            || Building_HQ.team0 == null)
        {
            yield return null;
        }

        // Runs for the object's lifetime. CurrentType is read again on each pass, so a type change
        // takes effect after the current wait ends.
        while (true)
        {
            switch (CurrentType)
            {
                case PointType.Energy:
                    // Acts only while the match is running, the zone has an owner and the result
                    // sequence has not begun; Energy adds manpower every 5 s.
                    if (isServer && MatchManager.instance && MatchManager.instance.matchStarted &&
                        m_currentTeamOwner >= 0 && !MatchManager.instance.resultSequence)
                    {
                        MatchManager.instance.AddManPower(m_currentTeamOwner, GameConfig.CAPTURE_POINT_GENERATION); // Rewarding the owner team
                    }

                    yield return m_Wait;
                    break;
                case PointType.Flag:
                    if (isServer && MatchManager.instance && MatchManager.instance.matchStarted &&
                        m_currentTeamOwner >= 0 && !MatchManager.instance.resultSequence)
                    {
                        // Remove the points for the enemier team.
                        MatchManager.instance.RemoveTeamPoints((m_currentTeamOwner != 0 ? 0 : 1), 2);
                    }

                    yield return m_FlagWait;
                    break;
                case PointType.Supply:
                    if (isServer && MatchManager.instance && MatchManager.instance.matchStarted &&
                        m_currentTeamOwner >= 0 && !MatchManager.instance.resultSequence)
                    {
                        // Supply gives the same manpower reward as Energy on its own 5 s wait, but
                        // CheckSupply leaves its score increase alone.
                        MatchManager.instance.AddManPower(m_currentTeamOwner, GameConfig.CAPTURE_POINT_GENERATION); // Rewarding the owner team
                    }

                    yield return m_SupplyWait;
                    break;
                default:
                    yield return m_Wait;
                    break;
            }
        }
    }

    [ServerCallback]
    protected virtual void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active)
        {
            return;
        }
        if (!isServer)
        {
            return;
        }
        // Only colliders on the Character layer count; the Character component is then taken from
        // the same GameObject.
        if (!isCharacter(other))
        {
            return;
        }
        Character character = other.gameObject.GetComponent<Character>();
        AddCapturer(character);
    }

    [ServerCallback]
    protected virtual void OnTriggerExit(Collider other)
    {
        if (!NetworkServer.active)
        {
            return;
        }
        if (!isServer)
        {
            return;
        }
        if (!isCharacter(other))
        {
            return;
        }
        Character character = other.gameObject.GetComponent<Character>();
        // Exit removes the character from its team's list; RemoveDeadCapturers prunes a character
        // that dies inside instead.
        RemoveCapturer(character);
    }

    protected void OnCaptureBorderRefresh()
    {
        // Needs at least two border lines and two materials; otherwise borders are never touched.
        if (m_borderLines.Count > 1 && m_borderMaterials.Count > 1)
        {
            // All lines are re-enabled first, so one hidden for a previous owner reappears before
            // this owner's rule hides one.
            for (int i = 0; i < m_borderLines.Count; i++)
            {
                if (!NGUITools.GetActive(m_borderLines[i]))
                {
                    NGUITools.SetActive(m_borderLines[i], true);
                }
            }

            // Set the border line visibilty depending on the ownership of player
            if (m_currentTeamOwner == Squad.playerInstance.team)
            {
                // Index 1 of m_borderLines is hidden when the local player's team owns the zone,
                // index 0 when another team owns it.
                NGUITools.SetActive(m_borderLines[1], false);
            }
            // If neutral team or tower becomes uncaptured (m_currentTeamOwner == -1), border will not change
            else if (m_currentTeamOwner != -1 && m_currentTeamOwner != Squad.playerInstance.team)
            {
                NGUITools.SetActive(m_borderLines[0], false);
            }

            for (int i = 0; i < m_borderLines.Count; i++)
            {
                MeshRenderer borderMeshRenderer = m_borderLines[i].GetComponent<MeshRenderer>();
                if (borderMeshRenderer)
                {
                    // Materials are indexed by owner team, with the last entry for neutral: with
                    // three materials, team 0 uses 0, team 1 uses 1 and neutral uses 2.
                    borderMeshRenderer.material = m_borderMaterials[m_currentTeamOwner <= -1 ? m_borderMaterials.Count - 1 : m_currentTeamOwner];
                }
            }
        }
    }

    /// <summary>
    /// Has no body, so the calls from both SetOwnershipToTeam overloads do nothing.
    /// </summary>
    protected void ShowCaptureBattleEvent(int previousTeam)
    {
    }

    protected virtual void AddCapturer(Character capturer)
    {
        // Finds the entry for the character's team or creates one with the current power step.
        // Each call appends the character once, with no check for an existing entry.
        CapturerTeamData capturerTeam = null;
        for (int i = 0; i < m_capturerTeams.Count; i++)
        {
            if (m_capturerTeams[i].m_capturerTeam == capturer.team)
            {
                capturerTeam = m_capturerTeams[i];
                break;
            }
        }

        if (capturerTeam != null)
        {
            capturerTeam.m_capturerTeamMembers.Add(capturer);
        }
        else
        {
            if (capturerTeam == null)
            {
                capturerTeam = new CapturerTeamData(capturer.team, m_capturerPowerStep);
                capturerTeam.m_capturerTeamMembers.Add(capturer);
                m_capturerTeams.Add(capturerTeam);
            }
        }
    }

    protected virtual void RemoveCapturer(Character capturer)
    {
        // Removes the character from its team's list; a team with no entry is ignored.
        CapturerTeamData capturerTeam = null;
        for (int i = 0; i < m_capturerTeams.Count; i++)
        {
            if (m_capturerTeams[i].m_capturerTeam == capturer.team)
            {
                capturerTeam = m_capturerTeams[i];
                break;
            }
        }

        if (capturerTeam != null)
        {
            for (int i = 0; i < capturerTeam.m_capturerTeamMembers.Count; i++)
            {
                if (capturer == capturerTeam.m_capturerTeamMembers[i])
                {
                    capturerTeam.m_capturerTeamMembers.RemoveAt(i);
                }
            }
        }
    }

    protected virtual bool isCharacter(Collider other)
    {
        if (other.gameObject.layer != m_characterLayer)
        {
            return false;
        }
        return true;
    }

    public class CapturerTeamData
    {
        /// <summary>
        /// Per-team state: members inside the zone, their combined power and the team's own clamped
        /// copy of capture progress.
        /// </summary>
        public int m_capturerTeam = -1;

        public float m_capturerTeamMembersPowerStep;
        private float m_capturedAmount;

        public List<Character> m_capturerTeamMembers = new List<Character>();

        public CapturerTeamData(int team, float capturerPowerStep)
        {
            m_capturerTeam = team;
            m_capturerTeamMembersPowerStep = capturerPowerStep;
        }

        public float CapturerPower
        {
            // Power grows linearly with members: 3 members at step 0.05 give 0.15.
            get { return m_capturerTeamMembersPowerStep * m_capturerTeamMembers.Count; }
        }

        public float CapturedAmount
        {
            get { return m_capturedAmount; }
            set
            {
                // Clamped to [0, 1]; the equality checks against 1 and 0 in HandleCaptureAmount
                // depend on this.
                m_capturedAmount = value;
                m_capturedAmount = Mathf.Clamp(m_capturedAmount, 0, 1);
            }
        }
    }


    private void OnDestroy()
    {
        // Destroys the GUI bars created in Awake and unregisters the instance from allInstances.
        Object.Destroy(m_capBar);
        Object.Destroy(m_circularBar);
        allInstances.Remove(this);
    }

	/// <summary>
	/// Registry of live zones, filled in Awake and emptied in OnDestroy.
	/// </summary>
	public static List<CaptureAreaComponent> allInstances = new List<CaptureAreaComponent>();

    private void UNetVersion()
    {
    }

    /// <summary>
    /// Each setter marks one dirty bit. Bit values 1 to 256 follow field order and must match
    /// OnSerialize and OnDeserialize.
    /// </summary>
    public float Networkm_capturerPowerStep
    {
        get { return m_capturerPowerStep; }
        set { SetSyncVar<float>(value, ref m_capturerPowerStep, 1u); }
    }

    public int Networkm_amountCaptured
    {
        get { return m_amountCaptured; }
        set { SetSyncVar<int>(value, ref m_amountCaptured, 2u); }
    }

    public int Networkm_currentTeamOwner
    {
        get { return m_currentTeamOwner; }
        set { SetSyncVar<int>(value, ref m_currentTeamOwner, 4u); }
    }

    public int Networkm_capturingTeam
    {
        get { return m_capturingTeam; }
        set { SetSyncVar<int>(value, ref m_capturingTeam, 8u); }
    }

    public int Networkm_previousTeamOwner
    {
        get { return m_previousTeamOwner; }
        set { SetSyncVar<int>(value, ref m_previousTeamOwner, 16u); }
    }

    public float Networkm_startLockdownTime
    {
        get { return m_startLockdownTime; }
        set { SetSyncVar<float>(value, ref m_startLockdownTime, 32u); }
    }

    public float Networkm_timeElapsedSinceStart
    {
        get { return m_timeElapsedSinceStart; }
        set { SetSyncVar<float>(value, ref m_timeElapsedSinceStart, 64u); }
    }

    public bool Networkm_isOnLockdown
    {
        get { return m_isOnLockdown; }
        set { SetSyncVar<bool>(value, ref m_isOnLockdown, 128u); }
    }

    public float Networkm_totalCaptureAmount
    {
        get { return m_totalCaptureAmount; }
        set { SetSyncVar<float>(value, ref m_totalCaptureAmount, 256u); }
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool baseWrote = base.OnSerialize(writer, forceAll);
        // A full write sends all nine fields in a fixed order. Otherwise the dirty mask is sent
        // first, then only the fields whose bit is set, in the same order.
        if (forceAll)
        {
            writer.Write(m_capturerPowerStep);
            writer.WritePackedUInt32((uint)m_amountCaptured);
            // Ints are sent as packed uints: -1 becomes 0xFFFFFFFF, and the cast back to int in
            // OnDeserialize restores -1.
            writer.WritePackedUInt32((uint)m_currentTeamOwner);
            writer.WritePackedUInt32((uint)m_capturingTeam);
            writer.WritePackedUInt32((uint)m_previousTeamOwner);
            writer.Write(m_startLockdownTime);
            writer.Write(m_timeElapsedSinceStart);
            writer.Write(m_isOnLockdown);
            writer.Write(m_totalCaptureAmount);
            return true;
        }

        uint dirtyBits = syncVarDirtyBits;
        writer.WritePackedUInt32(dirtyBits);

        if ((dirtyBits & 1u) != 0u)
        {
            writer.Write(m_capturerPowerStep);
        }
        if ((dirtyBits & 2u) != 0u)
        {
            writer.WritePackedUInt32((uint)m_amountCaptured);
        }
        if ((dirtyBits & 4u) != 0u)
        {
            writer.WritePackedUInt32((uint)m_currentTeamOwner);
        }
        if ((dirtyBits & 8u) != 0u)
        {
            writer.WritePackedUInt32((uint)m_capturingTeam);
        }
        if ((dirtyBits & 16u) != 0u)
        {
            writer.WritePackedUInt32((uint)m_previousTeamOwner);
        }
        if ((dirtyBits & 32u) != 0u)
        {
            writer.Write(m_startLockdownTime);
        }
        if ((dirtyBits & 64u) != 0u)
        {
            writer.Write(m_timeElapsedSinceStart);
        }
        if ((dirtyBits & 128u) != 0u)
        {
            writer.Write(m_isOnLockdown);
        }
        if ((dirtyBits & 256u) != 0u)
        {
            writer.Write(m_totalCaptureAmount);
        }

        // 511 covers all nine bits, so this is true whenever any field here was dirty.
        bool anyFieldWritten = (dirtyBits & 511u) != 0u;
        return anyFieldWritten | baseWrote;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
        // Reads must follow OnSerialize's order exactly; a field read out of order would shift
        // every value after it.
        if (initialState)
        {
            m_capturerPowerStep = reader.ReadSingle();
            m_amountCaptured = (int)reader.ReadPackedUInt32();
            m_currentTeamOwner = (int)reader.ReadPackedUInt32();
            m_capturingTeam = (int)reader.ReadPackedUInt32();
            m_previousTeamOwner = (int)reader.ReadPackedUInt32();
            m_startLockdownTime = reader.ReadSingle();
            m_timeElapsedSinceStart = reader.ReadSingle();
            m_isOnLockdown = reader.ReadBoolean();
            m_totalCaptureAmount = reader.ReadSingle();
            return;
        }

        // The mask is read first, mirroring the delta branch of OnSerialize.
        int dirtyBits = (int)reader.ReadPackedUInt32();
        if ((dirtyBits & 1) != 0)
        {
            m_capturerPowerStep = reader.ReadSingle();
        }
        if ((dirtyBits & 2) != 0)
        {
            m_amountCaptured = (int)reader.ReadPackedUInt32();
        }
        if ((dirtyBits & 4) != 0)
        {
            m_currentTeamOwner = (int)reader.ReadPackedUInt32();
        }
        if ((dirtyBits & 8) != 0)
        {
            m_capturingTeam = (int)reader.ReadPackedUInt32();
        }
        if ((dirtyBits & 16) != 0)
        {
            m_previousTeamOwner = (int)reader.ReadPackedUInt32();
        }
        if ((dirtyBits & 32) != 0)
        {
            m_startLockdownTime = reader.ReadSingle();
        }
        if ((dirtyBits & 64) != 0)
        {
            m_timeElapsedSinceStart = reader.ReadSingle();
        }
        if ((dirtyBits & 128) != 0)
        {
            m_isOnLockdown = reader.ReadBoolean();
        }
        if ((dirtyBits & 256) != 0)
        {
            m_totalCaptureAmount = reader.ReadSingle();
        }
    }
}
