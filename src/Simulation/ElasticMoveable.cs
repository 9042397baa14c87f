/*
 * A Moveable that bounces on collisions instead of stopping: floor and ceiling hits flip and scale
 * vertical speed by Elasticity, and wall hits flip horizontal speed.
 */
using Microsoft.Xna.Framework;

namespace JumpNFight.Simulation
{
    internal class ElasticMoveable : Moveable
    {
        // Properties
        // ----------

        public float Elasticity { get; set; }


        // Interface
        // ---------

        public ElasticMoveable(int id) : base(id)
        {
            Elasticity = 1f;
        }


        public override void HitCeiling()
        {
            // With Elasticity 0.5, a vertical speed of 100 becomes -50. The default of 1 keeps the
            // full speed.
            Velocity.Y = -Elasticity * Velocity.Y;
        }

        public override void HitWall()
        {
            // Wall bounces ignore Elasticity and keep the full horizontal speed.
            Velocity.X = -Velocity.X;
        }

        public override void HitFloor()
        {
            Velocity.Y = -Elasticity * Velocity.Y;
        }
    }
}
