/*
 * A player entity that owns a Moveable for physics, a Sliceable and a swappable weapon. Input
 * calls Jump, Move and Fire. Fire is throttled by the weapon's ReloadTime and pushes the player
 * back with recoil. Events reach ProcessEvent only after Start has registered the player with the
 * event dispatcher. They award score, swap in a weapon from a crate, or knock the player around
 * when a flamethrower fries them. Stop clears the alive, active and started flags along with the
 * ground and drag state.
 */
using System;
using XDL.Framework;
using XDL.Framework.Messaging;
using XDL.Framework.Weapons;
using Microsoft.Xna.Framework;
using JumpNFight.Weapons;

namespace JumpNFight.Simulation
{
    class Player : EntityBase
    {
        /// <summary>
        /// Message IDs posted to a player to award points: 50 per registered hit and 100 per
        /// registered kill.
        /// </summary>
        public const int RegisterHitEvent = 2001;
        public const int RegisterKillEvent = 2002;

        public bool HasBeenStarted = false;
        public int Score = 0;

        private Moveable m_moveable;
        private Sliceable m_sliceable;
        private IWeapon m_weapon;

        /// <summary>
        /// Has a negative Y component, the same sign as the kill launch. It is added once to the
        /// velocity per grounded jump.
        /// </summary>
        static Vector2 g_jumpForce = new Vector2(0, -650);

        public override Moveable Moveable
        {
            get { return m_moveable; }
        }

        public override Sliceable Sliceable
        {
            get { return m_sliceable; }
        }

        public Vector2 Position
        {
            get { return m_moveable.Position; }
        }

        public int Width
        {
            get { return m_moveable.Width; }
        }

        public int Height
        {
            get { return m_moveable.Height; }
        }

        public IWeapon Weapon 
        { 
            get { return m_weapon; }
            set { m_weapon = value;  }
        }

        TimeSpan m_lastFireTime = TimeSpan.Zero;

        public Player(Game game, PlayerIndex index):
            base((int)index, game)
        {
            // A new player starts neither alive nor active, so Move ignores input until IsAlive is
            // set.
            IsAlive = false;
            IsActive = false;


            // The Moveable shares the entity ID, which comes from the player index.
            m_moveable = new Moveable(ID);
            m_moveable.Mass = 200;
            m_moveable.MaxSpeed = 220;

            m_sliceable = new Sliceable(this);
        }

        public void Jump()
        {
            if (m_moveable.TouchingGround)
            {
                m_moveable.Velocity += g_jumpForce;
            }
        }

        public TimeSpan LastFireTime
        {
            get { return m_lastFireTime; }
        }
        public void Fire(GameTime gameTime)
        {
            // Strictly greater than the reload time. With ReloadTime 1 and the last shot at 4.0 s,
            // a press at 4.8 s is ignored and a press at 5.1 s fires. Resetting m_lastFireTime to
            // zero lets the next shot go as soon as total game time exceeds the reload time.
            bool canFire = (gameTime.TotalGameTime - m_lastFireTime).TotalSeconds > m_weapon.Settings.ReloadTime;

            if (canFire)
            {
                m_lastFireTime = gameTime.TotalGameTime;

                // The shot starts one player width ahead of the player on the facing side and
                // travels along the unit X axis in that direction.
                m_weapon.Fire(ID, new Vector3(Position.X + (IsRunningRight ? Width : -Width), Position.Y, 0.0f),
                    new Vector3(IsRunningRight ? 1 : -1, 0, 0));

                // Recoil pushes against the facing direction: a player facing right gets a
                // negative push.
                m_moveable.Push(IsRunningRight ? -m_weapon.Settings.RecoilForce: m_weapon.Settings.RecoilForce);
            }
        }

        public void Move(Vector2 direction)
        {
            if (!IsAlive)
                return;

            // A zero X component keeps the previous facing.
            if (direction.X > 0) IsRunningRight = true;
            else if (direction.X < 0) IsRunningRight = false;

            m_moveable.Move(direction);
        }

        /// <summary>
        /// Returns true for the four IDs handled here; every other ID falls through to the base
        /// entity's handling.
        /// </summary>
        public override bool ProcessEvent(GameTime gameTime, int msgId, EventArgs e)
        {
            switch(msgId)
            {
                case RegisterHitEvent:
                    Score += 50;
                    break;
                case RegisterKillEvent:
                    Score += 100;
                    break;
                case Crate.HitEvent:
                    Weapon = ((CrateHitEventArgs)e).Weapon;
                    // Clears the fire throttle so the new weapon does not wait out the old
                    // weapon's reload.
                    m_lastFireTime = TimeSpan.Zero;
                    break;
                case FlameThrowerWeaponSystem.FryEvent:
                    // Rnd.Next(-10, 10) yields -10 to 9, a small random sideways nudge on top of
                    // the -200 vertical push.
                    this.Moveable.Push(new Vector2(Rnd.Next(-10, 10), -200));
                    break;
                default: return base.ProcessEvent(gameTime, msgId, e);
            }

            return true;
        }

        protected override void Kill(GameTime gameTime, Vector2 velocity)
        {
            base.Kill(gameTime, velocity);
            // Overrides the velocity the base set: X is -32 to 31 and Y is -449 to -400, launching
            // the body on a random arc.
            Moveable.Velocity = new Vector2(Rnd.Next(-32, 32), -Rnd.Next(400, 450));
        }

        public void Start()
        {
            Sliceable.Reset();
            // Registration lets events posted to this player's ID reach ProcessEvent.
            GameServices.EventDispatcher.RegisterClient(this);
        }

        public void Stop()
        {
            Moveable.TouchingGround = false;
            Moveable.Drag = 0;
            IsAlive = false;
            IsActive = false;
            HasBeenStarted = false;
        }
    }
}
