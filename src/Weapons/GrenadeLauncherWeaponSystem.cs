/*
 * Weapon system for the grenade launcher. Grenades leave with a velocity of 250 times the aim's X
 * component across and -300 vertically. Both the Kill and Hit overrides set off a blast at the
 * grenade's position before the base handling runs. A blast adds a blast particle, plays the
 * settings' blast cue, and posts a weapon hit with a push velocity to every live NPC within 150
 * units. Players are not affected by blasts.
 */
using System;
using XDL.Framework;
using XDL.Framework.Particles;
using JumpNFight.Simulation;
using Microsoft.Xna.Framework;

namespace JumpNFight.Weapons
{
    class GrenadeLauncherWeaponSystem : BalisticWeaponSystemBase
    {
        private ParticleSystem m_blastPS;
        public GrenadeLauncherWeaponSystem(Game game)
            : base(game)
        {
        }

        protected override string WeaponName
        {
            get
            {
                return "Weapons/GrenadeLauncher";
            }
        }

        protected override bool ShakeWorld
        {
            get
            {
                return true;
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            m_blastPS = GameServices.GetService<ParticleSystem>("Particles/MediumBlast");
        }

        /// <summary>
        /// Rejection sampling: it returns a point inside the unit circle, so its length is below 1
        /// and the resulting push is below 600.
        /// </summary>
        private static Vector2 RandomUnitVector()
        {
            Vector2 result = Vector2.Zero;
            do
            {
                result = new Vector2((float)(Rnd.NextDouble() * 2) - 1, (float)(Rnd.NextDouble() * 2) - 1);

            } while (result.LengthSquared() >= 1);

            return result;
        }

        protected void Blast(int ownerId, Vector2 position)
        {
            m_blastPS.AddParticle(new Vector3(position.X, position.Y, 0), Vector3.Zero);
            Audio.PlayCue(Settings.Name + "/Blast");
            foreach (BadGuy b in World.NPCs)
            {
                if (b.IsAlive)
                {
                    Vector2 d = b.Moveable.Position - position;
                    float distSq = d.LengthSquared();
                    // 22500 is 150 squared. An enemy offset by (60, 80) has distSq 10000 and is
                    // pushed with 500 * (0.6, 0.8) = (300, 400), while one at (90, 120) sits
                    // exactly at 22500 and is missed.
                    if (distSq < 22500)
                    {
                        Vector2 vel = Vector2.Zero;
                        // Normalizing a zero offset would give NaN, so an enemy at the blast
                        // centre gets a random direction instead.
                        if (distSq < 1)
                        {
                            vel = 600f * RandomUnitVector();
                        }
                        else
                        {
                            vel = 500f * Vector2.Normalize(d);
                        }
                        GameServices.EventDispatcher.PostEvent(b.ID, EntityBase.HitEvent, new WeaponHitEventArgs(ownerId, Settings){Velocity = vel});
                        // One register-hit event goes to the owner for each enemy caught in the blast.
                        GameServices.EventDispatcher.PostEvent(ownerId, Player.RegisterHitEvent, null);
                    }
                }
            }
        }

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
            return new Grenade(World, ownerID, new Vector2(position.X, position.Y), new Vector2(250 * direction.X, -300));
        }
    }
}
