/*
 * Spreads flame particles evenly in time along the path from the old particle position to the
 * current one, carrying the unspent time in currentParticle.Dt between frames. At 20 particles per
 * second the gap is 0.05 s. With 0.12 s elapsed and Dt 0.01, the loop adds particles at lerp 0.33
 * and 0.75, then stores 0.03 in Dt.
 */
using XDL.Framework;
using XDL.Framework.Particles;
using Microsoft.Xna.Framework;

namespace JumpNFight.Weapons
{
    class FlameEmitter
    {
        public ParticleSystem ParticleSystem
        {
            get
            {
                return m_particleSystem;
            }
        }

        private ParticleSystem m_particleSystem;
        private float m_timeBetweenParticles;

        public FlameEmitter(ParticleSystem particleSystem, float particlesPerSecond)
        {
            m_particleSystem = particleSystem;
            m_timeBetweenParticles = 1f / particlesPerSecond;
        }

        public void Update(GameTime gameTime, FlameParticle oldParticle, ref FlameParticle currentParticle)
        {
            float timeElapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // A zero elapsed time is skipped, since it would divide by zero in the lerp.
            if (timeElapsed > 0)
            {
                float timeLeftOver = currentParticle.Dt + timeElapsed;
                float timePassed = -currentParticle.Dt;
                while (timeLeftOver > m_timeBetweenParticles)
                {
                    timePassed += m_timeBetweenParticles;
                    timeLeftOver -= m_timeBetweenParticles;

                    float lerp = timePassed / timeElapsed;
                    Vector2 p = Vector2.Lerp(oldParticle.Position, currentParticle.Position, lerp);
                    m_particleSystem.AddParticle(new Vector3(p.X, p.Y, 0), Vector3.Zero);
                }


                currentParticle.Dt = timeLeftOver;
            }
        }
    }
}
