/*
 * A bullet weapon using the machine-gun settings and bullet particles that ejects one shell per
 * shot; it keeps the base defaults of one bullet per Fire, no trail and no shaking.
 */
using Microsoft.Xna.Framework;
using XDL.Framework.Messaging;
using XDL.Framework.Weapons;
using XDL.Framework;

namespace JumpNFight.Weapons
{
    class MachineGunWeaponSystem : BulletWeaponSystemBase
    {
        public MachineGunWeaponSystem(Game game)
            : base(game)
        {

        }

        protected override string BulletPSName
        {
            get { return "Particles/MachineGunBullet"; }
        }

        protected override string WeaponName
        {
            get { return "Weapons/MachineGun"; }
        }

        protected override int ShellCount
        {
            get { return 1; }
        }
    }
}
