using UnityEngine;
using UnityEngine.Networking;
using CommandModule;

/// <summary>
/// One shell or charge of a command strike, spawned by its squad on the server and falling under
/// physics there.
/// </summary>
public class CommandAgent : NGNetworkBehaviour
{
    [SyncVar]
    public string commandAgentName = string.Empty;
    [SyncVar]
    public NetworkInstanceId squadId;
    [SyncVar]
    public int squadSlot = -1;
    [SyncVar]
    public CommandManager.CommandTypes commandType;
    [SyncVar]
    public int commandRank = -1;
    [SyncVar]
    public int commandLevel = -1;
    [SyncVar]
    public float health;
    [SyncVar]
    public Vector3 realPosition;
    [SyncVar]
    public Quaternion realRotation = Quaternion.identity;

    public override void OnStartClient()
    {
        base.OnStartClient();
        name = commandAgentName;
    }
}
