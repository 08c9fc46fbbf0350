// Stand-in for the Unity engine's particles (ParticleSystem with ParticleSystem.Particle, and the legacy
// ParticleEmitter with Particle): nothing is drawn; particles are kept with their position and remaining life,
// emitted in bursts or at the emission rate while playing, moved by their velocity and dropped when their life
// is over. The stand-in draws no numbers from UnityEngine.Random, so the game's random sequence is untouched.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class ParticleSystem : Component, IEngineTick
    {
        public struct Particle
        {
            public Vector3 position;
            public Vector3 velocity;
            public float lifetime;
            public float startLifetime;
        }

        /// <summary>Particles per second while playing.</summary>
        public float emissionRate = 10f;
        public float startLifetime = 5f;
        public int maxParticles = 1000;
        public bool playOnAwake = true;
        readonly List<Particle> m_particles = new List<Particle>();
        bool m_playing, m_paused, m_started;
        float m_toEmit;

        public bool isPlaying { get { return m_playing && !m_paused; } }
        public int particleCount { get { return m_particles.Count; } }

        /// <summary>Starts (or resumes) emitting, for this system and the ones below it.</summary>
        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_started = true;
                ps.m_playing = true;
                ps.m_paused = false;
            }
        }

        /// <summary>Stops emitting; the live particles go on until their life is over.</summary>
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_started = true;
                ps.m_playing = false;
                ps.m_paused = false;
                ps.m_toEmit = 0f;
            }
        }

        /// <summary>Emits a burst of particles at once, at the system's position.</summary>
        public void Emit(int count)
        {
            Vector3 at = transform.position;
            for (int ii = 0; ii < count && m_particles.Count < maxParticles; ++ii)
                m_particles.Add(new Particle { position = at, lifetime = startLifetime, startLifetime = startLifetime });
        }

        /// <summary>Fast-forwards by the given time, then holds the system paused until Play.</summary>
        public void Simulate(float t)
        {
            m_started = true;
            m_paused = false;
            Step(t);
            m_paused = true;
        }

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, m_particles.Count);
            m_particles.CopyTo(0, particles, 0, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            m_particles.Clear();
            for (int ii = 0; ii < Math.Min(size, particles.Length); ++ii) m_particles.Add(particles[ii]);
        }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            return withChildren ? gameObject.GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        void IEngineTick.Tick()
        {
            if (!m_started)
            {
                m_started = true;
                if (playOnAwake) m_playing = true;
            }
            Step(Time.deltaTime);
        }

        void Step(float delta)
        {
            if (m_paused || delta <= 0f) return;
            for (int ii = m_particles.Count - 1; ii >= 0; --ii)
            {
                Particle p = m_particles[ii];
                p.lifetime -= delta;
                p.position += p.velocity * delta;
                if (p.lifetime <= 0f) m_particles.RemoveAt(ii);
                else m_particles[ii] = p;
            }
            if (!m_playing) return;
            m_toEmit += emissionRate * delta;
            int count = (int)m_toEmit;
            m_toEmit -= count;
            Emit(count);
        }
    }

    /// <summary>A particle of the legacy emitter.</summary>
    public struct Particle
    {
        public Vector3 position;
        public Vector3 velocity;
        public float energy;
        public float startEnergy;
        public Color color;
    }

    /// <summary>The legacy particle emitter: continuous emission while <c>emit</c> is on, bursts by Emit().</summary>
    public partial class ParticleEmitter : Component, IEngineTick
    {
        public bool emit = true;
        public float minEmission = 50f, maxEmission = 50f;
        public float minEnergy = 3f, maxEnergy = 3f;
        readonly List<Particle> m_particles = new List<Particle>();
        readonly System.Random m_random = new System.Random(0);
        float m_toEmit;

        public int particleCount { get { return m_particles.Count; } }

        /// <summary>A copy of the live particles; assigning an array replaces them.</summary>
        public Particle[] particles
        {
            get { return m_particles.ToArray(); }
            set { m_particles.Clear(); if (value != null) m_particles.AddRange(value); }
        }

        /// <summary>Emits a burst of between minEmission and maxEmission particles.</summary>
        public void Emit() { Emit((int)Math.Round(Between(minEmission, maxEmission))); }
        public void Emit(int count)
        {
            Vector3 at = transform.position;
            for (int ii = 0; ii < count; ++ii)
            {
                float energy = Between(minEnergy, maxEnergy);
                m_particles.Add(new Particle { position = at, energy = energy, startEnergy = energy, color = Color.white });
            }
        }

        float Between(float min, float max) { return max <= min ? min : min + (max - min) * (float)m_random.NextDouble(); }

        void IEngineTick.Tick()
        {
            float delta = Time.deltaTime;
            if (delta <= 0f) return;
            for (int ii = m_particles.Count - 1; ii >= 0; --ii)
            {
                Particle p = m_particles[ii];
                p.energy -= delta;
                p.position += p.velocity * delta;
                if (p.energy <= 0f) m_particles.RemoveAt(ii);
                else m_particles[ii] = p;
            }
            if (!emit) return;
            m_toEmit += Between(minEmission, maxEmission) * delta;
            int count = (int)m_toEmit;
            m_toEmit -= count;
            Emit(count);
        }
    }
}
