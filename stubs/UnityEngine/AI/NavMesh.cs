// Stand-in for UnityEngine.AI: NavMeshAgent moving straight toward its destination on a flat, open NavMesh.
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public class NavMeshPath
    {
        internal Vector3[] m_Corners = new Vector3[0];
        // As in Unity, each read gives a copy of the corners.
        public Vector3[] corners => (Vector3[])m_Corners.Clone();
    }

    // Every point is on the mesh and every path is the straight line.
    public static class NavMesh
    {
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.m_Corners = new[] { sourcePosition, targetPosition };
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float acceleration = 8f;
        public float angularSpeed = 120f;
        public float radius = 0.5f;
        public float height = 2f;
        public float baseOffset;
        public bool autoTraverseOffMeshLink = true;
        public bool autoRepath = true;
        public int areaMask = -1;
        bool isStopped;

        Vector3 m_Destination;
        Vector3 m_Velocity;
        bool m_HasPath;

        public Vector3 velocity { get { return m_Velocity; } }

        // The agent's position on the mesh: the transform lowered by baseOffset.
        public Vector3 nextPosition
        {
            get { return transform.position - Vector3.up * baseOffset; }
            set { transform.position = value + Vector3.up * baseOffset; }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled) return false;
            m_Destination = target;
            m_HasPath = true;
            return true;
        }

        public void Stop() { isStopped = true; m_Velocity = Vector3.zero; }
        public void Resume() { isStopped = false; }

        /// <summary>
        /// Moves in the horizontal plane only and never slows for arrival; Unity's agent follows
        /// the mesh surface and brakes near the destination when autoBraking is on, while here
        /// height is kept and velocity drops to zero on arrival.
        /// </summary>
        internal override void EngineUpdate()
        {
            float dt = Time.deltaTime;
            if (!m_HasPath || isStopped || dt <= 0f) { m_Velocity = Vector3.zero; return; }
            Vector3 to = m_Destination - nextPosition;
            to.y = 0f;
            float left = to.magnitude;
            if (left <= 1e-4f) { m_Velocity = Vector3.zero; return; }
            Vector3 dir = to / to.magnitude;
            float v = acceleration > 0f ? Mathf.MoveTowards(m_Velocity.magnitude, speed, acceleration * dt) : speed;
            float step = Mathf.Min(v * dt, left);
            m_Velocity = dir * (step / dt);
            nextPosition += dir * step;
            if (angularSpeed > 0f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(dir), angularSpeed * dt);
        }
    }
}
