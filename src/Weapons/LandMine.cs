/*
 * A land-mine projectile with its own 16x16 Moveable: mass 80, max speed 450 and no ground drag,
 * starting from the given position and velocity. Its tile coordinates are seeded from that
 * position. Its lifetime comes from Configuration.LandMineLifetime. IsActive reports false until
 * the timer, ticked each Update before the base update, first signals after
 * Configuration.LandMineTimer. From then on it stays true, since nothing shown clears it.
 */
using System;
using JumpNFight.Simulation;
using Microsoft.Xna.Framework;
using XDL.Framework;

namespace JumpNFight.Weapons
{
    class LandMine: BalisticWeaponBase
    {
        Moveable m_moveable;

        Timer m_timer = new Timer(Configuration.LandMineTimer, true);

        private bool m_isActive; 

        public override Moveable Moveable
        {
            get { return m_moveable; }
        }

        public override bool IsActive
        {
            get { return m_isActive; }
        }

        public LandMine(World world, int playerId, Vector2 position, Vector2 velocity) :
            base(world, playerId, position, velocity)
        {
            Lifetime = Configuration.LandMineLifetime;
            m_moveable = new Moveable(GetNextID());
            m_moveable.Width = 16;
            m_moveable.Height = 16;
            m_moveable.GroundDrag = 0;
            m_moveable.Position = position;
            m_moveable.Velocity = velocity;
            m_moveable.Mass = 80;
            m_moveable.MaxSpeed = 450;

            // Converts the start position to map cells so the Moveable begins with the tile it
            // actually occupies.
            m_moveable.TileX = World.WorldToMapUnit(Moveable.Position.X);
            m_moveable.TileY = World.WorldToMapUnit(Moveable.Position.Y);
        }

        public override void Update(GameTime gameTime)
        {
            m_timer.Update(gameTime);
            if (m_timer.IsSignaled)
            {
                m_isActive = true;
            }
            base.Update(gameTime);
        }
    }
}
