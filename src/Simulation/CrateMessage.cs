/*
 * A floating text message that rises from where a crate was hit and expires after
 * Configuration.CrateMessageLifetime seconds. The constructor records the spawn time. Each Update
 * first checks the message's age: once it is past the lifetime, the message goes inactive and
 * stops moving.
 */
using Microsoft.Xna.Framework;

namespace JumpNFight.Simulation
{
    class CrateMessage
    {
        float m_spawnTime;
        public Vector2 Position;
        public string Message { get; private set; }
        public bool IsActive { get; private set; }

        Vector2 m_velocity = Configuration.CrateMessageVelocity;

        public CrateMessage(GameTime gameTime, Vector2 position, string msg)
        {
            IsActive = true;
            Position = position;
            Message = msg;
            m_spawnTime = (float)gameTime.TotalGameTime.TotalSeconds;
        }
        
        public void Update(GameTime gameTime)
        {
            float currentTimeSeconds = (float)gameTime.TotalGameTime.TotalSeconds;

            if (currentTimeSeconds - m_spawnTime > Configuration.CrateMessageLifetime)
            {
                IsActive = false;
                return;
            }

            float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Adds a constant -10 per second squared to the Y velocity. Starting from (0,-50), the
            // velocity is about (0,-60) after one second, and the position follows by simple Euler
            // integration.
            m_velocity += elapsedSeconds * new Vector2(0, -10);
            Position += elapsedSeconds * m_velocity;
        }
    }
}
