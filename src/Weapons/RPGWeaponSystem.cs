/*
 * A bullet weapon whose impact is an area blast. Initialize fetches the smoke-trail and blast
 * particle systems that TrailParticleSystem and Hit use. On a hit, it spawns a blast particle,
 * shakes the world and plays the "<name>/Blast" cue. Each living NPC within 150 units of the
 * impact then gets a hit event carrying a knock-back force. A RegisterHitEvent also goes to the
 * shooter's ID for each such NPC, so catching three NPCs scores 150.
 */
using System;
using Microsoft.Xna.Framework;
using XDL.Framework.Particles;
using JumpNFight.Simulation;
using XDL.Framework;
using XDL.Framework.Weapons;

namespace JumpNFight.Weapons
{
    class RPGWeaponSystem : BulletWeaponSystemBase
    {
        ParticleSystem m_trailPS;
        ParticleSystem m_blastPS;

        public RPGWeaponSystem(Game game) :
            base(game)
        {
        }

        protected override string BulletPSName
        {
            get { return "Particles/RPGBullet"; }
        }

        protected override string WeaponName
        {
            get { return "Weapons/RPG"; }
        }

        public override void Initialize()
        {
            // Hit and TrailParticleSystem read these fields, so Initialize must run before either
            // is used.
            m_trailPS = GameServices.GetService<ParticleSystem>("Particles/SmallSmoke");
            m_blastPS = GameServices.GetService<ParticleSystem>("Particles/LargeBlast");
            base.Initialize();
        }

        protected override int TrailCount
        {
            get
            {
                return 3;
            }
        }

        protected override bool ShakeWorldOnHit
        {
            get
            {
                return true;
            }
        }

        protected override ParticleSystem TrailParticleSystem
        {
            get { return m_trailPS; }
        }

        /// <summary>
        /// Rejection sampling picks points in the square from -1 to 1 until one falls strictly
        /// inside the unit disk. The result's length is below 1, so the 600 scale gives a force of
        /// 0 to 600.
        /// </summary>
        static Vector2 RandomUnitVector()
        {
            Vector2 vector = Vector2.Zero;
            do
            {
                vector = new Vector2((float)Rnd.NextDouble() * 2f - 1f, (float)Rnd.NextDouble() * 2f - 1f);
            }
            while (vector.LengthSquared() >= 1f);
            return vector;
        }
        protected override bool Hit(Intersection intersection, int tag, ref ParticleVertex particle, Vector3 position, Vector3 normalizedDirection, float distance)
        {
            m_blastPS.AddParticle(position, Vector3.Zero);
            World.Shake();
            Audio.PlayCue(Settings.Name + "/Blast");


            Vector2 center = new Vector2(position.X, position.Y);

            foreach (var npc in World.NPCs)
            {
                if (!npc.IsAlive)
                    continue;

                Vector2 dist = npc.Moveable.Position - center;

                float distLengthSquared = dist.LengthSquared();

                // Compares squared lengths to skip the square root: an NPC 100 units away gives
                // 10000 < 22500 and is hit, while one exactly 150 away is not.
                if (distLengthSquared < 150f * 150f)
                {
                    Vector2 force = Vector2.Zero;

                    // Closer than 1 unit the direction from the centre is unreliable to normalize,
                    // so a random direction is used instead.
                    if (distLengthSquared < 1f)
                    {
                        force = 600 * RandomUnitVector();
                    }
                    else
                    {
                        // The push is a flat 500 directed away from the impact, however close the
                        // NPC is within the radius.
                        force = 500 * Vector2.Normalize(dist);
                    }

                    GameServices.EventDispatcher.PostEvent(npc.ID, EntityBase.HitEvent, new WeaponHitEventArgs(tag, Settings) { Velocity = force });
                    // tag serves as the shooter's entity ID; RegisterHitEvent is the ID on which
                    // Player adds 50 points.
                    GameServices.EventDispatcher.PostEvent(tag, Player.RegisterHitEvent, null);
                }
            }

            return false;
        }
    }
}
