/*
 * Gives the inherited bullet weapon system the gun's BulletPSName and WeaponName strings; all
 * firing logic is inherited.
 */
using Microsoft.Xna.Framework;

namespace JumpNFight.Weapons
{
    class GunWeaponSystem : BulletWeaponSystemBase
    {
        public GunWeaponSystem(Game game) :
            base(game)
        {
        }

        protected override string BulletPSName
        {
            get { return "Particles/LargeBullet"; }
        }

        protected override string WeaponName
        {
            get { return "Weapons/Gun"; }
        }


    }
}
