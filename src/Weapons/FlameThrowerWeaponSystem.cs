/*
 * Runs the flamethrower as a pool of short-lived flame particles. Fire adds a particle with a
 * randomized speed and lifetime. Each Update ticks a smoke timer and then lets the UpdatableArray
 * call back per flame. That callback ages the flame, moves it through World collision, posts hit
 * events and feeds a per-owner flame emitter. Initialize must run before Fire or Update, because
 * the world, audio and particle systems are fetched there.
 */
using System;
using XDL.Framework.Particles;
using JumpNFight.Simulation;
using XDL.Framework;
using Microsoft.Xna.Framework;
using XDL.Framework.Collections;
using XDL.Framework.Weapons;

namespace JumpNFight.Weapons
{
    // Emphemeral particle
    struct FlameParticle 
    {
        /// <summary>
        /// Set by World.AdjustPoint; only grounded flames hurt players and make smoke.
        /// </summary>
        public bool IsTouchingGround;
        /// <summary>
        /// Also indexes m_flameEmitters, which has two entries, so the value is 0 or 1.
        /// </summary>
        public int OwnerID;
        public float Dt;
        /// <summary>
        /// Seconds remaining; the flame is dropped once this reaches zero or below.
        /// </summary>
        public float Lifetime;
        public Vector2 Position;
        public Vector2 Velocity;
    }

    /// <summary>
    /// Lifecycle shared by weapon systems: Initialize once, Update each frame, Clear to drop live
    /// projectiles.
    /// </summary>
    interface IWeaponSystem
    {
        void Initialize();
        void Update(GameTime gameTime);
        void Clear();
    }

    /// <summary>
    /// Implements UpdatableArray's Client, so the array calls back Update and Copy on each flame it
    /// holds.
    /// </summary>
    class FlameThrowerWeaponSystem : IWeapon, IWeaponSystem, UpdatableArray<FlameParticle>.Client
    {
        #region Properties
        public WeaponSettings Settings
        {
            get { return m_settings; }
        }
        #endregion

        #region Private Members
        ParticleSystem m_smokePS;
        World m_world;
        
        AudioManager m_audio;

        UpdatableArray<FlameParticle> m_flames;
        FlameEmitter[] m_flameEmitters = new FlameEmitter[2];
        WeaponSettings m_settings;
        
        static readonly Random Rnd = new Random();
        /// <summary>
        /// Smoke-spawning interval; after the first signal the interval is re-rolled at random.
        /// </summary>
        Timer m_smokeTimer = new Timer(TimeSpan.FromSeconds(0.25), true);
        /// <summary>
        /// True only during the flames update of the frame in which the smoke timer signalled.
        /// </summary>
        bool m_spawnSmoke = false;
        #endregion

        #region Construction
        public FlameThrowerWeaponSystem(Game game)
        {
            // The flame array is created with 512 as its size argument and this instance as its
            // client.
            m_flames = new UpdatableArray<FlameParticle>(512, this);
        }
        #endregion

        public void Initialize()
        {
            m_settings = GameServices.LoadContent<WeaponSettings>("Weapons/FlameThrower");
            m_audio = GameServices.GetService<AudioManager>();

            m_world = GameServices.GetService<World>();
            m_smokePS = GameServices.GetService<ParticleSystem>("Particles/FlameSmoke");
            var flamePs = GameServices.GetService<ParticleSystem>("Particles/Flame");

            for (int i = 0; i < 2; i++)
            {
                // One emitter per owner slot, created with 60.0 as the rate argument.
                m_flameEmitters[i] = new FlameEmitter(flamePs, 60.0f);
            }
        }

        public void Update(GameTime gameTime)
        {
            m_smokeTimer.Update(gameTime);
            
            if (m_smokeTimer.IsSignaled)
            {
                m_spawnSmoke = true;
                // The next smoke wait is random between 0 and 0.25 seconds.
                m_smokeTimer.Reset(TimeSpan.FromSeconds(0.25 * Rnd.NextDouble()));
            }

            m_flames.Update(gameTime);
            // Cleared after the array update, so each signal spawns smoke for only one frame.
            m_spawnSmoke = false;
        }
        
        public void Fire(int ownerID, Vector3 position, Vector3 direction)
        {
            FlameParticle flame = new FlameParticle();

            flame.OwnerID = ownerID;
            flame.Position = new Vector2(position.X, position.Y);

            // The unit direction becomes a speed of 200, and Y gets a random offset between -20
            // and 5 from the Lerp.
            direction *= 200.0f;
            direction.Y += MathHelper.Lerp(-20.0f, 5.0f, (float)Rnd.NextDouble());

            flame.Velocity = new Vector2(direction.X, direction.Y);
            // Lifetime is random between 0.8 and 1.1 seconds.
            flame.Lifetime = 0.8f + (float)(Rnd.NextDouble() * 0.3f);

            m_flames.Add(flame);
            m_audio.PlayCue(Settings.Name + "/Fire");
        }
      
        #region UpdatableArray<FlameParticle>.Client methods
        /// <summary>
        /// Returns false once the lifetime has run out and true otherwise. At 60 frames per second
        /// a 0.8-second flame lasts about 48 updates.
        /// </summary>
        public bool Update(GameTime gameTime, ref FlameParticle item)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            item.Lifetime -= dt;

            if (item.Lifetime > 0.0f)
            {
                // A struct copy, so it keeps the pre-move state that the emitter needs next to the
                // moved item.
                var previousPosition = item;

                // Moves the flame by its velocity with World collision and updates
                // IsTouchingGround; 20 and 1.9 are passed as tuning arguments.
                m_world.AdjustPoint(ref item.Position, ref item.Velocity, ref item.IsTouchingGround, 20f, 1.9f, gameTime);

                Intersect(ref item);

                if (item.IsTouchingGround && m_spawnSmoke)
                {
                    m_smokePS.AddParticle(new Vector3(item.Position.X, item.Position.Y, 0), Vector3.Zero);
                }
              
                m_flameEmitters[item.OwnerID].Update(gameTime, previousPosition, ref item);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Tests an 8-unit sphere at the flame. Each living NPC it overlaps gets a hit event, and
        /// the owner gets a register-hit event, on every frame of overlap. Living players are fried
        /// only while the flame is touching ground.
        /// </summary>
        protected void Intersect(ref FlameParticle item)
        {
            var bs = new BoundingSphere(new Vector3(item.Position.X, item.Position.Y, 0), 8);

            foreach (BadGuy badGuy in m_world.NPCs)
            {
                if (badGuy.IsAlive)
                {
                    if (badGuy.Moveable.Intersects(bs))
                    {
                        GameServices.EventDispatcher.PostEvent(badGuy.ID, EntityBase.HitEvent, new WeaponHitEventArgs(item.OwnerID, Settings));
                        GameServices.EventDispatcher.PostEvent(item.OwnerID, Player.RegisterHitEvent, null);
                    }
                }
            }
            if (item.IsTouchingGround)
            {
                foreach (Player player in m_world.Players)
                {
                    if (player.IsAlive)
                    {
                        if (player.Moveable.Intersects(bs))
                        {
                            // The fry event carries the flame position along with the owner and
                            // settings.
                            GameServices.EventDispatcher.PostEvent(player.ID, FryEvent, new FlameWeaponHitEventArgs(item.OwnerID, Settings, item.Position));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies every field of the flame, one by one.
        /// </summary>
        public void Copy(ref FlameParticle item, ref FlameParticle targetItem)
        {
            targetItem.IsTouchingGround = item.IsTouchingGround;
            targetItem.OwnerID = item.OwnerID;
            targetItem.Dt = item.Dt;
            targetItem.Lifetime = item.Lifetime;
            targetItem.Position = item.Position;
            targetItem.Velocity = item.Velocity;
        }

        public void Clear()
        {
            m_flames.Clear();
        }


        #endregion

        /// <summary>
        /// Event ID posted to players hit by a grounded flame.
        /// </summary>
        public const int FryEvent = 10001;
    }
}
