/*
 * Base for weapons whose bullets are particles. Initialize loads the settings and particle systems
 * and sets ParticleUpdateHandler as the bullet system's update callback, so every bullet step is
 * traced from its old position to its new one through World.Intersect using the weapon's radius. A
 * hit goes to Hit, which spawns impact particles on a tile or posts hit events to the target and
 * the shooter. Fire adds BulletCount bullets carrying the owner id, plays the fire cue and ejects
 * shells. Subclasses set names, counts and world shaking through the overridable properties.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XDL.Framework.Messaging;
using XDL.Framework.Weapons;
using Microsoft.Xna.Framework.Content;

using XDL.Framework;
using JumpNFight.Simulation;
using XDL.Framework.Particles;


namespace JumpNFight.Weapons
{
    abstract class BulletWeaponSystemBase : GameComponent, IWeapon
    {
        protected static readonly Random Rnd = new Random();
        AudioManager m_audio;

        ParticleSystem m_bulletPS;
        ParticleSystem m_impactPS;
        ParticleSystem m_shellPS;

        World m_world;

        protected abstract string BulletPSName
        {
            get;
        }

        protected abstract string WeaponName
        {
            get;
        }

        protected World World
        {
            get { return m_world; }
        }
        protected AudioManager Audio
        {
            get { return m_audio; }
        }

        public BulletWeaponSystemBase(Game game)
            : base(game)
        {
        }

        protected virtual int ShellCount
        {
            get { return 0; }
        }
        protected virtual int TrailCount
        {
            get { return 0; }
        }
        protected virtual ParticleSystem TrailParticleSystem
        {
            get { return null; }
        }
        protected virtual int BulletCount
        {
            get { return 1; }
        }
        protected virtual bool ShakeWorldOnHit
        {
            get { return false; }
        }
        protected virtual bool ShakeWorldOnFire
        {
            get { return false; }
        }

        public override void Initialize()
        {
            // Settings come through the game's content manager, and Settings.Name then names the
            // cues and the shell particle system.
            Settings = Game.Content.Load<WeaponSettings>(WeaponName);

            m_bulletPS = GameServices.GetService<ParticleSystem>(BulletPSName);
            m_audio = GameServices.GetService<AudioManager>();
            m_impactPS = GameServices.GetService<ParticleSystem>("Particles/BulletImpact");

            // From here on, every update of a bullet particle runs through ParticleUpdateHandler.
            m_bulletPS.OnParticleUpdate = ParticleUpdateHandler;

            if (ShellCount > 0)
            {
                // The system name is "Particles/" plus Settings.Name plus "Shell", fetched only
                // when ShellCount > 0; otherwise m_shellPS stays null and Fire's shell loop does
                // no passes.
                m_shellPS = GameServices.GetService<ParticleSystem>("Particles/" + Settings.Name + "Shell");
            }
            m_world = GameServices.GetService<World>();
        }

        public WeaponSettings Settings
        {
            get;
            private set;
        }

        public void Fire(int ownerID, Vector3 position, Vector3 direction)
        {
            for (int i = 0; i < BulletCount; i++)
            {
                // The owner id given here comes back as the particle's Tag in the update handler
                // and identifies the shooter.
                m_bulletPS.AddParticle(ownerID, position, direction);
            }
            if (ShakeWorldOnFire)
                m_world.Shake();
            m_audio.PlayCue(Settings.Name + "/Fire");

            for (int i = 0; i < ShellCount; i++)
            {
                // Shells start 16 units behind the muzzle along the firing X direction and move in
                // -Y.
                m_shellPS.AddParticle(new Vector3(position.X - (direction.X*16f), position.Y, 0f), new Vector3(0f, -1f, 0f));
            }
        }

        private bool ParticleUpdateHandler(GameTime gameTime, ParticleVertex oldParticle, ref ParticleVertex particle)
        {
            // Movement since the last update; its length is how far the intersection test sweeps.
            Vector3 step = particle.Position - oldParticle.Position;
            Vector3 normalizedDirection = Vector3.Normalize(step);

            for (int i = 0; i < TrailCount; i++)
            {
                // Trail particles fall at fractions i / TrailCount of the step: with 3 they sit at
                // 0, 1/3 and 2/3, never at the new position, and they have no velocity.
                TrailParticleSystem.AddParticle(Vector3.Lerp(oldParticle.Position, particle.Position, (float)i / TrailCount), Vector3.Zero);
            }
            

            float distance = step.Length();
            // Settings.Radius widens the sweep, so a bullet can hit things slightly off its line.
            Intersection? intersection = m_world.Intersect(oldParticle.Position, normalizedDirection, distance, Settings.Radius);

            if (intersection != null)
            {
                    return Hit(intersection.Value, (int)oldParticle.Tag, ref particle, oldParticle.Position, normalizedDirection, distance);
            }

            // True when nothing was hit; otherwise whatever Hit returns decides the bullet's fate.
            return true;
        }

        protected virtual bool Hit(Intersection intersection, int tag, ref ParticleVertex particle, Vector3 position, Vector3 normalizedDirection, float distance)
        {
            if (intersection.IsTile)
            {
                // Rnd.Next(1, 3) is drawn again on each test, so the first pass always runs and a
                // second only if that draw gives 2: one or two impact particles.
                for (int j = 0; j < Rnd.Next(1, 3); j++)
                {
                    // Impact particles are pushed back against the bullet's horizontal travel at
                    // 100 times its X direction.
                    m_impactPS.AddParticle(position, new Vector3(-100 * normalizedDirection.X, 0f, 0f));
                }
            }
            else
            {
                // The tag holds the owner id stored by Fire.
                int owner = tag;
                // A hit event tells the target it was hit; a register-hit event goes back to the
                // shooter.
                GameServices.EventDispatcher.PostEvent(intersection.TargetID, EntityBase.HitEvent, new WeaponHitEventArgs(owner, Settings));
                GameServices.EventDispatcher.PostEvent(owner, Player.RegisterHitEvent, null);
            }

            if (ShakeWorldOnHit)
                m_world.Shake();

            // False after any hit, tile or target; BFGWeaponSystem overrides this to return true.
            return false;
        }
    }
}
