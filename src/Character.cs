/*
 * Networked squad soldier: the owning instance steers a NavMeshAgent, animates from its velocity
 * and sends position, rotation, velocity and cover to the server every frame through CmdSync,
 * while every other instance eases towards those synced values. Start waits until rank and level
 * arrive by sync, then loads stats and mounts a weapon, and on clients adds a health bar and range
 * indicator for the squad leader. Health changes only on the server, through TakeDamage or
 * CmdHeal; the OnHealthChanged hook then updates animation and the squad, and adds cleanup on
 * death. Squad membership is resolved from squadId by OnSetSquad, which several startup callbacks
 * retry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class Character : NGNetworkBehaviour, IHealth, IWeapon, ITeam
{
    /// <summary>
    /// Every spawned character, added without duplicates in OnStartServer and OnStartClient and
    /// removed in OnDisable; 12 is only the starting capacity.
    /// </summary>
    internal static List<Character> allInstances = new List<Character>( 12 );
    internal static System.Text.StringBuilder sb = new System.Text.StringBuilder( 128, 512 );

    [Header( "Networking" )]
    public float networkSyncInterval = 0.11f;
    /// <summary>
    /// Multiplied by unscaled frame time in the non-owner branch of Update; at 5 and 60 fps each
    /// frame closes about 8% of the gap to the synced pose.
    /// </summary>
    public  float interpolationSpeed = 5;

    /// <summary>
    /// The hook also renames the GameObject, so a change shows up in the hierarchy on every peer.
    /// </summary>
    [SyncVar( hook = "OnSetName" )]
    public  string characterName             = string.Empty;
    /// <summary>
    /// -1 means not yet synced; Start loops frame by frame until both rank and level have left -1.
    /// </summary>
    [SyncVar]
    public  int    characterLevel            = -1;
    [SyncVar]
    public  int    characterRank             = -1;
    /// <summary>
    /// Written only on the server, by CmdSync and OnStartServer; non-owners interpolate towards it
    /// and the owner snaps to it once in Start.
    /// </summary>
    [SyncVar]
    [HideInInspector]
    public  Vector3    realPosition          = Vector3.zero;
    [SyncVar]
    [HideInInspector]
    public  Quaternion realRotation          = Quaternion.identity;
    [SyncVar]
    [HideInInspector]
    public  Vector3    realVelocity          = Vector3.zero;
    [HideInInspector]
    internal CharacterModule.CharacterStat _characterLevelStat;
    [SyncVar]
    public  CharacterModule.CharacterManager.CharacterTypes characterType;
    /// <summary>
    /// Handed to the weapon as its target bone once the weapon is mounted in Start.
    /// </summary>
    public  Transform                                       weaponMountPoint;
    bool currentState;

    public CharacterMovement movement;

    internal                float     slowdownDistance = 0.5f;
    [SerializeField]
    internal                NavMeshAgent navAgent;
    /// <summary>
    /// Set true when MoveTo issues a destination, and false once the agent arrives or the target
    /// has no walkable point nearby.
    /// </summary>
    internal                bool         findPath;
    internal                Collider     coll;
    public                  Animator     animator;
    /// <summary>
    /// Found next to the squad in OnSetSquad; AddHealthBar hands it the tutorial line trail.
    /// </summary>
    internal                SquadMovement squadMovement;
    internal                CharacterAI   characterAi;
    /// <summary>
    /// Flat (XZ) distance to the current target, refreshed by MoveTo and by Update while a path
    /// exists.
    /// </summary>
    float currentDistanceToTarget;
    internal bool hasRangeIndicator;
    /// <summary>
    /// Guards against adding a second CharacterCleanup if the death branch runs again.
    /// </summary>
    CharacterCleanup cleanup;
    public   GameObject deathEffect;
    [SyncVar]
    internal bool _canMove;

    /// <summary>
    /// Starts at NONE so the first UpdateAudio call always starts one of the two loops.
    /// </summary>
    enum SoundStatus
    {
        NONE,
        IDLE,
        MOVE,
    }

    SoundStatus currentAudioStatus = SoundStatus.NONE;
    /// <summary>
    /// The looping source that is playing; it is stopped before any new loop starts and again in
    /// OnDestroy.
    /// </summary>
    AudioSource currentAudioSource;

    [SyncVar( hook = "OnSetSquad" )]
    public  NetworkInstanceId squadId;
    public Squad              squad;
    [SyncVar( hook = "OnSquadSlotChanged" )]
    [HideInInspector]
    public int squadSlot = -1;
    [SyncVar( hook = "CycleOffsetChanged" )]
    [HideInInspector]
    public float currentCycleOffset;
    [SyncVar]
    public bool  isInCover;
    /// <summary>
    /// -1 while no squad is resolved, which AddHealthBar treats as a non-zero team.
    /// </summary>
    public int team => squad ? squad.team : -1;

    /// <summary>
    /// Only the leader holds one; LeaderChanged moves it from the old leader to the new one.
    /// </summary>
    public HealthBar       healthBar;
    public RangeIndicator3D rangeIndicator;
    public ShootAI _shootAI;
    public ShootAI shootAI => _shootAI;

    public Animation           colorAnim;
    public SkinnedMeshRenderer characterRenderer;

    /// <summary>
    /// A SyncVar hook replaces the automatic assignment on clients, so the value has to be stored
    /// here by hand.
    /// </summary>
    void OnSetName( string value )
    {
        characterName = value;
        name = value + "_Character";
    }

    [Command]
    public void CmdSetCharacterName( string value )
    {
        // Runs on the server, where assigning the SyncVar sends it to every client and fires
        // OnSetName there.
        characterName = value;
    }

    /// <summary>
    /// Falls back to the default weapon name while stats are still loading.
    /// </summary>
    public string weaponName => CharacterStat == null ? "MP40" : CharacterStat.Weapon;

    [HideInInspector]
    public WeaponModule.WeaponStat weaponStats
    {
        // Looked up again on every access from name, rank and level; null when no WeaponManager
        // exists.
        get
        {
            if ( !WeaponModule.WeaponManager.instance )
                return null;
            return WeaponModule.WeaponManager.instance.GetWeaponStats( weaponName, characterRank, characterLevel );
        }
    }

    public void Shoot()
    {
        // Does nothing until Start has mounted a weapon.
        if ( _weapon )
            _weapon.Shoot();
    }

    [HideInInspector]
    internal CharacterModule.CharacterStat CharacterStat => _characterLevelStat;

    [HideInInspector]
    public Weapon _weapon { get; set; }

    [Command( channel = 2 )]
    void CmdSync( Vector3 position, Quaternion rotation, Vector3 velocity, bool cover )
    {
        // Each value is reassigned only when Compare reports a difference, so values it treats as
        // equal do not mark the SyncVar for sending again.
        if ( isServer )
        {
            if ( !realPosition.Compare( position ) )
                realPosition = position;

            if ( !realRotation.Compare( rotation ) )
                realRotation = rotation;

            if ( !realVelocity.Compare( velocity ) )
                realVelocity = velocity;

            if ( isInCover != cover )
                isInCover = cover;
        }
    }

    void SetAimingAnimation( bool value )
    {
        // currentState caches the last value, so the animator is only touched when aiming starts
        // or stops; the four heavy types also crouch while aiming.
        if ( animator && currentState != value )
        {
            currentState = value;
            animator.SetBool( "aiming", value );
            switch ( characterType )
            {
                case CharacterModule.CharacterManager.CharacterTypes.MORTAR:
                case CharacterModule.CharacterManager.CharacterTypes.BAZOOKA:
                case CharacterModule.CharacterManager.CharacterTypes.SNIPER:
                case CharacterModule.CharacterManager.CharacterTypes.HEAVY_MG:
                    animator.SetBool( "crouching", value );
                    break;
            }
        }
    }

    internal void Move( Vector3 velocity )
    {
        // only if we are the owner, disable navmesh agent, apply direct movement
        if ( !hasAuthority )
            return;

        // if we don't have a navmesh agent - don't even bother wasting processor power on it
        if ( !navAgent )
            return;

        // disable navigation mesh
        if ( navAgent.hasPath )
        {
            // The path is cleared first so the agent's path steering does not override the
            // velocity set directly below.
            navAgent.Stop();
            navAgent.ResetPath();
        }
        // apply velocity
        if ( !Flock() )
            navAgent.velocity = velocity;
    }

    internal void MoveTo( Vector3 position )
    {
        // only if we are the owner, enable navmesh agent, set movement target
        if ( !hasAuthority )
            return;

        // if we don't have a navmesh agent - don't even bother wasting processor power on it
        if ( !navAgent )
            return;

        // Measured before the pathPending return, so the distance stays current even while a path
        // is still being computed.
        currentDistanceToTarget = ToolKit.Distance2D( cachedTransform.position, position );

        if ( navAgent.pathPending )
            return;

        // GetAreaFromName gives an area index, and shifting 1 by it turns that index into the area
        // mask SamplePosition expects.
        int walkableMask = 1 << NavMesh.GetAreaFromName( "Walkable" );

        NavMeshHit hit;
        // The target snaps to the nearest walkable point within 1 unit; further away it is
        // unreachable and the request is dropped.
        if ( NavMesh.SamplePosition( position, out hit, 1f, walkableMask ) )
        {
            position = hit.position;

            float distanceToPosition = ToolKit.Distance2D( navAgent.destination, position );
            // Re-paths only when idle or when the new point is more than 1 unit (flat) from the
            // current destination; a destination of (0,0,0) and a new target of (0.5,0,0.5) are
            // about 0.71 apart, so the path is kept.
            if ( ( !navAgent.hasPath && !navAgent.pathPending ) ||
                 distanceToPosition > 1f )
            {
                // Clears leftover velocity from direct Move calls before a fresh path starts.
                if ( !navAgent.hasPath )
                    navAgent.velocity = Vector3.zero;

                navAgent.SetDestination( position );
                findPath = true;
            }

            // Counts as arrived under 0.1 remaining, so the agent is stopped instead of creeping
            // the last bit.
            if ( navAgent.hasPath &&
                 navAgent.remainingDistance < 0.1f )
            {
                navAgent.Stop();
                navAgent.ResetPath();
                findPath = false;
            }
        }
        else
        {
            findPath = false;
        }
    }

    internal void Update()
    {
        // Both guards keep dead or not yet initialised characters from animating, syncing or
        // playing sound.
        if ( !isAlive )
            return;

        if ( !CharacterStat )
            return;

        // if we are the owner
        if ( hasAuthority )
        {
            // can't do anything without squad
            if ( squad == null )
                return;

            if ( !navAgent )
                return;

            // The owner uses the agent's own velocity both to animate and to send to the server.
            Vector3 velocity = navAgent.velocity;

            float velocityMagnitude = velocity.magnitude;

            if ( navAgent.hasPath )
                currentDistanceToTarget = ToolKit.Distance2D( cachedTransform.position, navAgent.destination );

            if ( animator )
            {
                animator.SetFloat( "velocity", velocityMagnitude );
                // Only an exactly zero speed counts as stopped.
                animator.SetBool( "stopped", velocityMagnitude == 0f );

                // Velocity in local space splits into forward and strafe blend values, so walking
                // backwards gives a negative forward value.
                Vector3 localVelocity = cachedTransform.InverseTransformDirection( velocity );
                animator.SetFloat( "forward", localVelocity.z );
                animator.SetFloat( "strafe", localVelocity.x );
            }

            float rotationSpeed = CharacterStat.RotationSpeed;

            // rotate towards target so we can aim
            if ( shootAI && shootAI.rotateTowardsTarget && shootAI.canShootTarget )
            {
                // Height is flattened so the character only turns around the vertical axis; Awake
                // turns off agent rotation, so this is the only place the owner's rotation
                // changes.
                Vector3 lookRotation = ( shootAI.currentTarget.transform.position - cachedTransform.position );
                lookRotation.y = 0f;
                cachedTransform.rotation = Quaternion.LookRotation( lookRotation, Vector3.up );
            }

            // apply to network
            CmdSync( cachedTransform.position, cachedTransform.rotation, velocity, isInCover );
        }
        // true when offline or on server with client authority
        else
        {
            // Non-owners ease towards the server's pose; unscaled time keeps this moving even
            // while Time.timeScale is changed.
            cachedTransform.position = Vector3.Lerp( cachedTransform.position, realPosition, Time.unscaledDeltaTime * interpolationSpeed );
            cachedTransform.rotation = Quaternion.Slerp( cachedTransform.rotation, realRotation, Time.unscaledDeltaTime * interpolationSpeed );

            if ( animator )
            {
                float velocityMagnitude = realVelocity.magnitude;
                animator.SetFloat( "velocity", velocityMagnitude );
                animator.SetBool( "stopped", velocityMagnitude == 0f );

                Vector3 localVelocity = cachedTransform.InverseTransformDirection( realVelocity );
                animator.SetFloat( "forward", localVelocity.z );
                animator.SetFloat( "strafe", localVelocity.x );
            }
        }

        // Runs in both branches and reads the synced realVelocity, so owner and observers pick
        // sounds from the same value.
        UpdateAudio();
        if ( shootAI )
        {
            SetAimingAnimation( shootAI.canShootTarget );
        }
    }

    public bool canMove
    {
        get
        {
            // Dead or raised above 0.5 means no movement; a character spawned above 100, which
            // Start gives a parachute, stays blocked until it is at or below 0.5.
            if ( !isAlive )
                return false;

            if ( cachedTransform.position.y > 0.5f )
                return false;

            return _canMove;
        }
        set { _canMove = value; }
    }

    void UpdateAudio()
    {
        // Below 0.1 speed the idle loop plays; the loop only changes when the status switches, not
        // every frame.
        if ( realVelocity.magnitude < 0.1f )
        {
            // set sound
            if ( currentAudioStatus != SoundStatus.IDLE )
            {
                currentAudioStatus = SoundStatus.IDLE;

                if ( currentAudioSource )
                {
                    // The old loop is stopped before a new one starts, so only one loop source
                    // exists per character.
                    AudioManager.instance.StopLooping( currentAudioSource );
                    currentAudioSource = null;
                }

                var clip = CharacterStat ? CharacterStat.GetIdleSoundClip() : null;
                // play the sound
                if ( clip )
                {
                    currentAudioSource = AudioManager.instance.PlayLooping( clip, cachedTransform );
                }
            }
        }
        else
        {
            if ( currentAudioStatus != SoundStatus.MOVE )
            {
                currentAudioStatus = SoundStatus.MOVE;

                if ( currentAudioSource )
                {
                    AudioManager.instance.StopLooping( currentAudioSource );
                    currentAudioSource = null;
                }

                var clip = CharacterStat ? CharacterStat.GetMoveSoundClip() : null;
                // play the sound
                if ( clip )
                {
                    currentAudioSource = AudioManager.instance.PlayLooping( clip, cachedTransform );
                }
            }

            // change pitch of sound depending on acceleration
            if ( currentAudioSource && movement )
            {
                // Pitch follows acceleration against movement speed: an acceleration of 2 at speed
                // 4 gives 2/4*0.5 = 0.25 and a pitch of 0.75; the clamp keeps pitch between 0.5
                // and 1.5.
                float v = Mathf.Clamp( movement.CurrentAccelerationVelocity / CharacterStat.MovementSpeed *0.5f, -0.5f, 0.5f );
                currentAudioSource.pitch = 1f - v;
            }
        }
    }

    public void OnSetSquad( NetworkInstanceId id )
    {
        // Used both as the squadId hook and as a direct retry from the startup callbacks; the
        // lookup uses the server or client object table depending on where it runs.
        GameObject squadGameObject = isServer ? NetworkServer.FindLocalObject( id ) : ClientScene.FindLocalObject( id );

        if ( squadGameObject == null )
        {
            Debug.LogError( ( isServer ? "Server: " : "Client: " ) + "Trying to set null squad" );
            return;
        }

        // assing squad
        squad = squadGameObject.GetComponent<Squad>();

        // assign squad movement
        squadMovement = squadGameObject.GetComponent<SquadMovement>();

        // add this character to squad
        if ( !squad.characters.Contains( this ) )
            squad.characters.Add( this );

        if ( movement )
            movement.squad = squad;
    }

    /// <summary>
    /// False while no squad is resolved.
    /// </summary>
    public bool isLeader => squad && squad.leaderCharacter == this;

    /// <summary>
    /// Calculates the position of the character based on the squadSlot and the character's collider.
    /// </summary>
    /// <returns>The calculated position.</returns>
    public Vector3 GetFormationPosition()
    {
        // The leader's slot sits at the origin; other slots line up along the local z axis.
        if ( squadSlot == 0 )
            return Vector3.zero;

        float length;
        if ( coll )
        {
            // The collider's depth sets the spacing, or 2 when there is no collider.
            length = coll.bounds.size.z;
        }
        else
        {
            length = 2f;
        }
        // x = 0	
        // calculate z
        float sign;
        // Odd slots go in front (+z) and even slots behind (-z): slot 1 gives +1*length, slot 2
        // gives -1*length, slot 3 gives +2*length and slot 4 gives -2*length.
        if ( ( squadSlot - 1 ) % 2 == 0 )
        {
            sign = 1f;
        }
        else
        {
            sign = -1f;
        }

        int idx = 1 + ( squadSlot - 1 ) / 2;

        return new Vector3( 0f, 0f, ( sign * idx * length ) );
    }


    internal void OnSquadSlotChanged( int slot )
    {
        // Stored by hand because the hook replaces the automatic assignment; a squad member's
        // agent stops avoiding obstacles.
        squadSlot = slot;

        if ( squad && navAgent )
        {
            navAgent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;
        }
    }

    [Command( channel = 0 )]
    internal void CmdSetSlot( int slot )
    {
        squadSlot = slot;
    }

    void CycleOffsetChanged( float offset )
    {
        currentCycleOffset = offset;

        // Skipped until the animator is ready; Start sets the same offset again once it is.
        if ( animator && animator.isInitialized )
        {
            animator.SetFloat( "cycleOffset", offset );
        }
    }

    [Command( channel = 0 )]
    internal void CmdSetCycleOffset( float offset )
    {
        if ( isServer )
        {
            if ( currentCycleOffset != offset )
                currentCycleOffset = offset;
        }
    }

    /// <summary>
    /// Missing references are filled from components on the same object, unless they were already
    /// assigned.
    /// </summary>
    internal void Awake()
    {
        if ( !animator )
            animator = GetComponent<Animator>();
        if ( !characterAi )
            characterAi = GetComponent<CharacterAI>();
        if ( !coll )
            coll = GetComponent<Collider>();
        if ( !movement )
            movement = GetComponent<CharacterMovement>();

        if ( navAgent )
        {
            // The agent stays off until OnStartAuthority turns it on, so only the owner
            // path-finds; updateRotation is off because Update sets the facing by hand.
            navAgent.enabled = false;

            navAgent.updateRotation  = false;
            navAgent.stoppingDistance = 0.05f;
            navAgent.autoBraking      = true;
        }

        // Registered here and removed in OnDestroy, which also drops the static event subscription
        // that would otherwise keep this object referenced.
        InterfaceInstances.healthInstances.Add( this );
        InterfaceInstances.weaponInstances.Add( this );
        InterfaceInstances.teamInstances.Add( this );

        Squad.onLeaderChanged += LeaderChanged;
    }

    void LeaderChanged( Squad s, Character newLeader, Character oldLeader )
    {
        // The event is static and fires for every squad, so other squads' changes are ignored.
        if ( s != squad )
            return;

        if ( newLeader == this )
        {
            // The existing bar moves from the old leader instead of a duplicate being created; a
            // new one is only made when none was passed over.
            if ( oldLeader )
            {
                healthBar            = oldLeader.healthBar;
                oldLeader.healthBar  = null;
            }

            if ( healthBar == null )
                AddHealthBar();
        }
    }

    void OnDestroy()
    {
        Squad.onLeaderChanged -= LeaderChanged;

        InterfaceInstances.healthInstances.Remove( this );
        InterfaceInstances.weaponInstances.Remove( this );
        InterfaceInstances.teamInstances.Remove( this );

        // UI objects live outside this hierarchy, so they are destroyed explicitly.
        if ( healthBar )
            Destroy( healthBar.cachedGameObject );

        if ( rangeIndicator )
            Destroy( rangeIndicator.gameObject );

        if ( currentAudioSource )
        {
            AudioManager.instance.StopLooping( currentAudioSource );
            currentAudioSource = null;
        }
    }

    public override void OnStartAuthority()
    {
        base.OnStartAuthority();

        // The squad object may not have existed when the hook first fired, so the lookup is
        // retried here.
        if ( squad == null && squadId != NetworkInstanceId.Invalid )
            OnSetSquad( squadId );

        if ( navAgent )
            navAgent.enabled = true;

        // The owner always ends up with a ShootAI, adding one when none is on the object; Update
        // rotates and aims through it.
        if ( _shootAI == null )
            _shootAI = GetComponent<ShootAI>();

        if ( _shootAI == null )
            _shootAI = cachedGameObject.AddComponent<ShootAI>();
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        if ( squad == null && squadId != NetworkInstanceId.Invalid )
            OnSetSquad( squadId );

        if ( !allInstances.Contains( this ) )
            allInstances.Add( this );

        if ( colorAnim )
        {
            // Builds a legacy one-shot clip at runtime that animates the alpha of _HighlightColor
            // on material slots 0 and 1 along the loader's curve, registered as "highlight".
            var clip        = new AnimationClip();
            clip.legacy   = true;
            clip.wrapMode = WrapMode.Once;
            clip.SetCurve( string.Empty, typeof( Material ), "[0]._HighlightColor.a", Loader.instance.characterHighlightCurve );
            clip.SetCurve( string.Empty, typeof( Material ), "[1]._HighlightColor.a", Loader.instance.characterHighlightCurve );
            colorAnim.AddClip( clip, "highlight" );
        }

        if ( characterRenderer == null )
            characterRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
    }

    /// <summary>
    /// A coroutine, because stats can only load after rank and level have arrived by sync.
    /// </summary>
    System.Collections.IEnumerator Start()
    {
        if ( navAgent )
        {
            // Warp puts the agent on the spawn position so it does not start from a stale
            // location.
            navAgent.Warp( cachedTransform.position );
        }

        if ( isClient && animator && animator.isInitialized )
        {
            animator.SetFloat( "cycleOffset", currentCycleOffset );
            animator.SetInteger( "characterType", (int) characterType );
        }

        // set squad if squad != null
        if ( squad == null && squadId != NetworkInstanceId.Invalid )
            OnSetSquad( squadId );
        // recalculate formation position if leader
        if ( squad )
            squad.RefreshData();
        // set squad in the movement class (for max speed)
        if ( movement )
            movement.squad = squad;
        // set initial transform if has authority
        if ( hasAuthority )
        {
            // The owner takes the server's starting pose once.
            cachedTransform.position = realPosition;
            cachedTransform.rotation = realRotation;
        }


        int frameSkip = 0;
        // Yields one frame per loop until both synced values are no longer -1.
        while ( characterRank == -1 || characterLevel == -1 )
        {
            ++frameSkip;
            yield return null;
        }

        _characterLevelStat = CharacterModule.CharacterManager.GetCharacterStats( characterType, characterRank, characterLevel );

        // get weapon
        _weapon = WeaponModule.WeaponManager.instance.GetWeapon( weaponName );
        // The weapon becomes a child with a reset local transform, then gets its owner, stats and
        // mount bone.
        if ( _weapon )
        {
            // nest weapon object under the character
            _weapon.cachedTransform.parent = cachedTransform;
            _weapon.cachedTransform.ResetLocal();
            // assign owner and stats
            _weapon.owner   = this;
            _weapon.stats = weaponStats;
            // when character mount the weapon, we tell the weapon about it.
            if ( weaponMountPoint )
                _weapon.targetBone = weaponMountPoint;

            if ( animator )
            {
                // Hand IK on the animator's object follows the mounted weapon.
                WeaponIK ik = animator.gameObject.AddComponent<WeaponIK>();
                ik.weapon   = _weapon;
                ik.ikActive = true;
            }
        }
        else
        {
            Debug.LogError( "Couldn't assing weapon " + weaponName + " to " + name );
        }

        // Leader UI and the deploy sound are client-side only; the sound plays at ground height
        // under the character.
        if ( isClient )
        {
            if ( isLeader )
            {
                AddHealthBar();
                AddRangeIndicator();
            }

            AudioClip sound = CharacterStat.GetDeploySoundClip();
            if ( sound )
            {
                Vector3 soundPos = cachedTransform.position;
                soundPos.y = 0f;
                AudioManager.instance.PlayOneShot( sound, soundPos );
            }
        }

        // create parachute if character is high up
        if ( cachedTransform.position.y > 100 )
        {
            // A character spawned above 100 gets a parachute parented to it, pointing back to this
            // character.
            GameObject parachuteGo = Instantiate( Resources.Load<GameObject>( "Parachute" ) );
            if ( parachuteGo )
            {
                parachuteGo.transform.parent = cachedTransform;
                parachuteGo.transform.ResetLocal();
                Parachute p = parachuteGo.GetComponent<Parachute>();
                if ( p )
                    p.parent = this;
            }
        }
    }

    public bool Flock()
    {
        // Same-team squads, including this character's own; its own leader is later skipped when
        // the distance is exactly zero.
        List<Squad> neighbours = new List<Squad>();
        foreach ( Squad instance in Squad.allInstances )
        {
            if ( instance.team != squad.team )
                continue;
            neighbours.Add( instance );
        }

        Vector3 separation = Vector3.zero;
        Vector3 alignment = Vector3.zero;
        Vector3 position = Vector3.zero;
        Vector3 cohesion = Vector3.zero;

        // Closer than 2.5 to another leader pushes this character away.
        float minDistSquad = 2f;
        float minDistCharacter = 2.5f;

        float maxDistSquad = 10f;
        float maxDistCharacter = 6f;

        int separationCount = 0;
        int cohesionCount = 0;

        // try to flock to other squads
        foreach(Squad s in neighbours)
        {
            if ( !s.isAlive )
                continue;

            // Distances are measured from this character to each squad's leader, not to the squad
            // object.
            float dist = Vector3.Distance( transform.position, s.leaderCharacter.transform.position );


            if ( dist > 0 && dist < minDistCharacter )
            {
                // The direction away from the other leader is divided by the distance to get a
                // unit vector; leaders closer than 2.5 each add their own.
                Vector3 repel = transform.position - s.leaderCharacter.transform.position;
                repel /= dist;
                separation += repel;
                ++separationCount;
            }
            else if ( squad.leaderCharacter.movement.wantedVelocity != 0f && s.leaderCharacter.movement.wantedVelocity == 0f && dist < ( minDistCharacter + 0.5f ) )
            {
                Vector3 repel = transform.position - s.leaderCharacter.transform.position;
                repel /= dist;
                separation = repel;
                s.leaderCharacter.Move( -separation * 3 );
                continue;
            }

            if ( dist > 0 && dist < maxDistSquad )
            {
                alignment += s.leaderCharacter.navAgent.velocity;
                position += s.transform.position;
                ++cohesionCount;
            }
        }

        // if there's separation
        if( separation != Vector3.zero )
        {
            // Any separation overrides the agent velocity at 2.5 times the summed unit push; one
            // leader 1 unit east gives (-2.5, 0, 0), and the true return tells Move to skip its
            // own velocity.
            navAgent.velocity = separation * 2.5f;
            return true;
        }
        else
        {
            if ( squad.movement.wantedSquadPosition != Vector3.zero )
            {
                // With no push, the squad's move is stopped once this character is within 6 of the
                // squad's wanted position.
                if( Vector3.Distance( transform.position, squad.movement.wantedSquadPosition ) < maxDistCharacter )
                {
                    squad.movement.Stop();
                }
            }
        }

        return false;
    }

    void AddHealthBar()
    {
        // health bar
        if ( healthBar == null && isLeader )
        {
            // Tutorial features and dragging are enabled only for squads on the player's team.
            bool showTutorial = Squad.playerInstance && team == Squad.playerInstance.team;
            healthBar = GUIManager.instance.AddHealthBar( squad, Vector3.zero );
            // Team 0 takes colour 0 and every other team, including -1, takes colour 1.
            healthBar.SetColor( MatchManager.GetTeamColor( team == 0 ? 0 : 1 ) );
            healthBar.targetHealth = squad;

            if ( TutorialManager.Instance.IsInTutorial() )
            {
                healthBar.AddTutorialComponents( showTutorial );
            }
            
            healthBar.SetCharacterType( characterType );
            healthBar.SetStars( characterRank );

            UIDragDropItem dragDropItem = healthBar.gameObject.AddMissingComponent<UIDragDropItem>();
            if ( dragDropItem )
            {
                dragDropItem.cloneOnDrag = true;
                dragDropItem.enabled = showTutorial;
            }

            LinePath linePath = healthBar.GetComponent<LinePath>();

            if ( linePath )
            {
                // The line path is wired to the squad movement's trail for the player's team and
                // removed for everyone else.
                if ( showTutorial )
                {
                    linePath.squad = squad;
                    squadMovement.trail = linePath.trail;
                }
                else
                {
                    linePath.enabled = false;
                    Destroy( linePath );
                }
            }
        }
    }

    private void AddRangeIndicator()
    {
        // range indicator
        if (!hasRangeIndicator)
        {
            if (newRangeIndicator == null)
            {
                newRangeIndicator = GUIManager.instance.AddNewRangeIndicator3D(transform, team);
                if (newRangeIndicator)
                {
                    // Scaled to 80% of weapon range on x and z with a flat height; a range of 10
                    // gives an 8 by 8 disc.
                    newRangeIndicator.transform.localScale = new Vector3(weaponStats.range*0.8f, 0.05f, weaponStats.range *0.8f);
                }
            }

            hasRangeIndicator = true;
        }
    }

    void EnableMovement()
    {
        canMove = true;
    }

    internal void SetHighlightColor( Color c )
    {
        if ( characterRenderer )
        {
            for ( int i = 0; i < characterRenderer.materials.Length; ++i )
            {
                Material m = characterRenderer.materials[i];
                // Only the RGB parts are compared; alpha is taken from the material, so the
                // highlight clip keeps control of the fade.
                Color    o = m.GetColor( "_HighlightColor" );

                if ( o.r != c.r || o.g != c.g || o.b != c.b )
                {
                    c.a = o.a;
                    m.SetColor( "_HighlightColor", c );
                }
            }
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        if ( !allInstances.Contains( this ) )
            allInstances.Add( this );

        // initialize syncvars
        realPosition = cachedTransform.position;
        realRotation = cachedTransform.rotation;
        realVelocity = Vector3.zero;
        currentCycleOffset = UnityEngine.Random.value;
    }

    internal void OnDisable()
    {
        // Disabling also takes the character out of the shared list, not only destroying it.
        allInstances.Remove( this );
    }

    public float maxHealth
    {
        get
        {
            CharacterModule.CharacterStat stat = CharacterStat;
            // Falls back to 1000, the starting health, until stats load.
            return stat ? stat.MaxHealth : 1000f;
        }
    }
    /// <summary>
    /// Uses maxHealth, so before stats load this is health / 1000.
    /// </summary>
    public float healthPercentage => health / maxHealth;
    public bool  isAlive          => health > 0;

    [SyncVar( hook = "OnHealthChanged" )]
    public float health = 1000;

    /// <summary>
    /// As a hook it receives the new value before the field is updated, so the difference from the
    /// old health is taken first.
    /// </summary>
    internal void OnHealthChanged( float newHealth )
    {
        float damage = newHealth - health;
        // check if minus 0, don't bother
        if ( Mathf.Abs( damage ) == 0f )
            return;

        // Stored by hand because the hook replaces the automatic assignment.
        health = newHealth;

        if ( healthBar )
            healthBar.ShowBar();
        
        if ( animator )
        {
            animator.SetFloat( "health", healthPercentage );
            // On death the aim layer weight goes to 0, the range indicator is hidden and the dead
            // flag is set.
            if ( health <= 0f )
            {
                animator.SetBool( "dead", true );
                // deactivate range indicator
                if ( newRangeIndicator != null )
                    newRangeIndicator.SetActive( false );
                // set animation weight to 0 so that the character does not look like it's aiming at the player
                if ( animator.layerCount > 1 )
                    animator.SetLayerWeight( 1, 0f );
            }
        }

        // handle death
        if ( health <= 0f )
        {
            // The squad is told first, then the UI is removed, a CharacterCleanup is added once
            // and the death effect is spawned as a child.
            squad.CharacterDied( this );

            if ( healthBar )
                Destroy( healthBar.cachedGameObject );

            if ( rangeIndicator )
                Destroy( rangeIndicator.cachedGameObject );

            if ( gameObject != null && cleanup == null )
            {
                cleanup     = gameObject.AddComponent<CharacterCleanup>();
                if ( cleanup != null && characterRenderer != null )
                {
                    cleanup.boneRoot = characterRenderer.rootBone;
                }
            }

            if ( deathEffect )
            {
                GameObject deathEffectGo = Instantiate( deathEffect );
                deathEffectGo.transform.parent = cachedTransform;
                deathEffectGo.transform.ResetLocal();
            }
        }
    }

    public Transform leftHandObj;
    public Transform rightHandObj;
    public bool ikActive = false;

    void OnAnimatorIK()
    {
        if ( animator )
        {
            if ( ikActive )
            {
                // The left hand follows the weapon's left-hand point only while both a hand target
                // and a weapon exist.
                if ( leftHandObj != null && _weapon != null )
                {
                    animator.SetIKPositionWeight( AvatarIKGoal.LeftHand, 1 );
                    animator.SetIKRotationWeight( AvatarIKGoal.LeftHand, 1 );
                    animator.SetIKPosition( AvatarIKGoal.LeftHand, _weapon.leftHandPoint.position );
                    animator.SetIKRotation( AvatarIKGoal.LeftHand, _weapon.leftHandPoint.rotation );
                }
            }
            else
            {
                // With IK off, the weights go back to zero so the animation plays unchanged.
                animator.SetIKPositionWeight( AvatarIKGoal.LeftHand, 0f );
                animator.SetIKRotationWeight( AvatarIKGoal.LeftHand, 0f );
                animator.SetLookAtWeight( 0f );
            }
        }
    }

    [Command( channel = 3 )]
    internal void CmdHeal( float amount )
    {
        // Runs on the server and caps at maxHealth: 900 healed by 200 with a maximum of 1000 ends
        // at 1000.
        float newHealth = health + amount;
        if ( newHealth > maxHealth )
            newHealth = maxHealth;

        if ( health != newHealth )
            health = newHealth;
    }

    public void TakeDamage( float amount, float coverMultiplier = 0.25f)
    {
        // Only the server changes health; the SyncVar then fires OnHealthChanged on clients.
        if ( !isServer )
            return;

        // In cover the damage is scaled: 100 damage with the default 0.25 takes 25.
        if( isInCover )
            amount *= coverMultiplier;

        float newHealth = health - amount;
        // Clamped at 0 so isAlive and the death branch see exactly zero.
        if ( newHealth <= 0 )
            newHealth = 0;

        if ( health != newHealth )
            health = newHealth;
    }

    void OnGUI()
    {
        if ( this == null || !squad || !squad.isAlive || !cachedTransform || !MatchManager.instance || !MatchManager.instance.matchStarted || !Camera.main )
            return;
    }

    /// <summary>
    /// Created by AddRangeIndicator and hidden by OnHealthChanged on death.
    /// </summary>
    internal GameObject newRangeIndicator;
}
