using UnityEngine;
using UnityEngine.Networking;
using CommandModule;

/// <summary>
/// One shell or charge of a command strike, spawned by its squad on the server and falling under
/// physics there; other clients follow its synced position.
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

    public float interpolationSpeed = 5f;

    public override void OnStartClient()
    {
        base.OnStartClient();
        name = commandAgentName;
    }

    void Update()
    {
        if (isServer)
        {
            realPosition = cachedTransform.position;
            realRotation = cachedTransform.rotation;
        }
        else
        {
            cachedTransform.position = Vector3.Lerp(cachedTransform.position, realPosition, Time.deltaTime * interpolationSpeed);
            cachedTransform.rotation = Quaternion.Slerp(cachedTransform.rotation, realRotation, Time.deltaTime * interpolationSpeed);
        }
    }
}
