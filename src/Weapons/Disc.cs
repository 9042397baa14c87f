using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XDL.Framework;
using XDL.Framework.Weapons;
using JumpNFight.Simulation;


namespace JumpNFight.Weapons
{
    class Disc : BalisticWeaponBase
    {
        public override Moveable Moveable { get { return m_moveable; } }

        public Disc(World world, int playerId, Vector2 position, Vector2 velocity)
            : base(world, playerId, position, velocity)
        {
            Lifetime = Configuration.DiscLifetime;
            // With elasticity 1 the disc bounces back at full speed, and with mass 0 gravity
            // does not pull it.
            m_moveable = new ElasticMoveable(GetNextID()) { Elasticity = 1.0f };
            m_moveable.Width = 16;
            m_moveable.Height = 2;
            m_moveable.GroundDrag = 10;
            m_moveable.Position = position;
            m_moveable.Velocity = velocity;
            m_moveable.Mass = 0;
            m_moveable.MaxSpeed = 700;
            m_moveable.TileX = World.WorldToMapUnit(Moveable.X);
            m_moveable.TileY = World.WorldToMapUnit(Moveable.Y);
        }

        public override bool ProcessEvent(GameTime gameTime, int msgId, EventArgs e)
        {
            switch (msgId)
            {
                // The four tile hits count as wall hits. On the second hit the disc is killed and
                // the message is consumed.
                case World.HitLeftTileEvent:
                case World.HitRightTileEvent:
                case World.HitTopTileEvent:
                case World.HitBottomTileEvent:
                    m_hitWallCount++;
                    break;
            }

            if (m_hitWallCount > 1)
            {
                Kill();
                return true;
            }
            return base.ProcessEvent(gameTime, msgId, e);
        }

        int m_hitWallCount = 0;
        Moveable m_moveable;
    }
}
