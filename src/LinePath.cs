/*
 * Turns a drag gesture into a path for a squad. While dragging, LateUpdate samples the ground
 * under the pointer, stores nav mesh points in dragCoordinates about dragPointDensity apart, and
 * mirrors them as knots of a spline trail; OnDragEnd hands the list to the squad's movement
 * through OnPathAvailable. At start the trail is created from a resource when none is assigned,
 * and SetupPath then lays a straight path from the squad's position to its wanted position. The
 * squad is found through a HealthBar on the same object or else the trail's parent, and its
 * movement is given the trail.
 */
using System.Collections.Generic;
using BezierSolution;
using UnityEngine;

public class LinePath : MonoBehaviour
{
    [SerializeField]
    internal SplineTrailRenderer trail = null;
    public SplineTrailRenderer trailReference;
    private Vector3 lastDragPos = Vector3.zero;
    private Vector3 currentDragPos;

    internal Squad squad = null;
    [SerializeField]
    private float dragLenght = 0.0f;
    /// <summary>
    /// Spacing between stored path points in world units, and also the screen distance the pointer
    /// must travel before a new sample is taken; gaps wider than 1.5 times this are filled in.
    /// </summary>
    private float dragPointDensity = 3.0f;
    internal float currentDragLength = 0.0f;
    [SerializeField]
    internal List<Vector3> dragCoordinates = new List<Vector3>();

    private bool m_Dragging;
    public Vector3 trailOffset = new Vector3(0, 0.02f, 0);
    void OnDestroy()
    {
        UnSubscribe();
    }

    void Start()
    {
        Subscribe();
        CreateLineComponent();
    }

    internal void Subscribe()
    {
        // Removing first keeps repeated Subscribe calls from registering OnTouchUp twice; removing
        // a handler that is not registered does nothing.
        UnSubscribe();
        Gesture.onTouchUpE += OnTouchUp;
        Gesture.onMouse1UpE += OnTouchUp;
    }

    internal void UnSubscribe()
    {
        Gesture.onTouchUpE -= OnTouchUp;
        Gesture.onMouse1UpE -= OnTouchUp;
    }

    void LateUpdate()
    {
        if (m_Dragging)
        {
            UpdateDragging();
        }
    }

    public void OnDragStart()
    {
        m_Dragging = true;
        dragCoordinates.Clear();

        // The trail restarts with a single knot at the leader's position, raised to height 1.
        if (trail != null && squad)
        {
            trail.Clear();
            trail.spline.Clear();
            Vector3 knot = squad.leaderCharacter.cachedTransform.position;
            knot.y = 1;
            trail.spline.knots.Add(new Knot(knot));
			trail.spline.Parametrize();
        }

		if (squad)
		{
			squad.SetSelected (true);
			// Stopping the current movement leaves the squad in place until OnDragEnd supplies the
			// new path.
			squad.movement.Stop();
		}
    }

    public void OnDrag(Vector2 pos)
    {
        m_Dragging = true;
        // Only stores the screen position of this object; sampling and path building happen in
        // UpdateDragging during LateUpdate.
        currentDragPos = UICamera.currentCamera.WorldToScreenPoint(transform.position);
    }

    public void OnDragEnd()
    {
        m_Dragging = false;

		// A drag that never produced a sampled point sends no path, so the squad stays stopped.
		if (dragCoordinates.Count > 0)
        {
		    // Falls back to the squad that owns the trail object and binds the trail to its
		    // movement, as SetupPath does.
		    if (squad == null && trail)
		    {
                squad = trail.transform.parent == null ? null : trail.transform.parent.GetComponent<Squad>();

				if (squad)
				{
					squad.movement.trail = trail;
				}
			}
			if (squad)
			{
			    squad.movement.OnPathAvailable(dragCoordinates);
			}
		}
	}

    void OnTouchUp(Vector2 pos)
    {
    }

    internal void OnClone(GameObject original)
    {
        LinePath originalPath = original.GetComponent<LinePath>();
        trail = originalPath.trail;
        squad = originalPath.squad;
        dragCoordinates.Clear();

        if (trail != null && squad)
        {
            trail.Clear();
            trail.spline.Clear();
            Vector3 knot = squad.leaderCharacter.cachedTransform.position;
            knot.y = 0;
            trail.spline.knots.Add(new Knot(knot));
			trail.spline.Parametrize();
        }

    }

    internal void CreateLineComponent()
    {
        if (!trail)
        {
            trail = Instantiate(Resources.Load("TrailPath", typeof(SplineTrailRenderer))) as SplineTrailRenderer;
            Invoke("SetupPath", 0.01f);
        }
	}

    void SetupPath()
    {
        HealthBar hb = GetComponent<HealthBar>();

        if (hb)
        {
            squad = hb.targetHealth as Squad;

            if (squad)
            {
                squad.movement.trail = trail;
            }
        }

        // Only squads on the player's own team get the initial path; other squads keep an empty
        // trail.
        if (Squad.playerInstance && squad && (squad.team != Squad.playerInstance.team)) return;

        if (squad == null) return;
        Vector3 start = squad.movement.position;
        Vector3 end = squad.movement.wantedSquadPosition;

        // A zero wanted position is treated as having no target, so no path is laid.
        if (end == Vector3.zero) return;

        start.y = 1.0f;
        end.y = 1.0f;

        trail.spline.Clear();
        trail.spline.knots.Add(new Knot(start));
        trail.spline.Parametrize();

        dragCoordinates.Add(start);
        Vector3 iteratorVec = start;
        // Steps from start toward end in dragPointDensity lengths until no more than 1.5 times
        // that remains; with density 3 and a distance of 10, points land at 3 and 6, the loop
        // stops with 4 left, and end is added below, giving start, 3, 6, 10.
        while (ToolKit.Distance2D(iteratorVec, end) > dragPointDensity * 1.5f)
        {
            Vector3 diffVec = end - iteratorVec;
            diffVec = diffVec.SetLength(dragPointDensity);
            iteratorVec.x += diffVec.x;
            iteratorVec.y += diffVec.y;
            iteratorVec.z += diffVec.z;
            dragCoordinates.Add(iteratorVec);

            diffVec = new Vector3(iteratorVec.x, 1.0f, iteratorVec.z);
			trail.spline.knots.Add(new Knot(diffVec));
        }
		trail.spline.knots.Add(new Knot(end));
        trail.spline.Parametrize();

        dragCoordinates.Add(end);

        squad.movement.OnPathAvailable(dragCoordinates);
    }

    internal void UpdateDragging()
    {
        if (!trail)
            return;

		if (!MatchManager.instance)
			return;

        currentDragLength = 0.0f;
        if (!m_Dragging)
        {
            return;
        }

        // Distance is measured in screen space and summed across frames, so a slow drag still
        // triggers a sample once the total passes dragPointDensity.
        Vector3 offset = currentDragPos - lastDragPos;
        dragLenght += offset.magnitude;
        bool haveUpdatedPoints = false;
        if (dragLenght > dragPointDensity)
        {
            Camera cam = Camera.main;
            if (!cam)
                return;
            // The ray goes through a point 50 screen units below the drag position, and the ground
            // hit is snapped to the nav mesh within 2 units; if either step fails, nothing is
            // added this time.
            Ray traceRay = cam.ScreenPointToRay(currentDragPos + new Vector3(0.0f, -50.0f, 0.0f));
            RaycastHit hit = default(RaycastHit);
            NavMeshHit navHit;
            if (ToolKit.TraceGround(traceRay, out hit) && NavMesh.SamplePosition(hit.point, out navHit, 2.0f, -1))
            {
                Vector3 finalDragPos = navHit.position;
                if (dragCoordinates.Count > 0)
                {
                    Vector3 iteratorVec = dragCoordinates[dragCoordinates.Count - 1];
                    // Fills the gap from the last stored point with evenly spaced points, as
                    // SetupPath does, so a fast drag does not leave long jumps in the list.
                    while (ToolKit.Distance2D(iteratorVec, finalDragPos) > dragPointDensity * 1.5f)
                    {
                        Vector3 diffVec = finalDragPos - iteratorVec;
                        diffVec = diffVec.SetLength(dragPointDensity);
                        iteratorVec.x += diffVec.x;
                        iteratorVec.y += diffVec.y;
                        iteratorVec.z += diffVec.z;
                        dragCoordinates.Add(iteratorVec);
                        diffVec = new Vector3(iteratorVec.x, 1.0f, iteratorVec.z);
                        haveUpdatedPoints = true;
                    }
                }
                dragCoordinates.Add(finalDragPos);
                finalDragPos.y = 1.0f;
                haveUpdatedPoints = true;
            }
            // The summed length resets even when the trace missed, so the next attempt waits for
            // another full spacing of movement.
            dragLenght = 0.0f;
        }
        lastDragPos = currentDragPos;

        if (haveUpdatedPoints)
        {
            RebuildTrail();
        }
    }

    internal void RebuildTrail()
    {
        if (trail && squad)
        {
            trail.spline.knots.Clear();
            // With fewer than two coordinates the trail stays empty after the clear above.
            if (dragCoordinates.Count > 1)
            {
                Vector3 startVec = dragCoordinates[0];
                startVec.y = 1.0f;
                trail.spline.knots.Add(new Knot(startVec));
                for (int i = 1; i < dragCoordinates.Count; i++)
                {
                    Vector3 crossingVec = dragCoordinates[i];
                    crossingVec.y = 1.0f;
                    trail.spline.knots.Add(new Knot(crossingVec));
                }
				trail.spline.Parametrize();
            }
        }
    }
}
