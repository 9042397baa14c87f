/*
 * Ground enemy that walks left or right at a constant push and reverses on wall or scare events.
 * Its super variant has a higher top speed and reports NPCType 1. When a normal enemy receives a
 * die event, it asks the World to spawn a super enemy before dying.
 */
using System;
using JumpNFight.Weapons;
using XDL.Framework;
using XDL.Framework.Particles;
using Microsoft.Xna.Framework;

namespace JumpNFight.Simulation
{
    class BadGuy : NPCBase
    {
        public bool IsSuper { get; private set; }
        public override int NPCType { get { return IsSuper ? 1 : 0; } }

        private Moveable m_moveable;
        public override Moveable Moveable { get { return m_moveable; } }


        public const int SpawnSuperBadGuyEvent = 6001;
        
        public BadGuy(int id, Game game)
            : this(id, game, false)
        {

        }

        public BadGuy(int id, Game game, bool isSuper)
            : base(id, game)
        {
            IsSuper = isSuper;

            m_moveable = new Moveable(id);
            m_moveable.Mass = 150;
            m_moveable.MaxSpeed = isSuper ? 240 : 170;
        }

        public override void Update(GameTime gameTime)
        {
            if (IsAlive)
            {
                // Live enemies move constantly in their current direction. Hitting a left or right
                // tile and being scared by the mask are the only things that change it.
                Moveable.Move(new Vector2(IsRunningRight ? 1 : -1, 0));
            }
            // Dead enemies are handled by the base update, which runs their physics once IsAlive
            // is false.
            base.Update(gameTime);
        }

        public override bool ProcessEvent(GameTime gameTime, int msgId, EventArgs e)
        {
            switch (msgId)
            {
                case World.HitLeftTileEvent:
                    IsRunningRight = true;
                    break;

                case World.HitRightTileEvent:
                    IsRunningRight = false;
                    break;

                // Handled here instead of in EntityBase so the spawn request goes out. Kill with a
                // zero velocity makes EntityBase pick a random launch velocity.
                case DieEvent:
                    LastHitTime = gameTime.TotalGameTime;
                    if (!IsSuper)
                    {
                        GameServices.EventDispatcher.PostEvent(World.ID, SpawnSuperBadGuyEvent, null);
                    }
                    Kill(gameTime, Vector2.Zero);
                    break;


                case TheMaskWeaponSystem.BouhEvent:
                    IsRunningRight = !IsRunningRight;
                    break;

                // Weapon hits and disc hits fall through to NPCBase and EntityBase.
                default:
                    base.ProcessEvent(gameTime, msgId, e);
                    break;
            }

            return true;
        }
    }
}
