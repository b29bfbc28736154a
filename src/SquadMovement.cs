using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Movement orders of one squad. An order is a wanted position (Vector3.zero means none pending)
/// or a path from a drag; the squad's characters get the path as waypoints, the leader's remaining
/// waypoints are drawn on the trail, and arriving near the wanted position stops the squad.
/// </summary>
public class SquadMovement : NGNetworkBehaviour
{
    public Vector3 wantedSquadPosition;
    public Vector3 position;
    public SplineTrailRenderer trail;

    Squad squad;
    Vector3 orderedPosition;

    const float pointSpacing = 3f;

    void Awake()
    {
        squad = GetComponent<Squad>();
        position = cachedTransform.position;
    }

    void Update()
    {
        // a new wanted position (tap, bot, deploy) becomes a straight path from the leader
        if (!hasAuthority || !squad || squad.isAuthorSquad || wantedSquadPosition == Vector3.zero || wantedSquadPosition == orderedPosition)
            return;

        Character leader = squad.leaderCharacter;
        if (!leader)
            return;

        Vector3 point = leader.cachedTransform.position;
        point.y = 0f;
        List<Vector3> path = new List<Vector3>();
        path.Add(point);
        while (ToolKit.Distance2D(point, wantedSquadPosition) > pointSpacing * 1.5f)
        {
            Vector3 step = wantedSquadPosition - point;
            step.y = 0f;
            point += step.SetLength(pointSpacing);
            path.Add(point);
        }
        path.Add(wantedSquadPosition);
        OnPathAvailable(path);
    }

    public void OnPathAvailable(List<Vector3> path)
    {
        if (path == null || path.Count == 0 || !squad)
            return;

        position = path[0];
        wantedSquadPosition = orderedPosition = path[path.Count - 1];

        for (int i = 0; i < squad.characters.Count; i++)
        {
            Character c = squad.characters[i];
            if (!c || !c.isAlive || !c.movement)
                continue;

            c.movement.squad = squad;
            c.movement.wantedPosition = Vector3.zero;
            c.movement.SetWaypoints(path);
        }
        RebuildTrail();
    }

    public void Stop()
    {
        wantedSquadPosition = orderedPosition = Vector3.zero;
        if (!squad)
            return;

        for (int i = 0; i < squad.characters.Count; i++)
        {
            Character c = squad.characters[i];
            if (c && c.movement)
            {
                c.movement.Stop();
                c.movement.wantedPosition = Vector3.zero;
            }
        }
        RebuildTrail();
    }

    /// <summary>
    /// Draws the leader's position and its waypoints still to reach.
    /// </summary>
    public void RebuildTrail()
    {
        if (!trail || !squad)
            return;

        trail.spline.Clear();
        Character leader = squad.leaderCharacter;
        if (leader && leader.movement && leader.movement.currentWaypoint < leader.movement.waypoints.Count)
        {
            AddKnot(leader.cachedTransform.position);
            for (int i = leader.movement.currentWaypoint; i < leader.movement.waypoints.Count; i++)
                AddKnot(leader.movement.waypoints[i].position);
        }
        trail.spline.Parametrize();
    }

    /// <summary>
    /// Called when the leader reaches its next waypoint: that point leaves the trail.
    /// </summary>
    public void RemovePoint(int index)
    {
        if (!trail || index + 1 >= trail.spline.knots.Count)
            return;

        trail.spline.knots.RemoveAt(index + 1);
        trail.spline.Parametrize();
    }

    void AddKnot(Vector3 point)
    {
        point.y = 1f;
        trail.spline.knots.Add(new Knot(point));
    }
}
