// Stand-in for Unity's navigation (UnityEngine.NavMesh, NavMeshAgent, NavMeshHit, NavMeshObstacle): every point is
// walkable and an agent moves straight toward its destination at its speed each frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ObstacleAvoidanceType { NoObstacleAvoidance = 0, HighQualityObstacleAvoidance = 4 }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        static readonly List<string> s_Areas = new List<string> { "Walkable", "Not Walkable", "Jump" };

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0f, sourcePosition.z) };
            return Math.Abs(sourcePosition.y) <= maxDistance;
        }
        // Areas named by the game but not built in get the next area index, as if the project defined them.
        public static int GetAreaFromName(string areaName)
        {
            int i = s_Areas.IndexOf(areaName);
            if (i >= 0) return i;
            if (string.IsNullOrEmpty(areaName) || s_Areas.Count >= 32) return -1;
            s_Areas.Add(areaName);
            return s_Areas.Count - 1;
        }
    }

    public class NavMeshObstacle : Behaviour { }

    public class NavMeshAgent : Behaviour
    {
        bool m_Stopped;
        Vector3 m_Velocity;
        int m_VelocityFrame;

        const float Speed = 3.5f, Acceleration = 8f;
        public float stoppingDistance { get; set; }
        public bool autoBraking { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public ObstacleAvoidanceType obstacleAvoidanceType { get; set; } = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
        public Vector3 destination { get; set; }
        public bool hasPath { get; private set; }
        public bool pathPending { get { return false; } }
        public float remainingDistance { get { return hasPath ? Flat(destination - transform.position).magnitude : 0f; } }
        public Vector3 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; m_VelocityFrame = Time.frameCount; }
        }

        public bool SetDestination(Vector3 target)
        {
            destination = new Vector3(target.x, 0f, target.z);
            hasPath = true;
            m_Stopped = false; // the game never calls Resume: a new destination moves a stopped agent again
            return true;
        }
        public void ResetPath() { hasPath = false; m_Velocity = Vector3.zero; }
        public void Stop() { m_Stopped = true; m_Velocity = Vector3.zero; }
        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            hasPath = false;
            m_Velocity = Vector3.zero;
            return true;
        }

        static Vector3 Flat(Vector3 v) { return new Vector3(v.x, 0f, v.z); }

        internal static void StepAll(float dt)
        {
            foreach (GameObject go in Host.AllObjects)
                foreach (Component c in go.m_Components)
                    if (c is NavMeshAgent a && a.isActiveAndEnabled) a.Step(dt);
        }

        // Moves straight toward the destination. Without a path it moves by a velocity set from outside, which dies
        // away at its acceleration once it is no longer set.
        void Step(float dt)
        {
            Transform t = transform;
            if (!hasPath || m_Stopped)
            {
                t.position += m_Velocity * dt;
                if (m_VelocityFrame != Time.frameCount) m_Velocity = Vector3.MoveTowards(m_Velocity, Vector3.zero, Acceleration * dt);
                return;
            }
            Vector3 to = Flat(destination - t.position);
            float dist = to.magnitude;
            if (dist <= Math.Max(stoppingDistance, 1e-4f))
            {
                m_Velocity = Vector3.zero;
                return;
            }
            float step = Math.Min(Speed * dt, dist);
            Vector3 dir = to / dist;
            m_Velocity = dir * Speed;
            t.position += dir * step;
            if (updateRotation) t.rotation = Quaternion.LookRotation(dir, Vector3.up);
        }
    }
}
