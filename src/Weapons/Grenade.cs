/*
 * Bouncing projectile created by the grenade launcher: an elastic 16 by 16 body with elasticity
 * 0.8, ground drag, and a lifetime taken from Configuration.
 */
using JumpNFight.Simulation;
using Microsoft.Xna.Framework;
using XDL.Framework;

namespace JumpNFight.Weapons
{
    class Grenade : BalisticWeaponBase
    {
        private Moveable m_moveable;
        public override Moveable Moveable { get { return m_moveable; } }

        public Grenade(World world, int playerId, Vector2 position, Vector2 velocity)
            : base(world, playerId, position, velocity)
        {
            Lifetime = Configuration.GrenadeLifetime;
            m_moveable = new ElasticMoveable(GetNextID())  {Elasticity = 0.8f};
            m_moveable.Width = 16;
            m_moveable.Height = 16;
            m_moveable.GroundDrag = 10;
            m_moveable.Position = position;
            m_moveable.Velocity = velocity;
            m_moveable.Mass = 80;
            m_moveable.MaxSpeed = 450;
            // Uses the World set by the base constructor, which runs before this body.
            m_moveable.TileX = World.WorldToMapUnit(Moveable.Position.X);
            m_moveable.TileY = World.WorldToMapUnit(Moveable.Position.Y);
        }
    }
}
