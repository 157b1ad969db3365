// Stand-in for UnityEngine (particles): ParticleSystem simulated on the CPU (emission, motion, ageing, world collisions); no drawing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemStopAction { None = 0, Disable = 1 }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection;
        public Vector3 normal;
        public Vector3 velocity;
    }

    public static class ParticlePhysicsExtensions
    {
        public static int GetSafeCollisionEventSize(this ParticleSystem ps) => ps.collisionEvents.Count;

        // The collisions of this frame's step with the given object.
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> events)
        {
            events.Clear();
            foreach (var e in ps.collisionEvents)
                if (e.Item1 == go) events.Add(e.Item2);
            return events.Count;
        }
    }

    public class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            public float constantMin;
            public float constantMax;

            public MinMaxCurve(float constant) { constantMin = 0f; constantMax = constant; }

            public float constant { get => constantMax; set => constantMax = value; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public Color color;

            public MinMaxGradient(Color color) { this.color = color; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct Particle
        {
            public Vector3 position;
            public Vector3 velocity;
            public float startLifetime;
            public float remainingLifetime;
        }

        public struct EmitParams
        {
            internal bool hasPosition;
            Vector3 m_Position;

            public Vector3 position { get => m_Position; set { m_Position = value; hasPosition = true; } }
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }

            public MinMaxCurve startLifetime { get => ps.m_StartLifetime; set => ps.m_StartLifetime = value; }
            public MinMaxCurve startSpeed { get => ps.m_StartSpeed; set => ps.m_StartSpeed = value; }
            public MinMaxCurve startRotationZ { get => ps.m_StartRotation; set => ps.m_StartRotation = value; }
            public MinMaxGradient startColor { get => ps.m_StartColor; set => ps.m_StartColor = value; }
            public int maxParticles { get => ps.m_MaxParticles; set => ps.m_MaxParticles = Math.Max(0, value); }
            public ParticleSystemSimulationSpace simulationSpace { get => ps.m_SimulationSpace; set => ps.m_SimulationSpace = value; }
            public bool loop { get => ps.m_Loop; set => ps.m_Loop = value; }
            public float duration { get => ps.m_Duration; set => ps.m_Duration = value; }
            public ParticleSystemStopAction stopAction { get => ps.m_StopAction; set => ps.m_StopAction = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }

            public bool enabled { get => ps.m_EmissionEnabled; set => ps.m_EmissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => ps.m_RateOverTime; set => ps.m_RateOverTime = value; }
        }

        public struct CollisionModule
        {
            readonly ParticleSystem ps;
            internal CollisionModule(ParticleSystem ps) { this.ps = ps; }

            public bool enabled { get => ps.m_CollisionEnabled; set => ps.m_CollisionEnabled = value; }
            public LayerMask collidesWith { get => ps.m_CollidesWith; set => ps.m_CollidesWith = value; }
            public MinMaxCurve lifetimeLoss { get => ps.m_LifetimeLoss; set => ps.m_LifetimeLoss = value; }
            public bool sendCollisionMessages { get => ps.m_SendCollisionMessages; set => ps.m_SendCollisionMessages = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }

            public Vector3 rotation { get => ps.m_ShapeRotation; set => ps.m_ShapeRotation = value; }
        }

        [SerializeField] Vector3 m_ShapeRotation;
        [SerializeField] MinMaxCurve m_StartLifetime = 5f, m_StartSpeed = 5f, m_StartRotation = 0f;
        [SerializeField] MinMaxGradient m_StartColor = Color.white;
        [SerializeField] int m_MaxParticles = 1000;
        [SerializeField] ParticleSystemSimulationSpace m_SimulationSpace;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] bool m_Loop = true;
        [SerializeField] float m_Duration = 5f;
        [SerializeField] ParticleSystemStopAction m_StopAction;
        [SerializeField] bool m_EmissionEnabled = true;
        [SerializeField] MinMaxCurve m_RateOverTime = 10f;
        [SerializeField] bool m_CollisionEnabled;
        [SerializeField] LayerMask m_CollidesWith = -1;
        [SerializeField] MinMaxCurve m_LifetimeLoss = 0f;
        [SerializeField] bool m_SendCollisionMessages;

        Particle[] parts = new Particle[8];
        int count;
        bool emitting;
        float emitAccum, playTime;
        int liveFrame = int.MinValue;
        internal readonly List<(GameObject, ParticleCollisionEvent)> collisionEvents = new List<(GameObject, ParticleCollisionEvent)>();

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public CollisionModule collision => new CollisionModule(this);
        public ShapeModule shape => new ShapeModule(this);

        public bool isPlaying { get { Wake(); return emitting || count > 0; } }
        public bool isStopped { get { Wake(); return !emitting && count == 0; } }

        // Unity plays (or stays stopped) each time the object becomes active: detected here as a gap in the
        // frames this system was updated, since engine components get no OnEnable.
        void Wake()
        {
            int f = Time.frameCount;
            if (liveFrame >= f - 1 || gameObject == null || !gameObject.activeInHierarchy) return;
            liveFrame = f;
            count = 0;
            emitAccum = playTime = 0f;
            emitting = m_PlayOnAwake;
        }

        ParticleSystem[] Family(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem p in Family(withChildren)) { p.Wake(); p.emitting = true; p.playTime = 0f; }
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem p in Family(withChildren))
            {
                p.Wake();
                p.emitting = false;
                p.emitAccum = 0f;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) p.count = 0;
            }
        }

        public void Emit(int n)
        {
            Wake();
            for (int i = 0; i < n; i++) Spawn(default);
        }

        public void Emit(EmitParams emitParams, int n)
        {
            Wake();
            for (int i = 0; i < n; i++) Spawn(emitParams);
        }

        // Particles start at the emitter (or the given position) moving along its forward axis turned by the shape's rotation.
        void Spawn(EmitParams e)
        {
            if (count >= m_MaxParticles) return;
            if (count == parts.Length) Array.Resize(ref parts, count * 2);
            bool local = m_SimulationSpace == ParticleSystemSimulationSpace.Local;
            Transform t = transform;
            // Only each curve's constant (constantMax) is read, so a range set through constantMin
            // is never sampled, and startColor and startRotationZ are stored but never applied to
            // a particle; Unity picks a value between the two constants when the curve is set up
            // as a range, and gives each particle its start colour and rotation.
            float life = m_StartLifetime.constant;
            // Every particle gets the same direction: forward turned by the shape rotation, with
            // no spread, whereas Unity's shape module (a cone by default) scatters particles over
            // its shape.
            Vector3 dir = Quaternion.Euler(m_ShapeRotation) * Vector3.forward;
            parts[count++] = new Particle
            {
                position = e.hasPosition ? e.position : local ? Vector3.zero : t.position,
                velocity = (local ? dir : t.TransformDirection(dir)) * m_StartSpeed.constant,
                startLifetime = life,
                remainingLifetime = life,
            };
        }

        public int GetParticles(Particle[] particles)
        {
            Wake();
            int n = Math.Min(count, particles.Length);
            Array.Copy(parts, particles, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            Wake();
            size = Math.Min(Math.Min(size, particles.Length), m_MaxParticles);
            if (parts.Length < size) parts = new Particle[size];
            Array.Copy(particles, parts, size);
            count = size;
        }

        internal override void EngineUpdate()
        {
            Wake();
            liveFrame = Time.frameCount;
            collisionEvents.Clear();
            float dt = Time.deltaTime;
            // A system that does not loop stops emitting after its duration.
            if (emitting && !m_Loop && (playTime += dt) >= m_Duration) emitting = false;
            if (emitting && m_EmissionEnabled)
            {
                emitAccum += m_RateOverTime.constant * dt;
                for (; emitAccum >= 1f; emitAccum -= 1f) Spawn(default);
            }

            bool local = m_SimulationSpace == ParticleSystemSimulationSpace.Local;
            Transform t = transform;
            int w = 0;
            for (int i = 0; i < count; i++)
            {
                Particle p = parts[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f) continue;
                Vector3 next = p.position + p.velocity * dt;
                if (m_CollisionEnabled)
                {
                    Vector3 a = local ? t.TransformPoint(p.position) : p.position;
                    Vector3 b = local ? t.TransformPoint(next) : next;
                    if (a != b && Physics.Linecast(a, b, out RaycastHit hit, m_CollidesWith, QueryTriggerInteraction.Ignore))
                    {
                        Vector3 v = local ? t.TransformDirection(p.velocity) : p.velocity;
                        collisionEvents.Add((hit.collider.gameObject,
                            new ParticleCollisionEvent { intersection = hit.point, normal = hit.normal, velocity = v }));
                        p.remainingLifetime -= m_LifetimeLoss.constant * p.startLifetime;
                        if (p.remainingLifetime <= 0f) continue;
                        v = Vector3.Reflect(v, hit.normal);
                        Vector3 at = hit.point + hit.normal * 0.001f;
                        p.velocity = local ? t.InverseTransformDirection(v) : v;
                        next = local ? t.InverseTransformPoint(at) : at;
                    }
                }
                p.position = next;
                parts[w++] = p;
            }
            count = w;
            // Once stopped and empty, the Disable stop action switches the object off.
            if (m_StopAction == ParticleSystemStopAction.Disable && !emitting && count == 0)
            {
                gameObject.SetActive(false);
                return;
            }

            if (!m_SendCollisionMessages || collisionEvents.Count == 0) return;
            var sent = new HashSet<GameObject>();
            foreach (var e in collisionEvents.ToArray())
                if (sent.Add(e.Item1))
                {
                    // Both sides get OnParticleCollision.
                    Engine.SendToObject(gameObject, "OnParticleCollision", e.Item1);
                    if (e.Item1 != gameObject) Engine.SendToObject(e.Item1, "OnParticleCollision", gameObject);
                }
        }
    }
}
