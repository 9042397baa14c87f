/*
 * Base for weapons whose shots are objects rather than particles. Fire builds a shot through the
 * subclass's CreateWeapon, registers it with the event dispatcher, adds it to the list and plays
 * the fire cue. Each Update plays a ricochet cue for wall hits, advances every shot, has the World
 * adjust its movement, and removes the shots that are discarded or that overlap a live NPC,
 * shaking the world if ShakeWorld is set. Initialize has to run before Fire or Update, since it
 * loads the settings, audio and world they use.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using XDL.Framework.Messaging;
using XDL.Framework.Weapons;

using XDL.Framework;
using JumpNFight.Simulation;

namespace JumpNFight.Weapons
{
    abstract class BalisticWeaponSystemBase : IWeaponSystem, IWeapon
    {
        protected static readonly Random Rnd = new Random();
        readonly List<BalisticWeaponBase> m_weapons = new List<BalisticWeaponBase>(8);

        AudioManager m_audio;

        protected abstract string WeaponName
        {
            get;
        }

        protected abstract BalisticWeaponBase CreateWeapon(int ownerID, Vector3 position, Vector3 direction);

        protected AudioManager Audio
        {
            get { return m_audio; }
        }
        
        protected World World
        {
            get;
            private set;
        }

        public List<BalisticWeaponBase> Entities
        {
            get { return m_weapons; }
        }

        public BalisticWeaponSystemBase(Game game)
        {
        }

        protected virtual bool ShakeWorld
        {
            get { return false; }
        }

        public virtual void Initialize()
        {
            // Settings.Name becomes the prefix for the "/Fire" and "/Ricochet" cue names.
            Settings = GameServices.LoadContent<WeaponSettings>(WeaponName);
            m_audio = GameServices.GetService<AudioManager>();
            World = GameServices.GetService<World>();
        }

        public WeaponSettings Settings { get; private set; }

        public void Fire(int ownerID, Vector3 position, Vector3 direction)
        {
            var weapon = CreateWeapon(ownerID, position, direction);

            // Registered so that events posted to the shot reach it.
            GameServices.EventDispatcher.RegisterClient(weapon);
            m_weapons.Add(weapon);

            m_audio.PlayCue(Settings.Name + "/Fire");
        }

        protected virtual void Kill(BalisticWeaponBase weapon)
        {
            weapon.Kill();
        }

        protected virtual void Hit(BalisticWeaponBase weapon)
        {
            weapon.Kill();
        }

        public virtual void Update(GameTime gameTime)
        {
            // Walking backwards lets RemoveAt(i) drop a shot without skipping the one after it.
            for (int i = m_weapons.Count - 1; i >= 0; i--)
            {
                var weapon = m_weapons[i];
                // The flag is cleared once the cue plays, so each wall hit sounds only once.
                if (weapon.HitWall)
                {
                    m_audio.PlayCue(Settings.Name + "/Ricochet");
                    weapon.HitWall = false;
                }

                weapon.Update(gameTime);

                // A discarded shot is killed and removed before it is adjusted or tested against
                // NPCs.
                if (weapon.Discard)
                {
                    Kill(weapon);

                    if (ShakeWorld)
                        World.Shake();

                    m_weapons.RemoveAt(i);
                }
                else
                {
                    World.Adjust(weapon.Moveable, gameTime);

                    // Inactive shots still move, but they can't hit anything.
                    if (weapon.IsActive)
                    {
                        if (Intersect(weapon))
                        {
                            // The base Hit just kills the shot; subclasses can override it.
                            Hit(weapon);

                            if (ShakeWorld)
                                World.Shake();

                            m_weapons.RemoveAt(i);
                        }
                    }


                }
            }
        }

        protected virtual bool Intersect(BalisticWeaponBase weapon)
        {
            // A radius-4 sphere at the shot's position in the z = 0 plane; the first live NPC it
            // touches returns true, and which NPC was hit isn't reported.
            BoundingSphere sphere = new BoundingSphere(new Vector3(weapon.Moveable.X, weapon.Moveable.Y, 0f), 4f);
            foreach (var npc in World.NPCs)
            {
                if (npc.IsAlive)
                {
                    if (npc.Moveable.Intersects(sphere))
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// The list is emptied without calling Kill on any shot.
        /// </summary>
        public void Clear()
        {
            m_weapons.Clear();
        }
    }
}
