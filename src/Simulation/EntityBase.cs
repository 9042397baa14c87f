/*
 * Shared base for game entities that take part in the event system. Each instance registers with
 * the event dispatcher when constructed and looks up the World and a smoke particle system.
 * Subclasses move live entities themselves. Once an entity is dead, Update here runs its falling
 * physics, its slicing and, for fire deaths, a smoke trail, until the entity leaves the world and
 * is unregistered. Damage arrives as events, and Kill switches the entity to its dead state with a
 * launch velocity.
 */
using System;
using JumpNFight.Weapons;
using XDL.Framework;
using XDL.Framework.Messaging;
using XDL.Framework.Particles;
using Microsoft.Xna.Framework;

namespace JumpNFight.Simulation
{
    abstract class EntityBase : GameComponent, IEventDispatcherClient
    {
        /// <summary>
        /// One random generator shared by every entity.
        /// </summary>
        protected static readonly Random Rnd = new Random();
        public const int DieEvent = 1001;
        public const int HitEvent = 1002;
        public abstract Moveable Moveable { get; }
        public abstract Sliceable Sliceable { get; }
        public int Health = 100;
        public TimeSpan LastHitTime;
        public TimeSpan DeathTime;
        protected bool IsFireDamage { get; set; }
        public bool IsSliced
        {
            get
            {
                return Sliceable.IsSliced;
            }
        }
        public bool IsRunningRight { get; set; }
        public bool IsAlive = true;
        public bool IsActive = true;
        protected World World { get; private set; }
        private ParticleEmitter m_trailEmitter;

        private int m_id = 0;
        public int ID { get { return m_id; } }

        public EntityBase(int id, Game game)
            : base(game)
        {
            m_id = id;
            World = GameServices.GetService<World>();
            GameServices.EventDispatcher.RegisterClient(this);

            ParticleSystem ps = GameServices.GetService<ParticleSystem>("Particles/SmallSmoke");
            // Random.Next excludes its upper bound, so each entity gets a value from 30 to 39.
            m_trailEmitter = new ParticleEmitter(ps, (float)Rnd.Next(30, 40));
        }

        public override void Update(GameTime gameTime)
        {
            // Only dead entities are simulated here; a live subclass moves itself before calling
            // this.
            if (!IsAlive)
            {
                float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
                Moveable.UpdateVelocity(elapsedTime);
                Moveable.UpdatePosition(elapsedTime);
                Sliceable.Update(gameTime);

                if (IsFireDamage)
                {
                    m_trailEmitter.Update(gameTime, new Vector3(Moveable.X, Moveable.Y, 0), Vector3.Zero);
                }

                // Once the body's box is outside the world, the entity is marked inactive and
                // stops receiving events.
                if (World.IsOutside(new Rectangle((int)Moveable.X - (Moveable.Width / 2), (int)Moveable.Y - (Moveable.Width / 2), Moveable.Width, Moveable.Height)))
                {
                    IsActive = false;
                    GameServices.EventDispatcher.UnregisterClient(this);
                }
            }
        }

        public virtual bool ProcessEvent(GameTime gameTime, int msgId, EventArgs e)
        {
            switch (msgId)
            {
                case DieEvent:
                    {
                        LastHitTime = gameTime.TotalGameTime;
                        Kill(gameTime, Vector2.Zero);
                    }
                    break;

                case DiscGunWeaponSystem.HitEvent:
                    {
                        DiscHitEventArgs args = (DiscHitEventArgs)e;
                        LastHitTime = gameTime.TotalGameTime;
                        Health -= args.Weapon.Damage;
                        if (Health <= 0)
                        {
                            // Slice height is the target's Y plus half its height minus the disc's
                            // Y: a target at Y 100 with height 32 and a disc at Y 110 gives 100 +
                            // 16 - 110 = 6.
                            int y = (int)(args.TargetPosition.Y + (Moveable.Height / 2) - args.DiscPosition.Y);
                            GameServices.EventDispatcher.PostEvent(args.OwnerID, Player.RegisterKillEvent, null);
                            // The kill is credited to the disc's owner first, and the slice comes
                            // after Kill has marked the entity dead.
                            Kill(gameTime, Vector2.Zero);
                            Sliceable.Slice(y);
                        }
                    }
                    break;
            }
            
            return true;
        }
        protected virtual void Kill(GameTime gameTime, Vector2 velocity)
        {
            DeathTime = gameTime.TotalGameTime;
            IsAlive = false;
            // Clearing ground contact and drag lets the body move freely on its launch velocity.
            Moveable.TouchingGround = false;
            Moveable.Drag = 0f;
            // A zero velocity means no launch was given, so a random one is drawn: X from -32 to
            // 31 and Y from -449 to -400.
            if (velocity.LengthSquared() != 0f)
            {
                Moveable.Velocity = velocity;
            }
            else
            {
                Moveable.Velocity = new Vector2(Rnd.Next(-32, 32), -Rnd.Next(400, 450));
            }
        }
    }
}
