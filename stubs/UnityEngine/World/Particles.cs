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

    public enum ParticleSystemScalingMode
    {
        Hierarchy = 0,
        Local = 1,
        Shape = 2
    }

    public enum ParticleSystemRenderMode
    {
        Billboard = 0,
        Stretch = 1,
        HorizontalBillboard = 2,
        VerticalBillboard = 3,
        Mesh = 4,
        None = 5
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

            public MinMaxCurve(float min, float max)
            {
                m_mode = ParticleSystemCurveMode.TwoConstants;
                m_constantMin = min;
                m_constantMax = max;
                m_multiplier = 1f;
            }

            public ParticleSystemCurveMode mode
            {
                get { return m_mode; }
                set { m_mode = value; }
            }

            public float constant
            {
                get { return m_constantMax; }
                set
                {
                    m_constantMin = value;
                    m_constantMax = value;
                }
            }

            public float constantMin
            {
                get { return m_constantMin; }
                set { m_constantMin = value; }
            }

            public float constantMax
            {
                get { return m_constantMax; }
                set { m_constantMax = value; }
            }

            public float curveMultiplier
            {
                get { return m_multiplier; }
                set { m_multiplier = value; }
            }

            public float Evaluate(float time)
            {
                return Evaluate(time, 1f);
            }

            public float Evaluate(float time, float lerpFactor)
            {
                if (m_mode == ParticleSystemCurveMode.TwoConstants)
                    return Mathf.Lerp(m_constantMin, m_constantMax, lerpFactor);
                return m_constantMax;
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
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

            public MinMaxGradient(Color min, Color max)
            {
                m_mode = ParticleSystemGradientMode.TwoColors;
                m_colorMin = min;
                m_colorMax = max;
            }

            public ParticleSystemGradientMode mode
            {
                get { return m_mode; }
                set { m_mode = value; }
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

            public Color colorMin
            {
                get { return m_colorMin; }
                set { m_colorMin = value; }
            }

            public Color colorMax
            {
                get { return m_colorMax; }
                set { m_colorMax = value; }
            }

            public Color Evaluate(float time)
            {
                return m_colorMax;
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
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
            public Vector3 rotation3D { get; set; }
            public float angularVelocity { get; set; }
            public uint randomSeed { get; set; }

            public float GetCurrentSize(ParticleSystem system)
            {
                return startSize;
            }

            public Color32 GetCurrentColor(ParticleSystem system)
            {
                return startColor;
            }
        }

        public struct EmitParams
        {
            private Vector3? m_position;
            private Vector3? m_velocity;
            private float? m_startLifetime;
            private float? m_startSize;
            private Color32? m_startColor;

            public Vector3 position
            {
                get { return m_position ?? Vector3.zero; }
                set { m_position = value; }
            }

            public Vector3 velocity
            {
                get { return m_velocity ?? Vector3.zero; }
                set { m_velocity = value; }
            }

            public float startLifetime
            {
                get { return m_startLifetime ?? 0f; }
                set { m_startLifetime = value; }
            }

            public float startSize
            {
                get { return m_startSize ?? 0f; }
                set { m_startSize = value; }
            }

            public Color32 startColor
            {
                get { return m_startColor ?? new Color32(255, 255, 255, 255); }
                set { m_startColor = value; }
            }

            public bool applyShapeToPosition { get; set; }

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

            public float duration
            {
                get { return m_system.m_duration; }
                set { m_system.m_duration = value; }
            }

            public bool loop
            {
                get { return m_system.m_loop; }
                set { m_system.m_loop = value; }
            }

            public MinMaxCurve startDelay
            {
                get { return m_system.m_startDelay; }
                set { m_system.m_startDelay = value; }
            }

            public MinMaxCurve startLifetime
            {
                get { return m_system.m_startLifetime; }
                set { m_system.m_startLifetime = value; }
            }

            public MinMaxCurve startSpeed
            {
                get { return m_system.m_startSpeed; }
                set { m_system.m_startSpeed = value; }
            }

            public MinMaxCurve startSize
            {
                get { return m_system.m_startSize; }
                set { m_system.m_startSize = value; }
            }

            public MinMaxCurve startRotation
            {
                get { return m_system.m_startRotation; }
                set { m_system.m_startRotation = value; }
            }

            public MinMaxGradient startColor
            {
                get { return m_system.m_startColor; }
                set { m_system.m_startColor = value; }
            }

            public MinMaxCurve gravityModifier
            {
                get { return m_system.m_gravityModifier; }
                set { m_system.m_gravityModifier = value; }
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

            public float simulationSpeed
            {
                get { return m_system.m_simulationSpeed; }
                set { m_system.m_simulationSpeed = value; }
            }

            public ParticleSystemScalingMode scalingMode
            {
                get { return m_system.m_scalingMode; }
                set { m_system.m_scalingMode = value; }
            }

            public bool playOnAwake
            {
                get { return m_system.m_playOnAwake; }
                set { m_system.m_playOnAwake = value; }
            }

            public int maxParticles
            {
                get { return m_system.m_maxParticles; }
                set { m_system.m_maxParticles = value; }
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_system;

            internal EmissionModule(ParticleSystem system)
            {
                m_system = system;
            }

            public bool enabled
            {
                get { return m_system.m_emissionEnabled; }
                set { m_system.m_emissionEnabled = value; }
            }

            public MinMaxCurve rateOverTime
            {
                get { return m_system.m_rateOverTime; }
                set { m_system.m_rateOverTime = value; }
            }

            public float rateOverTimeMultiplier
            {
                get { return m_system.m_rateOverTime.constantMax; }
                set { m_system.m_rateOverTime = new MinMaxCurve(value); }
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
        private MinMaxCurve m_startDelay = new MinMaxCurve(0f);
        private MinMaxCurve m_startLifetime = new MinMaxCurve(5f);
        private MinMaxCurve m_startSpeed = new MinMaxCurve(5f);
        private MinMaxCurve m_startSize = new MinMaxCurve(1f);
        private MinMaxCurve m_startRotation = new MinMaxCurve(0f);
        private MinMaxGradient m_startColor = new MinMaxGradient(Color.white);
        private MinMaxCurve m_gravityModifier = new MinMaxCurve(0f);
        private ParticleSystemSimulationSpace m_simulationSpace = ParticleSystemSimulationSpace.Local;
        private Transform m_customSimulationSpace;
        private float m_simulationSpeed = 1f;
        private ParticleSystemScalingMode m_scalingMode = ParticleSystemScalingMode.Local;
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

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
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

        public bool isStopped
        {
            get
            {
                Refresh();
                return m_state == PlayState.Stopped && m_particles.Count == 0;
            }
        }

        public bool isEmitting
        {
            get
            {
                Refresh();
                return m_state == PlayState.Playing && m_emitting;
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

        // Playback position within the duration.
        public float time
        {
            get
            {
                Refresh();
                return m_time;
            }
            set
            {
                Refresh();
                m_time = value;
            }
        }

        public uint randomSeed { get; set; }

        public bool useAutoRandomSeed { get; set; }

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

        public void Emit(int count)
        {
            Refresh();
            for (int i = 0; i < count; i++)
                EmitOne(new EmitParams());
        }

        public void Emit(EmitParams emitParams, int count)
        {
            Refresh();
            for (int i = 0; i < count; i++)
                EmitOne(emitParams);
        }

        public void Simulate(float t)
        {
            Simulate(t, true, true);
        }

        public void Simulate(float t, bool withChildren, bool restart = true)
        {
            Refresh();
            if (restart)
            {
                m_particles.Clear();
                m_time = 0f;
            }
            AdvanceInSteps(t, true);
            m_state = PlayState.Paused;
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

        public void SetParticles(Particle[] particles)
        {
            SetParticles(particles, particles != null ? particles.Length : 0);
        }

        // Brings the system up to the current time.
        private void Refresh()
        {
            float now = Time.time;
            if (float.IsNaN(m_lastUpdate))
            {
                m_lastUpdate = now;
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
        public ParticleSystemRenderMode renderMode { get; set; }
        public Mesh mesh { get; set; }
        public float lengthScale { get; set; }
        public float velocityScale { get; set; }
        public float minParticleSize { get; set; }
        public float maxParticleSize { get; set; }
        public Material trailMaterial { get; set; }
    }
}
