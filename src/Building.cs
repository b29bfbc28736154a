/*
 * Drives a networked structure with health, a mounted weapon and a team, reading its tuning from
 * the BuildingStat whose Type equals the runtime class name. Awake adds the instance to the shared
 * InterfaceInstances lists and OnDestroy removes it. The server sets and lowers health, and the
 * SyncVar hook copies it on clients. Start attaches the weapon named by the stats and, on clients,
 * adds a team-colored health bar. Without matching stats it falls back to 10000 health,
 * HEAVY_MG_MOUNTED, rank 1 and level 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using WeaponModule;
using BuildingModule;

public class Building : NGNetworkBehaviour, IHealth, IWeapon, ITeam
{
    /// <summary>
    /// Looked up lazily by concrete class name, so Building_HQ reads the entry with Type
    /// "Building_HQ"; a null result is not cached and is retried on each access.
    /// </summary>
    protected BuildingStat buildingStats
    {
        get
        {
            if(!_stats)
            {
                string name = GetType().ToString();
                _stats = BuildingManager.GetBuildingStats(name);
            }

            return _stats;
        }
    }


    private BuildingStat _stats;
    private HealthBar healthBar;
    public Transform weaponMountPoint;
    public ShootAI _shootAI;

    // <interface IHealth>
    [SyncVar(hook = "OnHealthChanged")]
    public float health = 10000f;

    public float maxHealth
    {
        get
        {
            return buildingStats ? buildingStats.MaxHealth : 10000f;
        }
    }

    /// <summary>
    /// With default stats, 2500 health gives 2500 / 10000 = 0.25.
    /// </summary>
    public float healthPercentage
    {
        get { return health / maxHealth; }
    }

    public bool isAlive
    {
        get { return health > 0f; }
    }

    // This function is called when health is updated on all clients, driven by the network.
    internal void OnHealthChanged(float newHealth)
    {
        // UNET does not assign a SyncVar that has a hook, so the new value has to be stored here.
        float dif = newHealth - health;

        if (Mathf.Abs(dif) == 0f)
            return;

        health = newHealth;
    }

    // Reduces health server, then notifies all clients with OnHealthChanged
    public void TakeDamage(float amount, float coverMultiplier = 0.25f)
    {
        // Only the server changes health; the SyncVar then carries the new value to clients.
        if (!isServer)
            return;

        float newHealth = health - amount;

        // Damage past zero clamps to 0, and because isAlive is read before health is written,
        // onDeath fires only on the killing hit: at 50 health an 80 hit fires it, a later hit at 0
        // does not.
        if (newHealth <= 0)
        {
            newHealth = 0;
            if (isAlive && InterfaceInstances.onDeath != null)
                InterfaceInstances.onDeath(this);
        }

        if (health != newHealth)
            health = newHealth;
    }
    // </interface IHealth>


    // <interface IWeapon>
    [HideInInspector]
    public Weapon _weapon { get; set; }
    public WeaponStat weaponStats
    {
        get
        {
            if (WeaponManager.instance == null)
                return null;

            return WeaponManager.instance.GetWeaponStats(weaponName, rank, level);
        }
    }

    public string weaponName
    {
        get
        {
            BuildingStat stats = buildingStats;
            if (stats == null)
                return "HEAVY_MG_MOUNTED";

            return stats.Weapon;
        }
    }

    public int rank {
        get {
            BuildingStat stats = buildingStats;
            if (stats == null)
                return 1;

            return stats.Rank;
        }
    }

    public int level {
        get {
            BuildingStat stats = buildingStats;
            if (stats == null)
                return 1;

            return stats.Level;
        }
    }

    public void Shoot()
    {
        if (_weapon)
            _weapon.Shoot();
    }
    // </interface IWeapon>


    // <interface ITeam>
    public int _team = -1;

    public int team
    {
        get { return _team; }
    }
    // </interface ITeam>


    public ShootAI shootAI
    {
        get { return _shootAI; }
    }

    /// <summary>
    /// Registers this building in the shared health, weapon and team lists; OnDestroy removes the
    /// same three entries.
    /// </summary>
    private void Awake()
    {
        // Ensure ShootAI is attached
        if (!_shootAI)
            _shootAI = GetComponent<ShootAI>();

        if (!_shootAI)
            _shootAI = cachedGameObject.AddComponent<ShootAI>();

        InterfaceInstances.healthInstances.Add(this);
        InterfaceInstances.weaponInstances.Add(this);
        InterfaceInstances.teamInstances.Add(this);
    }

    protected virtual void OnDestroy()
    {
        InterfaceInstances.healthInstances.Remove(this);
        InterfaceInstances.weaponInstances.Remove(this);
        InterfaceInstances.teamInstances.Remove(this);

        if (healthBar)
            Destroy(healthBar.gameObject);
    }

    protected virtual void Start()
    {
        // Requires WeaponManager.instance to exist by Start; the weapon is parented at zero local
        // offset and rotation and handed to a new WeaponIK component.
        _weapon = WeaponManager.instance.GetWeapon(weaponName);
        if (_weapon)
        {
            _weapon.cachedTransform.parent = cachedTransform;
            _weapon.cachedTransform.localPosition = Vector3.zero;
            _weapon.cachedTransform.localRotation = Quaternion.identity;
            _weapon.owner = this;
            _weapon.stats = weaponStats;
            _weapon.targetBone = weaponMountPoint;

            WeaponIK ik = cachedGameObject.AddComponent<WeaponIK>();
            ik.weapon = _weapon;
            ik.ikActive = true;
        }
        else
            Debug.LogError("Couldn't assing weapon " + weaponName + " to " + name);

        if (isClient)
        {
            bool isAllied = Squad.playerInstance && (team == Squad.playerInstance.team);

            if (healthBar == null)
            {
                healthBar = GUIManager.instance.AddHealthBar(this, Vector3.zero);
                // Team 0 gets color index 0; every other team, including the unassigned -1, gets
                // index 1.
                healthBar.SetColor(MatchManager.GetTeamColor(team == 0 ? 0 : 1));
                healthBar.targetHealth = this;
            }
        }
    }

    public override void OnStartAuthority()
    {
        base.OnStartAuthority();

        StartThinking();
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        // Starts the building at full health; the SyncVar sends that value to clients.
        health = buildingStats ? buildingStats.MaxHealth : 10000f;
    }

    public void StartThinking()
    {
        if (!hasAuthority)
            return;

        if (cachedGameObject.activeSelf)
        {
            StopCoroutine(Think());
            StartCoroutine(Think());
        }
    }

    IEnumerator Think()
    {
        yield break;
    }
}
