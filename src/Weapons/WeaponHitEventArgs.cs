/*
 * Event payloads for weapon hits, carrying the shooter's id and weapon settings, with a flame
 * variant that adds a position.
 */
using System;
using XDL.Framework.Weapons;
using Microsoft.Xna.Framework;

namespace JumpNFight.Weapons
{
    class WeaponHitEventArgs : EventArgs
    {
        public int OwnerID { get; private set; }
        public WeaponSettings Weapon { get; private set; }

        public bool IsFireDamage
        {
            // Derived from the settings, so Weapon must not be null when this is read.
            get { return Weapon.DamageType == DamageType.Fire; }
        }
        /// <summary>
        /// The only property the constructor leaves unset; senders set it after construction.
        /// </summary>
        public Vector2 Velocity { get; set; }

        public WeaponHitEventArgs(int ownerId, WeaponSettings weapon)
        {
            OwnerID = ownerId;
            Weapon = weapon;
        }
    }

    class FlameWeaponHitEventArgs : WeaponHitEventArgs
    {
        public Vector2 Position { get; private set; }

        public FlameWeaponHitEventArgs(int ownerId, WeaponSettings weapon, Vector2 position)
            : base(ownerId, weapon)
        {
            Position = position;
        }
    }
}
