/*
 * A bullet weapon that uses the BFG settings and bullet particles and lays three trail particles
 * along each step of every bullet. Its hits still spawn impacts and post hit events through the
 * base class, but they don't end the bullet.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using XDL.Framework.Messaging;
using XDL.Framework.Particles;
using XDL.Framework.Weapons;

using XDL.Framework;
using JumpNFight.Simulation;

namespace JumpNFight.Weapons
{
    class BFGWeaponSystem : BulletWeaponSystemBase
    {
        ParticleSystem m_trailPS;

        public BFGWeaponSystem(Game game)
            : base(game)
        {

        }

        public override void Initialize()
        {
            // Fetched in Initialize, so TrailParticleSystem stays null until then, and bullet
            // updates, which add trail particles, need this to have run.
            m_trailPS = GameServices.GetService<ParticleSystem>("Particles/BFGTrail");
            base.Initialize();
        }

        protected override string BulletPSName
        {
            get { return "Particles/BFGBullet"; }
        }

        protected override string WeaponName
        {
            get { return "Weapons/BFG"; }
        }

        protected override int TrailCount
        {
            get { return 3; }
        }

        protected override ParticleSystem TrailParticleSystem
        {
            get { return m_trailPS; }
        }
        

        protected override bool Hit(Intersection intersection, int tag, ref ParticleVertex particle, Vector3 position, Vector3 normalizedDirection, float distance)
        {
            // The base call handles the impact particles or hit events, but returning true, the
            // same value the update handler gives when nothing is hit, keeps the bullet going
            // where the base would return false.
            base.Hit(intersection, tag, ref particle, position, normalizedDirection, distance);
                return true;
        }
    }
}
