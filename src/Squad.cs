/*
 * Manages one networked squad: the group of characters or command agents that one deployment
 * creates, plus the local player's selection and tap-to-move input. A client with authority asks
 * the server to spawn units through Command methods; the server instantiates the prefabs,
 * registers them in characters or commandAgents and spawns them with the right ownership. Synced
 * fields (team, name, index, XP) drive the GUI health slot through hooks that end in RefreshData.
 * Static lists and flags (allInstances, selectedInstance, multipleSquadSelected, playerInstance)
 * hold selection state shared by every squad, so selecting one squad hides the indicators of all
 * the others. Area-damage agents call back into OnAgentActivation, which applies falloff damage on
 * the server only.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CharacterModule;
using CommandModule;
using PlayerUnitsModule;
using PlayerCommandsModule;
using UnityEngine.Networking;

public class Squad : NGNetworkBehaviour, IHealth, ITeam
{
    /// <summary>
    /// Spawn request sent as a Command argument; CmdSpawnCharacters reads only isBot from it and
    /// takes type, rank and level from this squad's synced fields.
    /// </summary>
    public struct CharData
    {
        public bool isBot;
        public CharacterManager.CharacterTypes characterType;
        public int count;
        public int rank;
        public int level;
    }

    /// <summary>
    /// Spawn request for command agents; CmdSpawnCommandAt reads its type, rank and level, while
    /// CmdSpawnCommand uses only isBot from it.
    /// </summary>
    public struct CommandData
    {
        public bool isBot;
        public CommandManager.CommandTypes commandType;
        public int rank;
        public int level;
        public int count;
    }

    /// <summary>
    /// Set in OnStartLocalPlayer; its team decides which squads the local player may select and
    /// move.
    /// </summary>
    public static Squad playerInstance;

    /// <summary>
    /// When true, isSelected reads each squad's partOfMultipleSquad flag instead of comparing with
    /// selectedInstance.
    /// </summary>
    public static bool multipleSquadSelected;
    
    /// <summary>
    /// Kept in step by OnEnable and OnDisable, so it holds every enabled squad on this machine.
    /// </summary>
    public static List<Squad> allInstances = new List<Squad>();
    public static List<Squad> selectedSquad = new List<Squad>();

    /// <summary>
    /// The synced Type, CommandType, Rank and Level below are written by the server before
    /// spawning, so they arrive in the object's initial state and OnStartAuthority can read them.
    /// </summary>
    [SyncVar]
    internal bool isAuthorSquad;
    [SyncVar]
    internal bool isBot;
    [SyncVar]
    internal CharacterManager.CharacterTypes Type;
    [SyncVar]
    internal CommandManager.CommandTypes CommandType;
    [SyncVar]
    internal int Rank, Level;
    /// <summary>
    /// Filled on the server by CmdSpawnCharacters; list order decides which living character
    /// RefreshLeader picks as leader.
    /// </summary>
    internal List<Character> characters = new List<Character>();
    internal List<CommandAgent> commandAgents = new List<CommandAgent>();

    /// <summary>
    /// Fixed formation offsets; indexes outside this array fall back to the ring computed in
    /// GetSlot.
    /// </summary>
    [SerializeField]
    internal Vector3[] characterSlots;

    /// <summary>
    /// Each hook below assigns the field itself, because UNET calls the hook instead of setting the
    /// value on clients.
    /// </summary>
    [SyncVar(hook = "OnNameChanged")]
    public string playerName = string.Empty;

    [SyncVar(hook = "OnXPChanged")]
    public int playerXP = -1;

    [SyncVar(hook = "OnIndexChanged")]
    public int playerIndex = -1;

    /// <summary>
    /// -1 until a team is assigned through CmdTeamChange.
    /// </summary>
    [SyncVar(hook = "OnTeamChanged")]
    internal int _team = -1;

    /// <summary>
    /// Time of the last selection, compared in OnDoubleTouchEmpty to detect a double tap within 0.5
    /// seconds.
    /// </summary>
    public float selectedTime;
    public bool partOfMultipleSquad;

    internal RangeIndicator3D m_RangeIndicator;

    /// <summary>
    /// Outside the array, slots sit on a ring of radius 6 at 30 degrees per index; for example
    /// index 3 gives angle 90, so (sin 90, 0, cos 90) * 6 = (6, 0, 0), and index -1 gives about
    /// (-3, 0, 5.2).
    /// </summary>
    public Vector3 GetSlot(int index)
    {
        if (index > -1 && index < characterSlots.Length)
            return characterSlots[index];
        var angle = 30.0f;
        var slotAngle = index * angle;
        var v = new Vector3(Mathf.Sin(Mathf.Deg2Rad * slotAngle), 0, Mathf.Cos(Mathf.Deg2Rad * slotAngle));
        return v * 6.0f;
    }

    /// <summary>
    /// Returns the first character whose squadSlot matches, skipping destroyed entries; null when
    /// none matches.
    /// </summary>
    public Character GetCharacter(int slot)
    {
        for (var i = 0; i < characters.Count; i++)
        {
            var c = characters[i];
            if (c && c.squadSlot == slot)
                return c;
        }

        return null;
    }

    internal int leaderCharacterIndex;

    private Character _leaderCharacter;
    /// <summary>
    /// Lazily picks a living leader when the cached one is missing or destroyed, using Unity's
    /// overloaded bool test.
    /// </summary>
    public Character leaderCharacter { get {
            if (!_leaderCharacter)
                RefreshLeader();
            return _leaderCharacter;
        } set { _leaderCharacter = value; } }

    /// <summary>
    /// Called with the squad, the new leader and the old leader; the new one is null once no
    /// character is alive.
    /// </summary>
    public static System.Action<Squad, Character, Character> onLeaderChanged;

    [SerializeField]
    internal SquadMovement movement;

    /// <summary>
    /// Runs each frame; RefreshLeader returns at once while the current leader is alive, so this
    /// costs little.
    /// </summary>
    void Update()
    {
        RefreshLeader();
    }

    /// <summary>
    /// Target of the leader's shooting AI, or null when there is no leader or no shootAI.
    /// </summary>
    public NGNetworkBehaviour currentTarget { get { return _leaderCharacter && _leaderCharacter.shootAI ? _leaderCharacter.shootAI.currentTarget : null; } }

    /// <summary>
    /// Ignores characters of other squads; when the whole squad has died it clears selection and
    /// hides its indicators, and when only the leader died it re-picks the leader and moves a
    /// visible range indicator to the new one.
    /// </summary>
    public void CharacterDied(Character c)
    {
        if (c.squad != this) return;
        if (!isAlive)
        {
            SetSelected(false);
            partOfMultipleSquad = false;
            HideRangeIndicator();
            HideLinePath();
            return;
        }
        if (c == leaderCharacter)
        {
            RefreshLeader();
            if (isSelected)
            {
                HideRangeIndicator();
                ShowRangeIndicator();
            }
        }
    }

    /// <summary>
    /// Keeps a living leader; otherwise takes the first living character in list order and raises
    /// onLeaderChanged only when the choice differs from before.
    /// </summary>
    public void RefreshLeader()
    {
        if (_leaderCharacter != null && _leaderCharacter.isAlive) return;
        var oldLeader = _leaderCharacter;
        _leaderCharacter = null;
        for (var i = 0; i < characters.Count; i++)
        {
            var c = characters[i];
            if (!c || !c.isAlive) continue;
            _leaderCharacter = c;
            break;
        }
        if (oldLeader != _leaderCharacter && onLeaderChanged != null)
            onLeaderChanged(this, _leaderCharacter, oldLeader);
    }

    /// <summary>
    /// True for this squad when it is the single selection, or, in multi-select mode, when it is
    /// flagged as part of the group.
    /// </summary>
    internal bool isSelected
    {
        get
        {
            return multipleSquadSelected ? partOfMultipleSquad : selectedInstance == this;
        }
    }

    static internal Squad selectedInstance = null;

    /// <summary>
    /// Deselecting a squad that is not selected does nothing, and squads of another team than the
    /// local player's are never changed.
    /// </summary>
    internal void SetSelected(bool b)
    {
        if (!b && !isSelected)
            return;

        if (playerInstance && this.team != playerInstance.team) return;

        if (b)
        {
            // A single selection ends multi-select mode, and the recorded time lets a quick second
            // tap turn this into a multi-selection.
            multipleSquadSelected = false;
            selectedTime = Time.timeSinceLevelLoad;

            selectedInstance = this;

            ShowRangeIndicator();
            ShowLinePath();

            // deselect other squads
            for (int i = 0, c = allInstances.Count; i < c; ++i)
            {
                var squad = allInstances[i];
                if (!squad || squad == this) continue;
                squad.HideRangeIndicator();
                squad.HideLinePath();
            }
        }
        else if (isSelected)
        {
            selectedInstance = null;
            HideRangeIndicator();
            HideLinePath();
        }
    }

    /// <summary>
    /// Same flow as SetSelected except it leaves multipleSquadSelected untouched; the type argument
    /// is not read.
    /// </summary>
    internal void SetSelectedByType(bool b, CharacterManager.CharacterTypes type)
    {
        if (!b && !isSelected)
            return;

        if (playerInstance && this.team != playerInstance.team) return;

        if (b)
        {
            selectedTime = Time.timeSinceLevelLoad;

            selectedInstance = this;

            ShowRangeIndicator();
            ShowLinePath();

            // deselect other squads
            for (int i = 0, c = allInstances.Count; i < c; ++i)
            {
                var squad = allInstances[i];
                if (!squad || squad == this) continue;
                squad.HideRangeIndicator();
                squad.HideLinePath();
            }
        }
        else if (isSelected)
        {
            selectedInstance = null;
            HideRangeIndicator();
            HideLinePath();
        }
    }

    /// <summary>
    /// Commands run on the server, which writes the SyncVar and lets it propagate to clients.
    /// </summary>
    [Command(channel = 0)]
    public void CmdNameChange(string value)
    {
        playerName = value;
        // Renames the server-side GameObject, for example "Alice" becomes "Alice_Squad".
        name = playerName + "_Squad";
    }
    [Command(channel = 0)]
    public void CmdIndexChange(int value)
    {
        playerIndex = value;
    }
    [Command(channel = 0)]
    public void CmdTeamChange(int value)
    {
        _team = value;
    }

    private void OnNameChanged(string value)
    {
        playerName = value;
        RefreshData();
    }
    /// <summary>
    /// Forwards the new XP to the match manager's team total only where that manager has authority,
    /// then refreshes the GUI slot.
    /// </summary>
    private void OnXPChanged(int value)
    {
        playerXP = value;
        if (MatchManager.instance && MatchManager.instance.hasAuthority)
            MatchManager.instance.CmdSetTeamXP(team, playerXP);
        RefreshData();
    }
    private void OnIndexChanged(int value)
    {
        if (playerIndex != value)
        {
            DebugConsole.Log("Index change from: " + playerIndex + " to: " + value);
        }
        playerIndex = value;
        RefreshData();
    }
    private void OnTeamChanged(int value)
    {
        if (this._team != value)
        {
            DebugConsole.Log("Team change from: " + this._team + " to: " + value);
        }
        _team = value;
        RefreshData();
    }

    public int team { get { return _team; } }

    /// <summary>
    /// Binds this squad to the GUI health slot at playerIndex, setting name text, team colour and
    /// health source; nothing happens while the index is -1.
    /// </summary>
    internal void RefreshData()
    {
        if (playerIndex != -1)
        {
            var ph = GUIManager.instance.playerHealth[playerIndex];
            if (ph)
            {
                if (ph.playerName)
                    ph.playerName.text = playerName;
                if (ph.healthBarFill)
                    ph.healthBarFill.color = MatchManager.GetTeamColor(team);
                ph.targetHealth = this;
            }
        }
    }

    /// <summary>
    /// Sums living and dead characters' health against the first non-null character's maxHealth
    /// times the list count; for example 3 characters with maxHealth 100 and health 100, 50, 0 give
    /// 150 / 300 = 0.5.
    /// </summary>
    public float healthPercentage
    {
        get
        {
            var maxHealth = 0.0f;
            var currentHealth = 0.0f;
            for (var i = 0; i < characters.Count; i++)
            {
                var c = characters[i];
                if (c == null)
                    continue;
                if (maxHealth == 0)
                    maxHealth = c.maxHealth * characters.Count;
                currentHealth += c.health;
            }

            return currentHealth / maxHealth;
        }
    }


    /// <summary>
    /// Weapon data comes from the leader, so it changes when the leader dies and RefreshLeader
    /// picks another.
    /// </summary>
    public WeaponModule.WeaponStat weaponStats
    {
        get { return !leaderCharacter ? null : leaderCharacter.weaponStats; }
    }

    /// <summary>
    /// Setter is empty; assigning has no effect.
    /// </summary>
    [HideInInspector]
    public Weapon _weapon
    {
        get { return !leaderCharacter ? null : leaderCharacter._weapon; }
        set { }
    }

    public void Shoot()
    {
        if (leaderCharacter)
            leaderCharacter.Shoot();
    }

    /// <summary>
    /// Falls back to the SquadMovement on the same object when none was assigned in the inspector.
    /// </summary>
    public override void OnStartClient()
    {
        base.OnStartClient();

        if (!movement)
            movement = GetComponent<SquadMovement>();
    }

    /// <summary>
    /// Marks this as the local player's squad and activates only the "Main" cameras that match its
    /// team: team greater than 0 uses the Player02 camera, otherwise the Player01 camera.
    /// </summary>
    public override void OnStartLocalPlayer()
    {
        base.OnStartLocalPlayer();
        playerInstance = this;

        string nameFilter = (playerInstance && playerInstance.team > 0) ? "Main Camera (Player02)" : "Main Camera (Player01)";
        var cams = FindObjectsOfType<Camera>();
        foreach (var c in cams)
        {
            if (!c.name.Contains("Main")) continue;
            c.gameObject.SetActive(c.name.Contains(nameFilter));
        }
    }

    /// <summary>
    /// Calls the hooks by hand so the owner's GUI slot reflects the current team, name and index,
    /// then, for a non-author squad, asks the server to spawn its characters and command agents.
    /// </summary>
    public override void OnStartAuthority()
    {
        base.OnStartAuthority();

        OnTeamChanged(team);
        OnNameChanged(playerName);
        OnIndexChanged(playerIndex);

        // Only the author squad registers the player's name as the team name.
        if (isAuthorSquad && MatchManager.instance && MatchManager.instance.hasAuthority)
            MatchManager.instance.CmdSetTeamName(team, playerName);

        if (!isAuthorSquad)
        {
            if (Type != CharacterManager.CharacterTypes.NONE)
            {
                CharData data;
                data.isBot = isBot;
                data.characterType = Type;
                data.rank = Rank;
                data.level = Level;

                var characterStats = CharacterManager.GetCharacterStats(Type, Rank, Level);
                // Count defaults to 1 when no stats exist; the server recomputes the count itself
                // in CmdSpawnCharacters.
                data.count = !characterStats ? 1 : characterStats.UnitCount;
                // Passes the local player squad's netId so the server can give authority to that
                // object, or Invalid when there is none.
                CmdSpawnCharacters(data, !playerInstance ? NetworkInstanceId.Invalid : playerInstance.netId);                
            }
            if (CommandType != CommandManager.CommandTypes.NONE)
            {
                CommandData data;
                data.isBot = isBot;
                data.commandType = CommandType;
                data.rank = Rank;
                data.level = Level;

                var commandStats = CommandManager.GetCommandStats(CommandType, Rank, Level);
                data.count = !commandStats ? 1 : commandStats.NumberOfAgents;
                CmdSpawnCommand(data, !playerInstance ? NetworkInstanceId.Invalid : playerInstance.netId);

            }
        }

        // Selection is delayed by 0.1 seconds, only for character squads, which gives the spawn
        // request time before SetSelected runs.
        if (Type != CharacterManager.CharacterTypes.NONE)
            Invoke("SelectMe", 0.1f);
    }

    void SelectMe()
    {
        SetSelected(true);
	}

    /// <summary>
    /// Pushes the current team, name and index through the Command setters so the server-side
    /// values are set when the object starts on the server.
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();
        CmdTeamChange(team);
        CmdNameChange(playerName);
        CmdIndexChange(playerIndex);
    }

    /// <summary>
    /// True while at least one non-null character is alive; an empty list counts as dead.
    /// </summary>
    public bool isAlive
    {
        get
        {
            for (var i = 0; i < characters.Count; i++)
            {
                var c = characters[i];
                if (c != null && c.isAlive) return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Every living character takes the full amount, so squad damage is not split among members.
    /// </summary>
    public void TakeDamage(float amount, float coverMultiplier = 0.25f)
    {
        for(var i=0; i<characters.Count; i++)
        {
            var c = characters[i];
            if (c != null && c.isAlive)
                c.TakeDamage(amount, coverMultiplier);
        }
    }

    /// <summary>
    /// Server side: loads the prefab by type name from Resources, spawns the stat-driven number of
    /// characters (1 without stats) and ends by picking a leader.
    /// </summary>
    [Command(channel = 0)]
    public void CmdSpawnCharacters(CharData data, NetworkInstanceId conn)
    {
        var characterType = Type;
        var rank = Rank;
        var level = Level;
        var unitStats = CharacterManager.GetCharacterStats(characterType, rank, level);
        var count = !unitStats ? 1 : unitStats.UnitCount;
        var isBot = data.isBot;

        // The prefab path is built from the enum name, for example Characters/SNIPER, so prefab
        // names must match the enum values.
        var unitPrefab = Resources.Load<GameObject>("Characters/" + characterType.ToString());

        if (!unitPrefab)
        {
            Debug.LogError("Couldn't load prefab Characters/" + characterType.ToString());
            return;
        }

        for (var i = 0; i < count; ++i)
        {
            var character = Instantiate(unitPrefab);

            // Bot characters are not controlled by a client, so local authority is turned off
            // before spawning.
            if (isBot)
            {
                var ni = character.GetComponent<NetworkIdentity>();
                ni.localPlayerAuthority = false;
            }

            var trans = character.transform;

            var cc = character.GetComponent<Character>();

            cc.characterName = playerName + "_Character_" + i + "_" + characterType.ToString();
            // squadId and squadSlot tie the character to this squad and to a formation position.
            cc.squadId = netId;
            cc.squadSlot = i;
            cc.characterType = characterType;

            // Formation position is offset from the squad and snapped to the nearest NavMesh point
            // within 50 units when one exists.
            var pos = cachedTransform.position + cc.GetFormationPosition();
            NavMeshHit navHit;
            if (NavMesh.SamplePosition(pos, out navHit, 50.0f, -1))
                pos = navHit.position;

            // Paratroopers are placed at height 260 after the NavMesh snap, so they start in the
            // air.
            if (characterType == CharacterManager.CharacterTypes.PARATROOPER)
                pos.y = 260f;

            trans.position = pos;
            trans.rotation = cachedTransform.rotation;

            // realPosition and realRotation start equal to the spawn transform so the character
            // begins at the spawn point.
            cc.realPosition = trans.position;
            cc.realRotation = trans.rotation;

            // Default health of 1000 is kept only when no stats are found.
            float maxHealth = 1000f;

            var characterStats = CharacterManager.GetCharacterStats(characterType, rank, level);
            if (characterStats != null)
            {
                maxHealth = characterStats.MaxHealth;
                // A StartDelay of zero or less lets the character move at once; a positive delay
                // enables movement later through DelayedStart.
                if (characterStats.StartDelay <= 0.0f)
                    cc.canMove = true;
                else StartCoroutine(DelayedStart(cc, characterStats.StartDelay));
            }

            cc.characterLevel = level;
            cc.characterRank = rank;

            cc.health = maxHealth;
            // New characters head for the squad's current destination.
            if (cc.movement && movement)
                cc.movement.wantedPosition = movement.wantedSquadPosition;

            if (!characters.Contains(cc))
                characters.Add(cc);

            // Bots spawn server-owned; player characters get client authority through the object
            // named by conn, or the connection that sent this Command when that object is not
            // found.
            if (isBot)
            {
                NetworkServer.Spawn(character);
            }
            else
            {
                var owner = NetworkServer.FindLocalObject(conn);
                if (owner)
                {
                    NetworkServer.SpawnWithClientAuthority(character, owner);
                }
                else
                {
                    NetworkServer.SpawnWithClientAuthority(character, connectionToClient);
                }
            }

        }

        RefreshLeader();
    }

    /// <summary>
    /// Server side: spawns NumberOfAgents command agents (1 without stats) with gravity off,
    /// scatters them around the squad and schedules staggered drops.
    /// </summary>
    [Command(channel = 0)]
    public void CmdSpawnCommand(CommandData data, NetworkInstanceId conn)
    {
        var commandType = CommandType;
        var rank = Rank;
        var level = Level;
        var agentStats = CommandManager.GetCommandStats(commandType, rank, level);
        var count = !agentStats ? 1 : agentStats.NumberOfAgents;

        var unitPrefab = Resources.Load<GameObject>("CommandAgents/" + commandType.ToString());

        if (!unitPrefab)
        {
            Debug.LogError("Couldn't load prefab CommandAgents/" + commandType.ToString());
            return;
        }

        for (var i = 0; i < count; ++i)
        {
            var commandAgent = Instantiate(unitPrefab);

            var rigidBody = commandAgent.GetComponent<Rigidbody>();
            if (rigidBody)
            {
                rigidBody.useGravity = false;
            }

            if (data.isBot)
            {
                var ni = commandAgent.GetComponent<NetworkIdentity>();
                ni.localPlayerAuthority = false;
            }

            var trans = commandAgent.transform;

            var ca = commandAgent.GetComponent<CommandAgent>();

            // Same naming and squad linkage as characters, keyed by the command type name.
            ca.commandAgentName = playerName + "_CommandAgent_" + i + "_" + commandType.ToString();
            ca.squadId = netId;
            ca.squadSlot = i;
            ca.commandType = commandType;

            var pos = cachedTransform.position;
            NavMeshHit navHit;
            if (NavMesh.SamplePosition(pos, out navHit, 50.0f, -1))
                pos = navHit.position;

            // Bombardment and missile agents start at height 200 after the NavMesh snap.
            if (commandType == CommandManager.CommandTypes.NAVAL_BOMBARDMENT
                || commandType == CommandManager.CommandTypes.MISSILE_STRIKE)
            {
                pos.y = 200f;
            }

            trans.position = pos;
            trans.rotation = cachedTransform.rotation;

            ca.realPosition = trans.position;
            ca.realRotation = trans.rotation;

            float maxHealth = 1000f;

            var commandStats = CommandManager.GetCommandStats(commandType, rank, level);
            if (commandStats != null)
            {
                maxHealth = commandStats.NumberOfAgents;
                // Stored so OnAgentActivation can read radius, damage and type when an agent goes
                // off.
                agentStat = commandStats;

                var angle = Random.Range(1.0f, 360f) * System.Math.PI * 2.0;
                var percent = Random.Range(0.0f, 1.0f);
                // Horizontal offset is a random fraction of CommandRadius in a random direction,
                // and the offset also adds 200 to the height.
                var rad = commandStats.CommandRadius * percent;
                var deploymentPos = new Vector3((float)(rad * System.Math.Cos(angle)), 200f,
                    (float)(rad * System.Math.Sin(angle)));
                ca.cachedTransform.position += deploymentPos;
                ca.realPosition = ca.cachedTransform.position;

                // Agents drop one after another: with Duration 10 and 5 agents the step is 2, so
                // agent 3 gets gravity at DeployDelay plus 6 seconds.
                var stepLength = commandStats.Duration / commandStats.NumberOfAgents;
                if (commandStats.DeployDelay >= 0.0f)
                    StartCoroutine(DelayedAgentDeployment(ca, commandStats.DeployDelay, stepLength * i));

                // Agents carrying a Grenade report their explosion point to OnAgentActivation.
                var grenade = ca.GetComponent<Grenade>();
                if (grenade)
                    grenade.exploded = OnAgentActivation;

            }

            ca.commandLevel = level;
            ca.commandRank = rank;

            ca.health = maxHealth;

            if (!commandAgents.Contains(ca))
                commandAgents.Add(ca);

            // Ownership follows the same rules as characters, but the branch reads this squad's
            // isBot field rather than data.isBot.
            if (isBot)
            {
                NetworkServer.Spawn(commandAgent);
            }
            else
            {
                var owner = NetworkServer.FindLocalObject(conn);
                if (owner)
                {
                    NetworkServer.SpawnWithClientAuthority(commandAgent, owner);
                }
                else
                {
                    NetworkServer.SpawnWithClientAuthority(commandAgent, connectionToClient);
                }
            }

        }
    }

    /// <summary>
    /// Lets the character move once the delay has passed.
    /// </summary>
    IEnumerator DelayedStart(Character c, float delay)
    {
        yield return new WaitForSeconds(delay);
        c.canMove = true;
    }

    /// <summary>
    /// Turning gravity on is what lets the agent fall after its delay.
    /// </summary>
    IEnumerator DelayedAgentDeployment(CommandAgent ca, float delay, float delayAddition)
    {
        yield return new WaitForSeconds(delay + delayAddition);
        var rb = ca.GetComponent<Rigidbody>();
        if (rb)
        {
            rb.useGravity = true;
        }
    }

    /// <summary>
    /// The this == null test catches a destroyed squad whose callback is still registered; damage
    /// is applied on the server only.
    /// </summary>
    private void OnAgentActivation(Vector3 pos)
    {
        if (this == null) return;
        if (agentStat == null) return;

        if (!isServer) return;

        int playerTeam = team;

        var agentRadius = agentStat.RadiusOfAgents;
        var agentStrength = agentStat.DamageOfAgents;

        // Scans every registered health target, skipping non-network, dead, teamless and same-team
        // targets.
        for (int i = 0, c = InterfaceInstances.healthInstances.Count; i < c; ++i)
        {
            var target = InterfaceInstances.healthInstances[i];
            var targetBehaviour = (target as NGNetworkBehaviour);
            if (target == null || targetBehaviour == null)
                continue;
            if (!target.isAlive)
                continue;
            var targetTeam = (target as ITeam);
            if (targetTeam == null || targetTeam.team == playerTeam)
                continue;
            var dis = ToolKit.Distance2D(targetBehaviour.cachedTransform.position, pos);
            if (dis < agentRadius)
            {
                // Against characters the damage is adjusted by command type versus character type
                // through GameConfig.GetDamage.
                float dmg = agentStrength;
                var character = target as Character;
                if (agentStat && character)
                    dmg = GameConfig.GetDamage(dmg, agentStat.CommandType, character.characterType);
                // Damage falls off with distance: at the centre it is full, at the edge zero; with
                // radius 10, distance 5 gives half and distance 2.5 gives about 0.84 of full.
                var applicable = Mathf.SmoothStep(0, dmg, 1 - (dis / agentRadius));
                target.TakeDamage(applicable);
            }
        }
    }

    /// <summary>
    /// Every enabled squad subscribes to the tap gestures, so each tap runs the handlers once per
    /// squad instance.
    /// </summary>
    internal void OnEnable()
    {
        Gesture.onDoubleTapE += OnDoubleTouchEmpty;
        Gesture.onShortTapE += OnTouchDown;
        allInstances.Add(this);
    }

    /// <summary>
    /// Unsubscribes so disabled squads get no more taps, and on the server destroys this squad's
    /// characters.
    /// </summary>
    internal void OnDisable()
    {
        Gesture.onDoubleTapE -= OnDoubleTouchEmpty;
        Gesture.onShortTapE -= OnTouchDown;
        allInstances.Remove(this);

        if (isServer && characters != null)
        {
            for (var i = 0; i < characters.Count; ++i)
                if (characters[i] != null)
                    Destroy(characters[i].gameObject);
            characters.Clear();
        }
    }

    private CommandStat agentStat;

    /// <summary>
    /// Deselects the current squad, then asks the server to deploy a new squad owned by the object
    /// with this squad's netId; isBot stays false.
    /// </summary>
    public void SpawnSquadAt(PlayerUnitsModule.PlayerUnit unit, Vector3 position, Vector3 waypoint)
    {
        if (selectedInstance)
            selectedInstance.SetSelected(false);

        CharData data = default(CharData);
        data.characterType = unit.Type;
        data.rank = unit.Rank;
        data.level = unit.Level;

        CmdSpawnSquadAt(data, position, waypoint, netId);
    }

    /// <summary>
    /// Same request flow as SpawnSquadAt, for command deployments.
    /// </summary>
    public void SpawnCommandAt(PlayerCommand command, Vector3 position)
    {
        CommandData data = default(CommandData);
        data.commandType = command.Type;
        data.rank = command.Rank;
        data.level = command.Level;

        CmdSpawnCommandAt(data, position, netId);
    }

    /// <summary>
    /// Maps indexes 0 to 8 to character types; any other value logs an error and returns NONE.
    /// </summary>
    public static CharacterManager.CharacterTypes IntToCharacterType(int type)
    {
        switch (type)
        {
            case 0:
                return CharacterManager.CharacterTypes.LIGHT_INFANTRY;
            case 1:
                return CharacterManager.CharacterTypes.MORTAR;
            case 2:
                return CharacterManager.CharacterTypes.HEAVY_INFANTRY;
            case 3:
                return CharacterManager.CharacterTypes.BAZOOKA;
            case 4:
                return CharacterManager.CharacterTypes.M4_SHERMAN;
            case 5:
                return CharacterManager.CharacterTypes.PARATROOPER;
            case 6:
                return CharacterManager.CharacterTypes.RANGER;
            case 7:
                return CharacterManager.CharacterTypes.SNIPER;
            case 8:
                return CharacterManager.CharacterTypes.HEAVY_MG;
            default:
                Debug.LogError("IntToCharacterType: Invalid character type " + type);
                return CharacterManager.CharacterTypes.NONE;
        }
    }

    /// <summary>
    /// Server side: checks stats and the player's manpower, deducts the deploy cost, then
    /// instantiates a new squad from the network manager's player prefab.
    /// </summary>
    [Command]
    public void CmdSpawnSquadAt(CharData data, Vector3 position, Vector3 waypoint, NetworkInstanceId ownerId)
    {
        if (!NetworkServer.active)
            return;

        var characterType = data.characterType;
        var rank = data.rank;
        var level = data.level;

        // Find character in database
        var characterStat = CharacterManager.GetCharacterStats(characterType, rank, level);

        // Missing stats or too little manpower return before any manpower is taken.
        if (characterStat == null)
            return; // if not found, return without deducting anything

        var squadCost = characterStat.Deploycost;

        // if player dont have enough manpower
        if (MatchManager.instance.GetManPower(playerIndex) < squadCost)
            return;

        // Otherwise, we proceed by deducting manpower
        MatchManager.instance.RemoveManPower(playerIndex, squadCost);

        // Deploys the squad
        var rotation = position.x > 0 ? Quaternion.Euler(0, -90, 0) : Quaternion.Euler(0, 90, 0);
        var squadGo = (GameObject)Instantiate(NGNetworkManager.instance.playerPrefab, position, 
            rotation);
        squadGo.name = "PlayerSquad_" + ((int)characterType);
        var squad = squadGo.GetComponent<Squad>();
        var squadMovement = squadGo.GetComponent<SquadMovement>();
        if (squadMovement)
        {
            // The waypoint becomes the new squad's destination before it spawns.
            squadMovement.wantedSquadPosition = waypoint;
        }

        // Type, Rank and Level are set before spawning so the client receives them in the initial
        // state and OnStartAuthority can request the characters.
        squad.Type = characterType;
        squad.Rank = rank;
        squad.Level = level;

        var owner = NetworkServer.FindLocalObject(ownerId);
        if (owner)
        {
            NetworkServer.SpawnWithClientAuthority(squadGo, owner);
        }
        else
        {
            NetworkServer.SpawnWithClientAuthority(squadGo, connectionToClient);
        }

        // The new squad takes over this squad's team.
        squad.CmdTeamChange(team);
        squad.playerIndex = team;
        squad.CmdIndexChange(team);
        
        squad.SetSelected(true);
        
    }

    /// <summary>
    /// Taps within 100 pixels of the bottom of the screen are ignored; otherwise the tap is
    /// projected onto the ground plane at height zero.
    /// </summary>
    internal void OnDoubleTouchEmpty(Vector2 pos)
    {
        if (pos.y < 100) return;
        if (!Camera.main) return;

        var clickPos = Vector3.zero;
        var plane = new Plane(Vector3.up, Vector3.zero);

        var ray = Camera.main.ScreenPointToRay(pos);
        UnityEngine.Debug.Log("EnteredDoubleTouch");
        float dis;
        if (plane.Raycast(ray, out dis))
        {
            UnityEngine.Debug.Log("Executed!!!!!!");
            clickPos = ray.GetPoint(dis);

            CharacterManager.CharacterTypes characterType = CharacterManager.CharacterTypes.NONE;
            bool isSquadPart = false;
            
            // A double tap within 0.5 seconds of selecting one of the player's squads starts
            // multi-select mode for its type.
            if(selectedInstance != null 
                && selectedInstance.team == playerInstance.team
                && (Time.timeSinceLevelLoad - selectedInstance.selectedTime) < 0.5f){
                
                multipleSquadSelected = true;
                characterType = selectedInstance.Type;
                isSquadPart = true;
            }

            // In multi-select, the player's squads of the same type join the group and the
            // player's other squads leave it.
            if (isSquadPart)
            {
                foreach (var squad in allInstances)
                {
                    if(squad.team == playerInstance.team
                        && squad.Type == characterType)
                        squad.partOfMultipleSquad = true;
                    else if(squad.team == playerInstance.team)
                        squad.partOfMultipleSquad = false;
                }
            }
            else
            {
                // Without multi-select, a double tap sends every squad of the player's team to the
                // tapped point.
                foreach (var squad in allInstances)
                {
                    if (squad.team == playerInstance.team)
                    {
                        squad.movement.Stop();
                        squad.movement.wantedSquadPosition = clickPos;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A single tap moves only the squads in the multi-selection, and only while multi-select mode
    /// is on.
    /// </summary>
    internal void OnTouchDown(Vector2 pos)
    {
        if (pos.y < 100) return;
        if (!Camera.main) return;

        var clickPos = Vector3.zero;
        var plane = new Plane(Vector3.up, Vector3.zero);

        var ray = Camera.main.ScreenPointToRay(pos);
        float dis;
        if (plane.Raycast(ray, out dis))
        {
            clickPos = ray.GetPoint(dis);

            if (multipleSquadSelected)
            {
                foreach (var squad in allInstances)
                {
                    if (squad.partOfMultipleSquad)
                    {
                        squad.movement.Stop();
                        squad.movement.wantedSquadPosition = clickPos;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same deduct-then-deploy flow as CmdSpawnSquadAt, but sets CommandType so OnStartAuthority on
    /// the new object requests command agents.
    /// </summary>
    [Command]
    public void CmdSpawnCommandAt(CommandData data, Vector3 position, NetworkInstanceId ownerId)
    {
        if (!NetworkServer.active)
            return;

        var commandType = data.commandType;
        var rank = data.rank;
        var level = data.level;

        // Find command in database
        var commandStat = CommandManager.GetCommandStats(commandType, rank, level);

        if (commandStat == null)
            return; // if not found, return without deducting anything

        var commandCost = commandStat.DeployCost;
        
        var playerTeamManpower = MatchManager.instance.GetManPower(playerIndex);
        
        // if player dont have enough manpower
        if (playerTeamManpower < commandCost)
            return;

        // Otherwise, we proceed by deducting manpower
        MatchManager.instance.RemoveManPower(playerIndex, commandCost);

        // Deploys the squad
        var rotation = position.x > 0 ? Quaternion.Euler(0, -90, 0) : Quaternion.Euler(0, 90, 0);
        var squadGo = (GameObject)Instantiate(NGNetworkManager.instance.playerPrefab, position, rotation);
        squadGo.name = "PlayerCommand_" + ((int)commandType);

        var squad = squadGo.GetComponent<Squad>();
        
        squad.CommandType = commandType;
        squad.Rank = rank;
        squad.Level = level;

        var owner = NetworkServer.FindLocalObject(ownerId);
        if (owner)
        {
            NetworkServer.SpawnWithClientAuthority(squadGo, owner);
        }
        else
        {
            NetworkServer.SpawnWithClientAuthority(squadGo, connectionToClient);
        }

        squad.CmdTeamChange(team);
        squad.playerIndex = team;
        squad.CmdIndexChange(team);
    }

    /// <summary>
    /// Only the leader shows its range bar.
    /// </summary>
    internal void ShowRangeIndicator()
    {
        if (leaderCharacter && leaderCharacter.rangeIndicator)
            leaderCharacter.rangeIndicator.ShowBar();
    }

    /// <summary>
    /// Hides every character's bar, not just the leader's, so a bar left on a former leader is
    /// cleared too; returns whether any bar was visible.
    /// </summary>
    internal bool HideRangeIndicator()
    {
        bool wasShown = false;
        for (var i = 0; i < characters.Count; i++)
        {
            var c = characters[i];
            if (c && c.rangeIndicator)
            {
                if (!wasShown && !c.rangeIndicator.IsHidden())
                    wasShown = true;
                c.rangeIndicator.HideBar();
            }
        }

        return wasShown;
    }


    /// <summary>
    /// Activates the movement trail only when it is inactive.
    /// </summary>
    internal void ShowLinePath()
    {
        if (movement && movement.trail)
        {
            if (!NGUITools.GetActive(movement.trail.gameObject))
                NGUITools.SetActive(movement.trail.gameObject, true);
        }
    }

    /// <summary>
    /// Deactivates the movement trail only when it is active.
    /// </summary>
    internal void HideLinePath()
    {
        if (movement && movement.trail)
        {
            if (NGUITools.GetActive(movement.trail.gameObject))
                NGUITools.SetActive(movement.trail.gameObject, false);
        }
    }
}
