/*
 * A Moveable steered freely on both axes that ignores ground drag. Gravity acts only when
 * IsBalistic is set, so non-ballistic flyers keep their velocity until steered or hit.
 */
using Microsoft.Xna.Framework;

namespace JumpNFight.Simulation
{
    internal class FlyingMoveable : Moveable
    {
        /// <summary>
        /// Set to true to make gravity apply in UpdateVelocity. When false, velocity changes only
        /// through Move, Push or collisions.
        /// </summary>
        public bool IsBalistic;


        public FlyingMoveable(int ownerID) : base(ownerID) { }

        public override void Move(Vector2 direction)
        {
            // Unlike the base class, the input is added unscaled and is capped on both axes, not
            // just X.
            this.Velocity.X += direction.X;
            this.Velocity.X = MathHelper.Clamp(this.Velocity.X, -this.MaxSpeed, this.MaxSpeed);

            this.Velocity.Y += direction.Y;
            this.Velocity.Y = MathHelper.Clamp(this.Velocity.Y, -this.MaxSpeed, this.MaxSpeed);
        }

        public override void UpdateVelocity(float dt)
        {
            if (IsBalistic)
            {
                this.Velocity.X += dt * this.Mass * World.Gravity.X;
                this.Velocity.Y += dt * this.Mass * World.Gravity.Y;
            }
        }
    }
}
