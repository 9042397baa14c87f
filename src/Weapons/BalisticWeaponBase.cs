/*
 * Base for fired projectiles that take part in the event system. Each one counts its Lifetime down
 * in seconds and kills itself when that value goes below zero or when its box leaves the world.
 * Kill flags the projectile for discarding and unregisters it from the dispatcher. Subclasses
 * build the Moveable, which supplies the ID, and set Lifetime and the start position and velocity.
 */
using System;
using JumpNFight.Simulation;
using Microsoft.Xna.Framework;
using XDL.Framework;
using XDL.Framework.Messaging;

namespace JumpNFight.Weapons
{
    abstract class BalisticWeaponBase : IEventDispatcherClient
    {
        /// <summary>
        /// Shared by every projectile type, so IDs run 5000, 5001 and so on across all of them.
        /// </summary>
        private static int g_nextID = 5000;
        protected static readonly Random Rnd = new Random();

        protected static int GetNextID()
        {
            return g_nextID++;
        }
        public abstract Moveable Moveable { get; }

        public virtual bool IsActive { get { return true; } }

        protected World World {get; private set;}

        public int OwnerID { get; private set; }
        public bool Discard { get; private set; }
        public bool HitWall { get; set; }

        public float Lifetime { get; set; }

        public BalisticWeaponBase(World world, int playerId, Vector2 position, Vector2 velocity)
        {
            World = world;
            OwnerID = playerId;
            Discard = false;
        }

        public void Kill()
        {
            Discard = true;
            GameServices.EventDispatcher.UnregisterClient(this);
        }

        public virtual void Update(GameTime gameTime)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            Lifetime -= elapsedTime;
            // A Lifetime left at 0 kills the projectile on its first update with any elapsed time.
            // The return keeps Kill from running twice in one update.
            if (Lifetime < 0)
            {
                Kill();
                return;
            }
            if (World.IsOutside(new Rectangle((int)Moveable.X - (Moveable.Width / 2), (int)Moveable.Y - (Moveable.Height / 2), Moveable.Width, Moveable.Height)))
            {
                Kill();
            }
        }

        public int ID { get { return Moveable.OwnerID; } }

        public virtual bool ProcessEvent(GameTime gameTime, int msgId, EventArgs e)
        {
            switch (msgId)
            {
                // The four tile hits all mean the projectile touched a wall.
                case World.HitLeftTileEvent:
                case World.HitRightTileEvent:
                case World.HitTopTileEvent:
                case World.HitBottomTileEvent:
                    HitWall = true;
                    break;

                case EntityBase.DieEvent:
                    Kill();
                    break;
            }
            return true;
        }
    }
}
