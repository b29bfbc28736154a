/*
 * Steers a squad character along waypoints that are shifted by its formation position.
 * SetWaypoints filters raw path points into WayPoints that carry a heading and a cumulative
 * distance. Update, on the authoritative side, calls MoveToWantedPosition to pick a target and a
 * smoothed speed, turns toward the target and moves forward. Members adjust their speed by
 * comparing their path progress with the leader's, and the leader tells squad.movement to rebuild
 * or trim its trail as waypoints are added or passed. Vector3.zero in wantedPosition and
 * wantedDirection means no target.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterMovement : NGNetworkBehaviour {
	
	/// <summary>
	/// A path sample holding a heading and the cumulative distance from the first kept waypoint.
	/// </summary>
	public class WayPoint {
		
		public Vector3 position;
		public Quaternion rotation;
		public float distance;

		public static Quaternion rotFix = Quaternion.Euler(0, 90, 0);

		/// <summary>
		/// The offset is first turned 90° about Y, so (1,0,0) becomes (0,0,-1). It is then rotated
		/// by the waypoint's heading, which keeps formation slots aligned with the path at this
		/// point.
		/// </summary>
		public Vector3 GetPosition(Vector3 offset) {
			offset = rotFix * offset;
      		return position + rotation * offset;
		}
	}

    public Character character;
	
    internal Squad squad;
    
    // position
    internal Vector3 wantedPosition = Vector3.zero;
    // direction
    internal Vector3 wantedDirection = Vector3.zero;
    internal float wantedAngle;

	internal List<WayPoint> waypoints = new List<WayPoint>();
	public int currentWaypoint;

    internal float wantedVelocity;
    
    /// <summary>
    /// SmoothDamp and rotation velocity state; Stop and the no-target branch reset it together with
    /// wantedVelocity.
    /// </summary>
    private float _currentRotationVelocity;

	public float CurrentAccelerationVelocity { get { return _currentAccelerationVelocity; } }
    private float _currentAccelerationVelocity;

#region INIT
    
	void Awake ()
	{
		if (!character)
			character = GetComponent<Character>();
    }

#endregion

    public void Stop()
    {
        ClearWaypoints();
        wantedVelocity = 0;
        _currentAccelerationVelocity = 0;
        _currentRotationVelocity = 0;
    }
    #region WAYPOINTS
    /// <summary>
    /// Returns the fraction of the path covered, from 0 to 1. For example, a projected distance of
    /// 4 on a path of length 10 gives 0.4.
    /// </summary>
    public float currentPathPosition {
		get {
			if (pathLength == 0)
				return 0;
			
			float currentWaypointDistance = GetDistanceTravelled(currentWaypoint, cachedTransform.position);
			return currentWaypointDistance / pathLength;
    	}
    }

    public float pathLength {
		get {
			if (waypoints.Count == 0)
				return 0;
			
			return waypoints[waypoints.Count-1].distance;
    	}
    }

    /// <summary>
    /// Projects the position onto the offset segment from index to index+1, clamps the projection
    /// to the segment and interpolates the cumulative distances. For example, with distances 2 and
    /// 6 and a projection 25% along the segment, the result is 3. An index at or past the last
    /// waypoint returns the full length.
    /// </summary>
    public float GetDistanceTravelled(int index, Vector3 position) {
		if (waypoints.Count == 0 || index < 0)
			return 0;
		
		if (index >= waypoints.Count-1)
			return waypoints[waypoints.Count-1].distance;
			
		WayPoint a = waypoints[index];
		WayPoint b = waypoints[index+1];

		Vector3 offset = character.GetFormationPosition();
		Vector3 pointA = a.GetPosition(offset);
		Vector3 pointB = b.GetPosition(offset);

		Vector3 diffPoint = position - pointA;
		Vector3 diffWaypoint = pointB - pointA;

		float segmentSqr = diffWaypoint.sqrMagnitude;
		// A zero-length segment would divide by zero, so the start distance is returned instead.
		if (segmentSqr <= 0)
			return a.distance;

		float dot = Vector3.Dot(diffPoint, diffWaypoint) / segmentSqr;
		dot = Mathf.Clamp01(dot);
		return Mathf.Lerp(a.distance, b.distance, dot);
	}

	public void ClearWaypoints ()
	{
		waypoints.Clear();
		currentWaypoint = 0;
	}
	
	public void SetWaypoints (List<Vector3> points)
	{
		if (!character) return;
		
		ClearWaypoints();

		Vector3 offset = character.GetFormationPosition();

        WayPoint CurrentPoint = new WayPoint();

		// The start point lies behind the unit by its rotated formation offset, at the same fixed
		// height as every path point.
		CurrentPoint.position = cachedTransform.position;
		// we create point at the back of the unit
		CurrentPoint.position -= cachedTransform.rotation * offset;
		CurrentPoint.position.y = 0.2f;
		CurrentPoint.rotation = cachedTransform.rotation;

		bool leader = character.isLeader;
		float distance = 0;

		for (int i = 0; i < points.Count; i++)
		{
			Vector3 point = points[i];
			point.y = 0.2f;
			float dist = ToolKit.Distance2D(point, CurrentPoint.position);
			
			// too close, we skip this point
			if (dist < 0.01f)
				continue;
			
			bool isLast = i == points.Count -1;
			// if unit is member then we dont want first short waypoint
			if (!leader && !isLast && dist < 1) {
				continue;
			}
			
			WayPoint NextPoint = new WayPoint();
			NextPoint.position = point;
	        
			// The forward axis points from the next point back toward the current one.
			// GetPosition's 90° turn is applied on top of this.
			CurrentPoint.rotation = Quaternion.LookRotation(CurrentPoint.position - point, Vector3.up);

			if (!isLast)
				NextPoint.rotation = Quaternion.LookRotation(point - points[i+1], Vector3.up);
			else
				NextPoint.rotation = CurrentPoint.rotation;

            // using offset we want to see if this waypoint makes any sense (especially for corners)
			Vector3 offsetNextPoint = NextPoint.GetPosition(offset);
			// Distances from here on are measured between the formation-offset positions, not the
			// raw points.
			Vector3 offsetCurrentPoint = CurrentPoint.GetPosition(offset);
			dist = ToolKit.Distance2D(offsetNextPoint, offsetCurrentPoint);
			if (!leader && !isLast && dist < 1) {
				continue;
			}
			
			// calculate angle between current pair of waypoints to see if angle not to extreme
            // extreme would be to much bending at once
			Quaternion rotCurrent = Quaternion.LookRotation(NextPoint.position - CurrentPoint.position, Vector3.up);
			Quaternion rotWithOffset = Quaternion.LookRotation(offsetNextPoint - offsetCurrentPoint, Vector3.up);
			float angle = Quaternion.Angle(rotCurrent, rotWithOffset);
			// A point is rejected when the offset path bends more than 20° away from the raw path
			// direction, as can happen at tight corners.
			if (Mathf.Abs(angle) > 20) {
				continue;
			}
			
			//push into navmesh
			NavMeshHit hit;
			// Only the offset position is checked against the NavMesh, within 0.5 units; the
			// stored position stays the raw point.
			if (!NavMesh.SamplePosition(offsetNextPoint, out hit, 0.5F, NavMesh.AllAreas)) {
				continue;
			}
			
			// The first kept waypoint gets distance 0, and each later one adds the offset distance
			// from the previous kept point.
			if (waypoints.Count > 0)
				distance += dist;
			
			NextPoint.distance = distance;
			
			waypoints.Add(NextPoint);
			CurrentPoint = NextPoint;
		}

        // The leader must have a squad set here, because the trail is rebuilt from the new
        // waypoints.
        if (leader) squad.movement.RebuildTrail();
	}
	#endregion
    #region MOVEMENT
	internal void MoveToWantedPosition() {
		// a member with a target keeps its formation position next to the leader
		if (!character.isLeader && character.shootAI.hasTarget) {
			Vector3 followPosition = squad.leaderCharacter.cachedTransform.position + squad.leaderCharacter.cachedTransform.rotation * character.GetFormationPosition();
			wantedPosition = followPosition;
		}
		
		if (VectorExtensions.Compare(wantedPosition, Vector3.zero)) {
			if (waypoints.Count > 0)
				wantedPosition = GetNextWaypoint();
			
			// With no target and no waypoints left, all speed state is reset so the character
			// stops.
			if (VectorExtensions.Compare(wantedPosition, Vector3.zero)) {
			wantedPosition = Vector3.zero;
			wantedDirection = Vector3.zero;
	            wantedVelocity = 0;
	            _currentAccelerationVelocity = 0;
	            _currentRotationVelocity = 0;
				return;
			}
		}
		
		wantedDirection = wantedPosition - cachedTransform.position;
		wantedDirection.y = 0;
		float distToTarget = wantedDirection.magnitude;

		// On reaching the target it is cleared, and the nested call fetches the next waypoint when
		// there is no target. GetNextWaypoint only returns points outside the character, or zero,
		// so the nesting ends there.
		if (IsPointInCharacter(wantedPosition)) {
			wantedPosition = Vector3.zero;
			if (!character.shootAI.hasTarget)
				MoveToWantedPosition();
            return;
		}

		// SmoothDamp takes a smoothing time, so the rates are inverted; an acceleration of 2 gives
		// 0.5 s.
		float accSpeed = character.CharacterStat.AccelerationSpeed;
		float accSpeedInv = 1f / accSpeed;
		float decelerationSpeed = character.CharacterStat.DecelerationSpeed;
		float decelerationSpeedInv = 1f / decelerationSpeed;
		
		float newSpeed = character.CharacterStat.MovementSpeed;
		float targetSpeed = newSpeed;
		// While shooting, the base speed becomes the shooting speed and the cap is the larger of
		// the two. The cap becomes infinite when slowing, so deceleration is not limited by it.
		if (character.shootAI != null && character.shootAI.canShootTarget) {
			newSpeed = character.CharacterStat.MovementSpeedWhileShooting;
			targetSpeed = Mathf.Max(targetSpeed, newSpeed);
			if (newSpeed < wantedVelocity)
				targetSpeed = Mathf.Infinity;
		}
		
		if (!character.isLeader) {
			// diff in movement percentage
			// oversimple version: how far am i apart from the leader?
			// too close = slow down
			// too far = speed up
			float diffMovement = (squad.leaderCharacter.movement.currentPathPosition - currentPathPosition) * squad.leaderCharacter.movement.pathLength;
			if (diffMovement > newSpeed) diffMovement = newSpeed;
			else if (diffMovement < -newSpeed) diffMovement = -newSpeed;
			
			newSpeed += diffMovement;
			
			if (newSpeed < 0) newSpeed = 0;
		}

		float accelerationSpeed = accSpeedInv;
		if (newSpeed < wantedVelocity)
			accelerationSpeed = decelerationSpeedInv;
		
	    wantedVelocity = Mathf.SmoothDamp (wantedVelocity, newSpeed, ref _currentAccelerationVelocity, accelerationSpeed, targetSpeed, Time.deltaTime);
		if (wantedVelocity < 0) {
			wantedVelocity = 0;
			_currentAccelerationVelocity = 0;
		}
	}

	internal float GetDistanceToEnd(Vector3 position)
	{
		// Once past every waypoint, this is the straight 2D distance to the current target.
		if (currentWaypoint >= waypoints.Count)
			return ToolKit.Distance2D(position, wantedPosition);
		
		Vector3 offset = character.GetFormationPosition();
		float distance = 0;
		Vector3 point = position;

		// Sums the waypoints still ahead, from currentWaypoint.
		for (int i = currentWaypoint, l = waypoints.Count; i < l; i++)
		{
			Vector3 wayPos = waypoints[i].GetPosition(offset);
			distance += ToolKit.Distance2D(point, wayPos);
			point = wayPos;
		}
		
		return distance;
	}
	
	/// <summary>
	/// Skips waypoints whose offset position already lies within the character, and the leader
	/// drops one trail point for each skipped waypoint. Returns zero when all waypoints are used
	/// up.
	/// </summary>
	internal Vector3 GetNextWaypoint ()
	{
		Vector3 formationPos = character.GetFormationPosition();
		
		bool leader = character.isLeader;

		bool foundPoint = false;
		while (currentWaypoint < waypoints.Count)
		{
			Vector3 pos = waypoints[currentWaypoint].GetPosition(formationPos);
			if (!IsPointInCharacter(pos))
			{
				if (leader)
					if (foundPoint) squad.movement.RebuildTrail();
				return pos;
			}
			else
			{
				currentWaypoint++;
				if (leader)
                    squad.movement.RemovePoint(0);
            }
			
			foundPoint = true;
		}
		
        if (leader)
            if (foundPoint)
                squad.movement.RebuildTrail();

        return Vector3.zero;
	}

	internal bool IsPointInCharacter(Vector3 point)
	{
		Collider coll = character.coll;

		Vector3 closestPoint = character.cachedTransform.position;
		// The point is lifted to the collider's centre height, so the bounds test ignores height
		// differences. Without a collider, the distance is measured from the transform position.
		if (coll) {
			Vector3 pointY = point;
			pointY.y = coll.bounds.center.y;
			if (coll.bounds.Contains(pointY)) return true;
			closestPoint = coll.ClosestPointOnBounds(point);
		}

		float dist = ToolKit.Distance2D(closestPoint, point);

		return dist < character.CharacterStat.AgentRadius;
	}

    internal Vector3 formationOffset
    {
        get
        {
			if (character)
            	return character.GetFormationPosition();
			else
				return Vector3.zero;
        }
    }
#endregion
	
	
	internal void Update()
	{
		// Movement runs only with authority, a squad, a leader and a character able to move, and
		// not for the author squad.
		if (!hasAuthority) return;
		if (!squad) return;
		if (squad.isAuthorSquad) return;
        if (!character || !character.canMove) return;
		if (squad.leaderCharacter==null) return;
		
		ShootAI shootAI = character.shootAI;

		//transform position and rotation
		MoveToWantedPosition();
		
		bool hasRotation = !VectorExtensions.Compare(wantedDirection, Vector3.zero);
		bool hasPosition = !VectorExtensions.Compare(wantedPosition, Vector3.zero);
		
		float rotationSpeed = character.CharacterStat.RotationSpeed;
		float rotationAccelerationSpeed = character.CharacterStat.RotationAccelerationSpeed;

		//transform rotation
		if (wantedDirection.sqrMagnitude > 0) {
			Quaternion wantedRot = Quaternion.LookRotation(wantedDirection, Vector3.up);
	        Quaternion currentRot = cachedTransform.rotation;

	        float wantedY = wantedRot.eulerAngles.y;
	        float currentY = currentRot.eulerAngles.y;
	        
	        float dt = Time.deltaTime;

	        // The turn rate grows by the rotation acceleration each second and is capped by the
	        // smaller of RotationSpeed and the remaining angle. For example, with 10° left and dt
	        // 0.02, the lerp factor is at most 0.2, giving a 2° turn.
	        float rotAccSpeed = 1f / rotationAccelerationSpeed;
	        _currentRotationVelocity += rotationAccelerationSpeed * dt;

	        //calculate abs/real rotation movment
	        float abs = Mathf.Abs((Mathf.DeltaAngle(currentY, wantedY)));
	        float minEither = (rotationSpeed < abs) ? rotationSpeed : abs;
	        if (_currentRotationVelocity > minEither)
				_currentRotationVelocity = minEither;
	        
	        //lerp y
	        float y = Mathf.LerpAngle(currentY, wantedY, dt * _currentRotationVelocity);
	        
	        //apply new rotation to character
	        cachedTransform.rotation = Quaternion.Euler(0, y, 0);
        }

		//transform position
		if (wantedPosition == Vector3.zero)
		{
			wantedPosition = GetNextWaypoint();
		}

		if (hasRotation)
		{
			float distanceToEnd = GetDistanceToEnd(cachedTransform.position);
			float rotPercentage = Mathf.Abs(_currentRotationVelocity) / rotationSpeed;
			// now clamp it
			rotPercentage = rotPercentage * 2 - 1;
			rotPercentage = 1f - Mathf.Clamp01(rotPercentage);
			rotPercentage = Mathf.SmoothStep(0, 1, rotPercentage);

			// Speed scales with how well the facing matches the target direction. SmoothStep
			// clamps the dot product, so a target 90° or more off gives speed 0 and the character
			// turns in place.
			float rotPosAlignment = Vector3.Dot(cachedTransform.forward, wantedDirection.normalized);
			rotPosAlignment = Mathf.SmoothStep(0, 1, rotPosAlignment);

			rotPercentage = rotPosAlignment;
			
			// Capping the speed by the remaining path length keeps a step from going past the end.
			float speed = Mathf.Min(distanceToEnd, Mathf.Lerp(0, wantedVelocity, rotPercentage));
			Vector3 direction = cachedTransform.forward;
			
			character.Move(direction * speed);
		}
	}

}
