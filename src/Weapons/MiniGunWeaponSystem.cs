/*
 * Configures the shared bullet weapon base as a minigun: it fires one shell per shot, uses the
 * minigun bullet particles and weapon assets, and requests a world shake on each shot.
 */
using Microsoft.Xna.Framework;

namespace JumpNFight.Weapons
{
    internal class MiniGunWeaponSystem : BulletWeaponSystemBase
    {
        public MiniGunWeaponSystem(Game game)
            : base(game)
        {
        }

        protected override string BulletPSName { get { return "Particles/MiniGunBullet"; } }
        protected override string WeaponName { get { return "Weapons/MiniGun"; } }
        protected override int ShellCount { get { return 1; } }
        protected override bool ShakeWorldOnFire { get { return true; } }
    }
}
