/*
 * Handles the piece cut off an entity. Slice sprays a row of impact particles along the cut,
 * throws the entity upward with a small random sideways push, and sends this piece upward the
 * opposite horizontal way. Update then moves the piece under gravity scaled by the entity's mass,
 * only while IsSliced holds, which Reset clears.
 */
using System;
using Microsoft.Xna.Framework;

using XDL.Framework;
using XDL.Framework.Particles;

namespace JumpNFight.Simulation
{
    class Sliceable
    {
        protected static Random Rnd = new Random();

        EntityBase m_entity;

        ParticleSystem m_slicePS;

        public Vector2 Position;
        public Vector2 Velocity;

        public float X { get { return Position.X; } }
        public float Y { get { return Position.Y; } }

        public float VX { get { return Velocity.X; } }
        public float VY { get { return Velocity.Y; } }

        public int SliceHeight { get; private set; }

        public bool IsSliced { get; private set; }

        public Sliceable(EntityBase entity)
        {
            m_entity = entity;
            m_slicePS = GameServices.GetService<ParticleSystem>("Particles/DiscGunImpact");
        }

        public void Update(GameTime gameTime)
        {
            if (!IsSliced)
                return;

            float dTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Gravity is scaled by the entity's mass, and the velocity is updated before the
            // position, so each step moves with the new velocity.
            Velocity.X += dTime * m_entity.Moveable.Mass * World.Gravity.X;
            Velocity.Y += dTime * m_entity.Moveable.Mass * World.Gravity.Y;

            Position.X += dTime * Velocity.X;
            Position.Y += dTime * Velocity.Y;
        }

        public void Slice(int sliceHeight)
        {

            for (int i = 0; i < m_entity.Moveable.Width; i++)
            {
                // One particle per unit of the entity's width, on the line sliceHeight away from Y
                // + Height / 2, each aimed against the way the entity is running.
                m_slicePS.AddParticle(new Vector3(m_entity.Moveable.X - m_entity.Moveable.Width/2 + i, m_entity.Moveable.Y + m_entity.Moveable.Height / 2 - sliceHeight, 0f),
                                      new Vector3(m_entity.IsRunningRight ? -1 : 1, 0f, 0f));

            }
            IsSliced = true;

            SliceHeight = sliceHeight;

            // Rnd.Next(-32, 32) gives -32 to 31 sideways, and the negated Rnd.Next(400, 450) gives
            // an upward speed of 400 to 449.
            m_entity.Moveable.Velocity = new Vector2(Rnd.Next(-32, 32), -Rnd.Next(400, 450));

            // The piece's sideways speed mirrors the jitter just given to the entity, so the two
            // halves fly apart.
            Velocity = new Vector2(-m_entity.Moveable.VX, -Rnd.Next(400, 450));

            // Taken after the entity's velocity is changed; Vector2 is a struct, so the piece
            // keeps its own copy.
            Position = m_entity.Moveable.Position;
        }

        public void Reset()
        {
            IsSliced = false;
        }
    }
}
