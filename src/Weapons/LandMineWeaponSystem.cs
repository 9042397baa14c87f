/*
 * Implements land mines as a ballistic weapon. The base class owns the mine projectiles, and when
 * a mine is killed or hits something, it blasts at the mine's position before base handling. The
 * blast spawns a particle, plays a cue and posts hit events carrying knockback velocities to
 * nearby living NPCs. The world shakes for this weapon.
 */
using System;
using Microsoft.Xna.Framework;
using XDL.Framework.Collections;
using JumpNFight.Simulation;
using XDL.Framework.Weapons;
using XDL.Framework;
using XDL.Framework.Particles;

namespace JumpNFight.Weapons
{
    class LandMineWeaponSystem : BalisticWeaponSystemBase
    {
        ParticleSystem m_blastPS;

        public LandMineWeaponSystem(Game game)
            : base(game)
        {
        }

        /// <summary>
        /// Content path the base class uses for this weapon's settings.
        /// </summary>
        protected override string WeaponName
        {
            get { return "Weapons/LandMine"; }
        }

        protected override bool ShakeWorld
        {
            get { return true; }
        }

        public override void Initialize()
        {
            base.Initialize();

            m_blastPS = GameServices.GetService<ParticleSystem>("Particles/MediumBlast");
        }

        /// <summary>
        /// Samples in the square from -1 to 1 and retries until the point lies strictly inside the
        /// unit circle, so the result has length below 1 and is not normalized.
        /// </summary>
        private static Vector2 RandomUnitVector()
        {
            Vector2 direction = Vector2.Zero;

            do
            {
                direction = new Vector2(
                    (float)(Rnd.NextDouble() * 2.0) - 1.0f,
                    (float)(Rnd.NextDouble() * 2.0) - 1.0f);
            }
            while (direction.LengthSquared() >= 1.0f);

            return direction;
        }

        /// <summary>
        /// Posts a hit to every living NPC within 150 units and a register-hit event to the owner once
        /// per NPC hit.
        /// </summary>
        protected void Blast(int ownerId, Vector2 position)
        {
            m_blastPS.AddParticle(new Vector3(position.X, position.Y, 0), Vector3.Zero);
            Audio.PlayCue(Settings.Name + "/Blast");

            foreach (BadGuy badGuy in World.NPCs)
            {
                if (badGuy.IsAlive)
                {
                    Vector2 delta = badGuy.Moveable.Position - position;
                    float distanceSq = delta.LengthSquared();

                    // The radius is 150 units, compared squared (22500) to avoid a square root.
                    if (distanceSq < 150.0f * 150.0f)
                    {
                        Vector2 velocity = Vector2.Zero;

                        // Inside one unit the direction away from the blast is unreliable, so a
                        // random direction scaled by 600 is used instead. Otherwise the knockback
                        // is 500 directly away from the blast: an NPC offset by (100,0) gets
                        // velocity (500,0).
                        if (distanceSq < 1)
                            velocity = 600.0f * RandomUnitVector();
                        else
                            velocity = 500.0f * Vector2.Normalize(delta);
                        
                        GameServices.EventDispatcher.PostEvent(badGuy.ID, EntityBase.HitEvent, new WeaponHitEventArgs(ownerId, Settings) { Velocity = velocity });
                        GameServices.EventDispatcher.PostEvent(ownerId, Player.RegisterHitEvent, null);
                    }
                }
            }
        }

        /// <summary>
        /// Both a killed and a hitting mine blast before the base handling.
        /// </summary>
        protected override void Kill(BalisticWeaponBase weapon)
        {
            Blast(weapon.OwnerID, weapon.Moveable.Position);
            base.Kill(weapon);
        }

        protected override void Hit(BalisticWeaponBase weapon)
        {
            Blast(weapon.OwnerID, weapon.Moveable.Position);
            base.Hit(weapon);
        }

        protected override BalisticWeaponBase CreateWeapon(int ownerID, Vector3 position, Vector3 direction)
        {
            // The mine is placed 16 units left of the firing position with zero velocity; the
            // direction argument is not used.
            return new LandMine(World, ownerID, new Vector2(position.X - 16, position.Y), Vector2.Zero);
        }
    }
}
