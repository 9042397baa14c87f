/*
 * A box-shaped body with position and velocity, stepped by the world. UpdateVelocity applies
 * ground drag or gravity plus vertical drag, and UpdatePosition integrates and refreshes the tile
 * indices and bounding box. Teleport moves the body directly and refreshes the same values. The
 * Intersects overloads test against the stored box, so they see the state from the last of those
 * two calls. The virtual Hit methods react to collisions, and Reset clears the state.
 */
using System;
using Microsoft.Xna.Framework;

namespace JumpNFight.Simulation
{
    internal class Moveable
    {
        // Constants
        // ---------

        public float GroundDrag = 5.0f;
        public float Mass = 1f;       // Mass is a simple factor for constant force (such as gravity)
        public float MaxSpeed = 150f; // Max run velocity

        // bounding rect is centered on the position
        public int Width = 32;
        public int Height = 32;


        // Properties
        // ----------

        public Vector2 Position;
        public Vector2 Velocity;
        public float Drag;
        public bool TouchingGround;

        public int OwnerID { get; private set; }

        public int TileX;
        public int TileY;
        public float X { get { return Position.X; } }
        public float Y { get { return Position.Y; } }
        public float VX { get { return Velocity.X; } }
        public float VY { get { return Velocity.Y; } }

        /// <summary>
        /// Kept in pixel space and centred on Position. Only Teleport and UpdatePosition refresh
        /// it, and Reset leaves it as it was.
        /// </summary>
        BoundingBox m_bbox = new BoundingBox();


        // Interface
        // ---------

        public Moveable(int ownerID)
        {
            OwnerID = ownerID;
        }


        public virtual void Move(Vector2 direction)
        {
            // Each call adds a quarter of MaxSpeed scaled by the input. At the default 150, a full
            // input adds 37.5, so four calls reach the cap.
            Velocity.X += (MaxSpeed * 0.25f) * direction.X;

            if (Velocity.X > MaxSpeed)
            {
                Velocity.X = MaxSpeed;
            }

            if (Velocity.X < -MaxSpeed)
            {
                Velocity.X = -MaxSpeed;
            }
        }

        public void Push(float force)
        {
            Velocity.X += force;

            if (Velocity.X > MaxSpeed)
            {
                Velocity.X = MaxSpeed;
            }

            if (Velocity.X < -MaxSpeed)
            {
                Velocity.X = -MaxSpeed;
            }
        }

        public void Push(Vector2 force)
        {
            // Unlike the float overload, this one also caps vertical speed.
            Velocity.X = MathHelper.Clamp(Velocity.X + force.X, -MaxSpeed, MaxSpeed);
            Velocity.Y = MathHelper.Clamp(Velocity.Y + force.Y, -MaxSpeed, MaxSpeed);
        }


        public virtual void UpdateVelocity(float dt)
        {
            if (TouchingGround)
            {
                // Horizontal speed decays by dt times GroundDrag as a fraction. With dt 0.1 and
                // drag 5, half the speed is lost in one step.
                Velocity.X += -dt * GroundDrag * Velocity.X;
            }
            else
            {
                Velocity.X += dt * Mass * World.Gravity.X;
                Velocity.Y += dt * Mass * World.Gravity.Y;
            }

            // Drag applies to vertical speed in both branches. A negative Drag, as set by HitWall,
            // slows vertical motion.
            Velocity.Y += dt * Drag * Velocity.Y;
        }

        public void Teleport(Vector2 position)
        {
            Position = position;
            // Floor keeps tiles correct for negative coordinates, where a plain cast would round
            // toward zero.
            TileX = (int)Math.Floor(Position.X / World.UnitToPixel);
            TileY = (int)Math.Floor(Position.Y / World.UnitToPixel);

            // Width / 2 uses integer division, so an odd width of 33 gives 16 on each side. At
            // position (100,50), a 32 by 32 box spans (84,34) to (116,66).
            m_bbox.Min = new Vector3(
                Position.X - Width / 2,
                Position.Y - Height / 2,
                0
                );

            m_bbox.Max = new Vector3(
                Position.X + Width / 2,
                Position.Y + Height / 2,
                0
                );
        }

        public virtual void UpdatePosition(float dt)
        {
            Position.X += dt * Velocity.X;
            Position.Y += dt * Velocity.Y;

            // The tile and box refresh matches Teleport, so any collision code that reads TileX
            // and TileY sees the new position.
            TileX = (int)Math.Floor(Position.X / World.UnitToPixel);
            TileY = (int)Math.Floor(Position.Y / World.UnitToPixel);

            m_bbox.Min = new Vector3(
                Position.X - Width / 2,
                Position.Y - Height / 2,
                0
                );

            m_bbox.Max = new Vector3(
                Position.X + Width / 2,
                Position.Y + Height / 2,
                0
                );
        }

        public bool Intersects(Ray r, float length)
        {
            float? intersect;
            m_bbox.Intersects(ref r, out intersect);
            // A hit counts only if it lies between the ray origin and the given length along the
            // ray.
            return intersect.HasValue && intersect.Value >= 0 && intersect.Value <= length;
        }

        public bool Intersects(Capsule2d capsule)
        {
            return capsule.Intersects(m_bbox);
        }

        public bool Intersects(BoundingSphere bs)
        {
            return m_bbox.Intersects(bs);
        }

        public bool Intersects(Moveable other)
        {
            return m_bbox.Intersects(other.m_bbox);
        }

        public bool Intersects(BoundingBox otherBBox)
        {
            return m_bbox.Intersects(otherBBox);
        }

        public void Reset()
        {
            // Reset sets the tile indices to -1 and leaves the bounding box unchanged, so a
            // Teleport or UpdatePosition is needed before intersection tests.
            TileX = -1;
            TileY = -1;
            Position = Vector2.Zero;
            Velocity = Vector2.Zero;
            Drag = 0;
            TouchingGround = false;
        }

        public virtual void HitWall()
        {
            Velocity.X = 0f;

            // This sets Drag only when vertical speed is positive. Drag then stays at that value
            // until Reset sets it back to 0.
            if (Velocity.Y > 0)
            {
                Drag = -15f;
            }
        }

        public virtual void HitCeiling()
        {
            Velocity.Y = 0f;
        }

        public virtual void HitFloor()
        {
            Velocity.Y = 0f;
        }
    }
}
