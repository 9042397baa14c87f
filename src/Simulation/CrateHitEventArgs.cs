/*
 * Carries the weapon from a crate hit; Player.ProcessEvent reads it to replace the player's
 * weapon.
 */
using System;
using XDL.Framework.Weapons;

namespace JumpNFight.Simulation
{
    class CrateHitEventArgs : EventArgs
    {
        public IWeapon Weapon { get; private set; }

        public CrateHitEventArgs(IWeapon weapon)
        {
            Weapon = weapon;
        }
    }
}
