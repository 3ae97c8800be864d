// Stand-in for Unity's ParticleSystem: own code for the headless run, not Unity's.
// Nothing is drawn; the system counts its live particles: it emits at rateOverTime while playing, Emit adds
// particles at once, and each particle lives its start lifetime (all in simulation time, scaled by simulationSpeed).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        /// <summary>
        /// Particles never move in this stub: position and velocity are stored, but EngineUpdate
        /// never advances them. Unity moves each particle by its velocity every frame.
        /// </summary>
        internal struct LiveParticle
        {
            public float deathTime;
            public int birthFrame;
            public Vector3 position;
            public Vector3 velocity;
            public Color32 color;
            public float size;
        }

        /// <summary>
        /// This curve holds only a constant. Unity's MinMaxCurve can also be a curve, or a random
        /// value between two constants or two curves, and this stub cannot represent any of those.
        /// </summary>
        public struct MinMaxCurve
        {
            private float constantValue;

            public MinMaxCurve(float constant)
            {
                constantValue = constant;
            }

            public float constant
            {
                get { return constantValue; }
            }
        }

        /// <summary>
        /// The emission settings; its properties write through to the system it came from.
        /// </summary>
        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                set { system.emissionEnabled = value; }
            }
        }

        /// <summary>
        /// The main settings; its properties write through to the system it came from.
        /// </summary>
        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxCurve startLifetime
            {
                get { return system.startLifetime; }
            }

            public MinMaxCurve startSize
            {
                get { return system.startSize; }
            }

            public float simulationSpeed
            {
                set { system.simulationSpeed = value; }
            }
        }

        /// <summary>
        /// Overrides for particles made by Emit; what is not set comes from the system's settings.
        /// </summary>
        public struct EmitParams
        {
            private Vector3 positionValue;
            private Vector3 velocityValue;
            private Color32 startColorValue;
            private float startSizeValue;
            private float startLifetimeValue;
            internal bool positionSet;
            internal bool velocitySet;
            internal bool startColorSet;
            internal bool startSizeSet;
            internal bool startLifetimeSet;

            public Vector3 position
            {
                get { return positionValue; }
                set
                {
                    positionValue = value;
                    positionSet = true;
                }
            }

            public Vector3 velocity
            {
                get { return velocityValue; }
                set
                {
                    velocityValue = value;
                    velocitySet = true;
                }
            }

            public Color32 startColor
            {
                get { return startColorValue; }
                set
                {
                    startColorValue = value;
                    startColorSet = true;
                }
            }

            public float startSize
            {
                get { return startSizeValue; }
                set
                {
                    startSizeValue = value;
                    startSizeSet = true;
                }
            }

            public float startLifetime
            {
                get { return startLifetimeValue; }
                set
                {
                    startLifetimeValue = value;
                    startLifetimeSet = true;
                }
            }
        }

        // Settings (Unity's defaults for a new system).
        private bool emissionEnabled = true;
        private MinMaxCurve rateOverTime = new MinMaxCurve(10f);
        private float duration = 5f;
        private bool loop = true;
        private bool playOnAwake = true;
        private MinMaxCurve startLifetime = new MinMaxCurve(5f);
        private MinMaxCurve startSize = new MinMaxCurve(1f);
        private float simulationSpeed = 1f;

        // Simulation state, in plain fields.
        private bool started;
        private bool playing;
        private bool emitting;
        private float systemTime;
        private float simulationTime;
        private float emitAccumulator;
        private int playCallFrame;
        private int lastUpdateFrame;
        private int stateOwnerID;
        internal List<LiveParticle> particles = new List<LiveParticle>();

        /// <summary>
        /// How many particles the system has made in all.
        /// </summary>
        internal int emittedCount;

        public ParticleSystem()
        {
            stateOwnerID = GetInstanceID();
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren)) system.PlaySelf();
        }

        public void Stop()
        {
            foreach (ParticleSystem system in Systems(true)) system.StopSelf();
        }

        public void Emit(int count)
        {
            for (int i = 0; i < count; i++) AddParticle(new EmitParams());
        }

        public void Emit(EmitParams emitParams, int count)
        {
            for (int i = 0; i < count; i++) AddParticle(emitParams);
        }

        private List<ParticleSystem> Systems(bool withChildren)
        {
            List<ParticleSystem> systems = new List<ParticleSystem>();
            systems.Add(this);
            if (withChildren)
            {
                foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>(true))
                {
                    if (!ReferenceEquals(child, this)) systems.Add(child);
                }
            }
            return systems;
        }

        private void PlaySelf()
        {
            ResetIfCopied();
            if (!started || !playing)
            {
                systemTime = 0f;
                emitAccumulator = 0f;
            }
            started = true;
            playing = true;
            emitting = true;
            playCallFrame = Time.frameCount;
        }

        private void StopSelf()
        {
            ResetIfCopied();
            started = true;
            playing = false;
            emitting = false;
            playCallFrame = Time.frameCount;
        }

        private void AddParticle(EmitParams p)
        {
            ResetIfCopied();
            LiveParticle particle = new LiveParticle();
            float lifetime = p.startLifetimeSet ? p.startLifetime : startLifetime.constant;
            particle.deathTime = simulationTime + lifetime;
            particle.birthFrame = Time.frameCount;
            particle.position = p.positionSet ? p.position : transform.position;
            // Without an override the velocity is zero. Unity instead gives emitted particles the
            // system's start speed (5 by default), along a direction taken from its shape module.
            particle.velocity = p.velocitySet ? p.velocity : Vector3.zero;
            particle.color = p.startColorSet ? p.startColor : (Color32)Color.white;
            particle.size = p.startSizeSet ? p.startSize : startSize.constant;
            // Nothing caps the particle count here. Unity stops adding particles once maxParticles
            // (1000 by default) are alive.
            if (lifetime > 0f) particles.Add(particle);
            emittedCount++;
        }

        /// <summary>
        /// A copy made by Instantiate starts as a new system: no particles, not yet started.
        /// </summary>
        private void ResetIfCopied()
        {
            if (stateOwnerID == GetInstanceID()) return;
            stateOwnerID = GetInstanceID();
            particles = new List<LiveParticle>();
            started = false;
            playing = false;
            emitting = false;
            systemTime = 0f;
            simulationTime = 0f;
            emitAccumulator = 0f;
            playCallFrame = 0;
            lastUpdateFrame = 0;
            emittedCount = 0;
        }

        internal override void EngineUpdate()
        {
            ResetIfCopied();
            if (!started)
            {
                // The first frame the system is active: playOnAwake starts it.
                started = true;
                playing = emitting = playOnAwake;
            }
            else if (lastUpdateFrame != 0 && lastUpdateFrame < Time.frameCount - 1)
            {
                // Not updated last frame, so its object was inactive in between: that cleared it, and activating
                // it again restarts it if it plays on awake (unless a script played or stopped it since).
                particles.RemoveAll(p => p.birthFrame <= lastUpdateFrame);
                if (playCallFrame <= lastUpdateFrame)
                {
                    playing = emitting = playOnAwake;
                    systemTime = 0f;
                    emitAccumulator = 0f;
                }
            }
            lastUpdateFrame = Time.frameCount;

            float dt = Time.deltaTime * simulationSpeed;
            simulationTime += dt;
            particles.RemoveAll(p => p.deathTime <= simulationTime);

            if (playing && emitting)
            {
                float emitTime = dt;
                if (!loop && systemTime + dt >= duration)
                {
                    emitTime = Mathf.Max(0f, duration - systemTime);
                    emitting = false;
                }
                systemTime += dt;
                if (emissionEnabled)
                {
                    emitAccumulator += Mathf.Max(0f, rateOverTime.constant) * emitTime;
                    int count = (int)Math.Floor(emitAccumulator);
                    emitAccumulator -= count;
                    Emit(count);
                }
            }
            if (playing && !emitting && particles.Count == 0) playing = false;
        }
    }
}
