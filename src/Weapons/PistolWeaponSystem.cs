/*
 * Gives the inherited bullet weapon system the pistol's BulletPSName and WeaponName strings; all
 * firing logic is inherited.
 */
using Microsoft.Xna.Framework;

namespace JumpNFight.Weapons
{
    class PistolWeaponSystem : BulletWeaponSystemBase
    {
        public PistolWeaponSystem(Game game) :
            base(game)
        {
        }

        protected override string BulletPSName
        {
            get { return "Particles/PistolBullet"; }
        }

        protected override string WeaponName
        {
            get { return "Weapons/Pistol"; }
        }
    }
}
