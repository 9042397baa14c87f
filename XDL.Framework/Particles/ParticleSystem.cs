/*
 * Keeps a list of 2D particles that move under gravity for a fixed lifetime and draws them as
 * sprites whose colour and size blend by age. Update ages and moves each particle, drops it at the
 * Duration or when OnParticleUpdate returns false, and packs survivors to the front of the list.
 * ParticleEmitter spreads new particles along the segment an object covered during a frame and
 * carries leftover time, so the rate holds at any frame length.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XDL.Framework.Particles
{
    /// <summary>
    /// Content type of a particle system. Velocities given to AddParticle are scaled by Speed,
    /// then RandomVelocity (a +/- range per axis) is added; Gravity accelerates them. Sizes are in
    /// pixels, colour and size go from Start to End over the Duration.
    /// </summary>
    public class ParticleSettings
    {
        public string TextureName;
        public int MaxParticles;
        public TimeSpan Duration;
        public float Speed;
        public Vector2 RandomVelocity;
        public Vector2 Gravity;
        public Color StartColor;
        public Color EndColor;
        public float StartSize;
        public float EndSize;
    }

    public struct ParticleVertex
    {
        public Vector3 Position;
        public Vector3 Velocity;
        public float Age;
        /// <summary>
        /// Caller-supplied label; the system itself never reads it.
        /// </summary>
        public int Tag;
    }

    /// <summary>
    /// Called after a particle moved, with its state before the move; false removes it.
    /// </summary>
    public delegate bool ParticleUpdateHandler(GameTime gameTime, ParticleVertex oldParticle, ref ParticleVertex particle);

    public class ParticleSystem
    {
        static readonly Random g_rnd = new Random();
        ParticleSettings m_settings;
        Texture2D m_texture;
        List<ParticleVertex> m_particles = new List<ParticleVertex>();

        public ParticleUpdateHandler OnParticleUpdate;

        public ParticleSystem(ParticleSettings settings, Texture2D texture)
        {
            m_settings = settings;
            m_texture = texture;
        }

        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            AddParticle(0, position, velocity);
        }

        /// <summary>
        /// Past MaxParticles new particles are ignored.
        /// </summary>
        public void AddParticle(int tag, Vector3 position, Vector3 direction)
        {
            if (m_particles.Count >= m_settings.MaxParticles)
                return;

            Vector3 velocity = direction * m_settings.Speed;
            // NextDouble() * 2 - 1 lies in [-1, 1), so with a RandomVelocity.X of 20 the X
            // velocity shifts by up to 20 either way; Z gets no random part.
            velocity.X += m_settings.RandomVelocity.X * (float)(g_rnd.NextDouble() * 2 - 1);
            velocity.Y += m_settings.RandomVelocity.Y * (float)(g_rnd.NextDouble() * 2 - 1);
            m_particles.Add(new ParticleVertex() { Position = position, Velocity = velocity, Tag = tag });
        }

        public void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            float duration = (float)m_settings.Duration.TotalSeconds;
            int kept = 0;
            for (int i = 0; i < m_particles.Count; i++)
            {
                ParticleVertex old = m_particles[i];
                ParticleVertex particle = old;
                particle.Age += elapsed;
                // Gravity is 2D, so it is widened with Z = 0; velocity changes before position, so
                // the new velocity already moves the particle this frame.
                particle.Velocity += new Vector3(m_settings.Gravity * elapsed, 0);
                particle.Position += particle.Velocity * elapsed;

                // Expired particles are dropped before the handler runs, so the handler never sees
                // them.
                if (particle.Age >= duration)
                    continue;
                if (OnParticleUpdate != null && !OnParticleUpdate(gameTime, old, ref particle))
                    continue;
                // Survivors are written over the front of the list in order; kept never passes i,
                // so no unvisited particle is overwritten, and RemoveRange trims the stale tail.
                m_particles[kept++] = particle;
            }
            m_particles.RemoveRange(kept, m_particles.Count - kept);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            Vector2 origin = new Vector2(m_texture.Width / 2f, m_texture.Height / 2f);
            float duration = (float)m_settings.Duration.TotalSeconds;
            foreach (var particle in m_particles)
            {
                float age = particle.Age / duration;
                Color color = Color.Lerp(m_settings.StartColor, m_settings.EndColor, age);
                float size = MathHelper.Lerp(m_settings.StartSize, m_settings.EndSize, age);
                // The scale turns the pixel size into a texture scale: a 64-pixel size on a
                // 32-pixel-wide texture draws at 2. Z is ignored, and the origin centres the
                // sprite on the position.
                spriteBatch.Draw(m_texture, new Vector2(particle.Position.X, particle.Position.Y), null, color, 0,
                    origin, size / m_texture.Width, SpriteEffects.None, 0);
            }
        }

        public void Clear()
        {
            m_particles.Clear();
        }
    }

    /// <summary>
    /// Emits particles at a steady rate along the path an object moved since the last Update.
    /// </summary>
    public class ParticleEmitter
    {
        ParticleSystem m_particleSystem;
        float m_timeBetweenParticles;
        float m_timeLeftOver;
        Vector3? m_previousPosition;

        public ParticleEmitter(ParticleSystem particleSystem, float particlesPerSecond)
        {
            m_particleSystem = particleSystem;
            m_timeBetweenParticles = 1f / particlesPerSecond;
        }

        public void Update(GameTime gameTime, Vector3 position, Vector3 velocity)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // On the first call there is no previous position, so that call's particles all land
            // on the current position.
            Vector3 previous = m_previousPosition ?? position;
            m_timeLeftOver += elapsed;
            float timePassed = 0;
            // At 10 particles per second the spacing is 0.1 s. A 0.25 s frame from zero leftover
            // emits at 0.1 and 0.2 s, placed 0.4 and 0.8 of the way from the previous position,
            // and keeps 0.05 s for the next call.
            while (m_timeLeftOver > m_timeBetweenParticles)
            {
                m_timeLeftOver -= m_timeBetweenParticles;
                timePassed += m_timeBetweenParticles;
                m_particleSystem.AddParticle(Vector3.Lerp(previous, position, timePassed / elapsed), velocity);
            }
            m_previousPosition = position;
        }
    }
}
