// Stand-in for the Unity engine's particle system: nothing is drawn, but a system plays, pauses and stops,
// emits particles at its rate (and on Emit), moves them along their start velocity and ages them out after
// their lifetime; this runs when the system is queried, by the time passed since the last query. Module values
// (main, emission) are kept and read back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1,
        Custom = 2
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        Curve = 1,
        TwoCurves = 2,
        TwoConstants = 3
    }

    public enum ParticleSystemGradientMode
    {
        Color = 0,
        Gradient = 1,
        TwoColors = 2,
        TwoGradients = 3,
        RandomColor = 4
    }

    public partial class ParticleSystem
    {
        public struct MinMaxCurve
        {
            private ParticleSystemCurveMode m_mode;
            private float m_constantMin;
            private float m_constantMax;
            private float m_multiplier;

            public MinMaxCurve(float constant)
            {
                m_mode = ParticleSystemCurveMode.Constant;
                m_constantMin = constant;
                m_constantMax = constant;
                m_multiplier = 1f;
            }

            public float constantMax
            {
                get { return m_constantMax; }
                set { m_constantMax = value; }
            }

            /// <summary>
            /// Only the constant modes are evaluated, and any other mode gives constantMax, whereas
            /// Unity samples the curve or curves at the given time.
            /// </summary>
            public float Evaluate(float time, float lerpFactor)
            {
                if (m_mode == ParticleSystemCurveMode.TwoConstants)
                    return Mathf.Lerp(m_constantMin, m_constantMax, lerpFactor);
                return m_constantMax;
            }
        }

        public struct MinMaxGradient
        {
            private ParticleSystemGradientMode m_mode;
            private Color m_colorMin;
            private Color m_colorMax;

            public MinMaxGradient(Color color)
            {
                m_mode = ParticleSystemGradientMode.Color;
                m_colorMin = color;
                m_colorMax = color;
            }

            public Color color
            {
                get { return m_colorMax; }
                set
                {
                    m_colorMin = value;
                    m_colorMax = value;
                }
            }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
            public float startSize { get; set; }
            public Vector3 startSize3D { get; set; }
            public Color32 startColor { get; set; }
            public float rotation { get; set; }
        }

        public struct EmitParams
        {
            private Vector3? m_position;
            private Vector3? m_velocity;
            private float? m_startLifetime;
            private float? m_startSize;
            private Color32? m_startColor;

            internal Vector3? PositionOverride { get { return m_position; } }
            internal Vector3? VelocityOverride { get { return m_velocity; } }
            internal float? LifetimeOverride { get { return m_startLifetime; } }
            internal float? SizeOverride { get { return m_startSize; } }
            internal Color32? ColorOverride { get { return m_startColor; } }
        }

        // The main module: a view of the system's values (setting a property of a copy changes the system).
        public struct MainModule
        {
            private readonly ParticleSystem m_system;

            internal MainModule(ParticleSystem system)
            {
                m_system = system;
            }

            public bool loop
            {
                get { return m_system.m_loop; }
                set { m_system.m_loop = value; }
            }

            public ParticleSystemSimulationSpace simulationSpace
            {
                get { return m_system.m_simulationSpace; }
                set { m_system.m_simulationSpace = value; }
            }

            public Transform customSimulationSpace
            {
                get { return m_system.m_customSimulationSpace; }
                set { m_system.m_customSimulationSpace = value; }
            }
        }

        private enum PlayState
        {
            Stopped,
            Playing,
            Paused
        }

        private float m_duration = 5f;
        private bool m_loop = true;
        private MinMaxCurve m_startLifetime = new MinMaxCurve(5f);
        private MinMaxCurve m_startSpeed = new MinMaxCurve(5f);
        private MinMaxCurve m_startSize = new MinMaxCurve(1f);
        private MinMaxCurve m_startRotation = new MinMaxCurve(0f);
        private MinMaxGradient m_startColor = new MinMaxGradient(Color.white);
        private MinMaxCurve m_gravityModifier = new MinMaxCurve(0f);
        private ParticleSystemSimulationSpace m_simulationSpace = ParticleSystemSimulationSpace.Local;
        private Transform m_customSimulationSpace;
        private float m_simulationSpeed = 1f;
        private bool m_playOnAwake = true;
        private int m_maxParticles = 1000;
        private bool m_emissionEnabled = true;
        private MinMaxCurve m_rateOverTime = new MinMaxCurve(10f);

        private readonly List<Particle> m_particles = new List<Particle>();
        private PlayState m_state = PlayState.Stopped;
        private bool m_started;
        private bool m_emitting;
        private float m_time;
        private float m_lastUpdate = float.NaN;
        private float m_emitAccumulator;

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public bool isPlaying
        {
            get
            {
                Refresh();
                return m_state == PlayState.Playing;
            }
        }

        public bool isPaused
        {
            get
            {
                Refresh();
                return m_state == PlayState.Paused;
            }
        }

        public int particleCount
        {
            get
            {
                Refresh();
                return m_particles.Count;
            }
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            Refresh();
            if (m_state != PlayState.Paused)
                m_time = 0f;
            m_state = PlayState.Playing;
            m_emitting = true;
            if (withChildren)
                ForChildren(ps => ps.Play(false));
        }

        public void Pause()
        {
            Pause(true);
        }

        public void Pause(bool withChildren)
        {
            Refresh();
            m_state = PlayState.Paused;
            if (withChildren)
                ForChildren(ps => ps.Pause(false));
        }

        public void Stop()
        {
            Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }

        public void Stop(bool withChildren)
        {
            Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            Refresh();
            m_state = PlayState.Stopped;
            m_emitting = false;
            m_time = 0f;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                m_particles.Clear();
            if (withChildren)
                ForChildren(ps => ps.Stop(false, stopBehavior));
        }

        public void Clear()
        {
            Clear(true);
        }

        public void Clear(bool withChildren)
        {
            Refresh();
            m_particles.Clear();
            if (withChildren)
                ForChildren(ps => ps.Clear(false));
        }

        public bool IsAlive()
        {
            return IsAlive(true);
        }

        public bool IsAlive(bool withChildren)
        {
            Refresh();
            bool alive = m_state != PlayState.Stopped || m_particles.Count > 0;
            if (!alive && withChildren)
            {
                foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
                {
                    if (ps != this && ps.IsAlive(false))
                        return true;
                }
            }
            return alive;
        }

        public int GetParticles(Particle[] particles)
        {
            Refresh();
            if (particles == null)
                return 0;
            int n = Math.Min(particles.Length, m_particles.Count);
            for (int i = 0; i < n; i++)
                particles[i] = m_particles[i];
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            Refresh();
            m_particles.Clear();
            if (particles == null)
                return;
            int n = Math.Min(size, particles.Length);
            for (int i = 0; i < n; i++)
            {
                if (particles[i].remainingLifetime > 0f)
                    m_particles.Add(particles[i]);
            }
        }

        // Brings the system up to the current time.
        private void Refresh()
        {
            float now = Time.time;
            if (float.IsNaN(m_lastUpdate))
            {
                m_lastUpdate = now;
                // Play on awake takes effect at the first query of the system rather than when its
                // component awakes, so any time that passes before that first query is not
                // simulated, unlike Unity.
                if (!m_started && m_playOnAwake)
                {
                    m_state = PlayState.Playing;
                    m_emitting = true;
                }
                m_started = true;
                return;
            }
            float dt = now - m_lastUpdate;
            m_lastUpdate = now;
            if (dt > 0f && m_state == PlayState.Playing)
                AdvanceInSteps(dt * m_simulationSpeed, false);
        }

        // Advances in short steps, so that particles emitted during a long interval are born at their own times.
        private void AdvanceInSteps(float dt, bool force)
        {
            float step = Mathf.Max(0.05f, dt / 10000f);
            while (dt > 0f)
            {
                float h = Mathf.Min(step, dt);
                Advance(h, force);
                dt -= h;
                if (m_state != PlayState.Playing && !force)
                    break;
            }
        }

        private void Advance(float dt, bool force)
        {
            // Age and move the particles.
            Vector3 gravity = Physics.gravity * m_gravityModifier.constantMax;
            for (int i = m_particles.Count - 1; i >= 0; i--)
            {
                Particle p = m_particles[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f)
                {
                    m_particles.RemoveAt(i);
                    continue;
                }
                p.velocity += gravity * dt;
                p.position += p.velocity * dt;
                m_particles[i] = p;
            }

            // Emit for the time that passed, until the duration ends (when not looping).
            if (!m_emitting && !force)
            {
                if (m_particles.Count == 0 && m_state == PlayState.Playing)
                    m_state = PlayState.Stopped;
                return;
            }
            float emitTime = dt;
            if (!m_loop)
            {
                float left = m_duration - m_time;
                emitTime = Mathf.Max(0f, Mathf.Min(dt, left));
            }
            if (m_emissionEnabled && emitTime > 0f)
            {
                m_emitAccumulator += m_rateOverTime.constantMax * emitTime;
                int count = (int)m_emitAccumulator;
                m_emitAccumulator -= count;
                for (int i = 0; i < count; i++)
                    EmitOne(new EmitParams());
            }
            m_time += dt;
            if (m_loop)
            {
                if (m_duration > 0f)
                    m_time %= m_duration;
            }
            else if (m_time >= m_duration)
            {
                m_time = m_duration;
                m_emitting = false;
                if (m_particles.Count == 0)
                    m_state = PlayState.Stopped;
            }
            if (!m_emitting && m_particles.Count == 0 && m_state == PlayState.Playing)
                m_state = PlayState.Stopped;
        }

        private void EmitOne(EmitParams e)
        {
            if (m_particles.Count >= m_maxParticles)
                return;
            Particle p = new Particle();
            Vector3 forward = transform.forward;
            // Emission ignores the shape module: every particle starts at the system's origin and
            // moves straight along its forward axis, while Unity's default cone shape spreads
            // particles in both position and direction.
            Vector3 origin = m_simulationSpace == ParticleSystemSimulationSpace.World ? transform.position : Vector3.zero;
            if (m_simulationSpace != ParticleSystemSimulationSpace.World)
                forward = Vector3.forward;
            p.position = e.PositionOverride ?? origin;
            p.velocity = e.VelocityOverride ?? forward * m_startSpeed.Evaluate(0f, Random.value);
            float life = e.LifetimeOverride ?? m_startLifetime.Evaluate(0f, Random.value);
            p.startLifetime = life;
            p.remainingLifetime = life;
            float size = e.SizeOverride ?? m_startSize.Evaluate(0f, Random.value);
            p.startSize = size;
            p.startSize3D = new Vector3(size, size, size);
            p.startColor = e.ColorOverride ?? (Color32)m_startColor.color;
            p.rotation = m_startRotation.constantMax;
            m_particles.Add(p);
        }

        private void ForChildren(Action<ParticleSystem> action)
        {
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
            {
                if (ps != this)
                    action(ps);
            }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }
}
