/*
 * Weapon system for the disc gun, whose projectiles fly level at 700 units per second times the
 * aim's X component. For each projectile, the Intersect override posts disc hit events to live
 * enemies and players it overlaps. EntityBase turns a lethal disc hit into a kill and a slice. The
 * impact particle system is fetched in Initialize after the base setup.
 */
using XDL.Framework;
using XDL.Framework.Particles;
using JumpNFight.Simulation;
using Microsoft.Xna.Framework;

namespace JumpNFight.Weapons
{
    class DiscGunWeaponSystem : BalisticWeaponSystemBase
    {
        public const int HitEvent = 8001;

        public DiscGunWeaponSystem(Game game)
            : base(game)
        {
        }

        private ParticleSystem m_impactPS;
        protected override string WeaponName
        {
            get
            {
                return "Weapons/DiscGun";
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            m_impactPS = GameServices.GetService<ParticleSystem>("Particles/DiscGunImpact");
        }

        /// <summary>
        /// Sends a disc hit to every live enemy and player the disc overlaps. Only enemy hits
        /// credit the owner with a register-hit event.
        /// </summary>
        protected override bool Intersect(BalisticWeaponBase weapon)
        {
            // Each NPC is cast to BadGuy, so any other type in World.NPCs would throw
            // InvalidCastException.
            foreach (BadGuy b in World.NPCs)
            {
                if (b.IsAlive && b.Moveable.Intersects(weapon.Moveable))
                {
                    int owner = weapon.OwnerID;
                    GameServices.EventDispatcher.PostEvent(b.ID, HitEvent, new DiscHitEventArgs(owner, Settings, weapon.Moveable.Position, b.Moveable.Position));
                    GameServices.EventDispatcher.PostEvent(owner, Player.RegisterHitEvent, null);
                }
            }
            foreach (Player p in World.Players)
            {
                if (p.IsAlive && p.Moveable.Intersects(weapon.Moveable))
                {
                    int owner = weapon.OwnerID;
                    GameServices.EventDispatcher.PostEvent(p.ID, HitEvent, new DiscHitEventArgs(owner, Settings, weapon.Moveable.Position, p.Moveable.Position));
                }
            }
            // Reports false whether or not anything was hit.
            return false;
        }

        protected override BalisticWeaponBase CreateWeapon(int ownerID, Vector3 position, Vector3 direction)
        {
            // Vertical speed is zero; an aim of (1, 0, 0) gives a velocity of (700, 0).
            return new Disc(World, ownerID, new Vector2(position.X, position.Y), new Vector2(700 * direction.X, 0));
        }
    }
}
