/*
 * A bullet weapon with shotgun settings: BulletCount is 10 and ShellCount is 2, and its particle
 * and weapon strings are supplied here. Hit runs the base hit handling and then returns true or
 * false with even odds. The base class decides what that flag controls.
 */
using Microsoft.Xna.Framework;
using XDL.Framework.Particles;
using JumpNFight.Simulation;
using XDL.Framework;
using XDL.Framework.Weapons;

namespace JumpNFight.Weapons
{
    class ShotgunWeaponSystem : BulletWeaponSystemBase
    {
        public ShotgunWeaponSystem(Game game) :
            base(game)
        {
        }

        protected override string BulletPSName
        {
            get { return "Particles/ShotgunBullet"; }
        }

        protected override string WeaponName
        {
            get { return "Weapons/Shotgun"; }
        }

        protected override int BulletCount
        {
            get
            {
                return 10;
            }
        }

        protected override int ShellCount
        {
            get { return 2; }
        }

        protected override bool Hit(Intersection intersection, int tag, ref ParticleVertex particle, Vector3 position, Vector3 normalizedDirection, float distance)
        {
            base.Hit(intersection, tag, ref particle, position, normalizedDirection, distance);
            // Rnd.Next(2) yields 0 or 1, so the result is true about half the time.
            return Rnd.Next(2) == 0;
        }

    }
}
