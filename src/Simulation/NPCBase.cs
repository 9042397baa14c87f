/*
 * Adds slicing and an enemy type code to EntityBase, and handles the generic weapon hit event. A
 * hit subtracts the weapon's damage and records whether it was fire damage. When health reaches
 * zero or below, the hit credits the kill to the weapon owner and kills the entity with the
 * velocity carried by the hit. Any other event goes to EntityBase.
 */
using System;
using JumpNFight.Weapons;
using XDL.Framework;
using XDL.Framework.Particles;
using Microsoft.Xna.Framework;

namespace JumpNFight.Simulation
{
    abstract class NPCBase : EntityBase
    {        
        public const int TYPE_FLYINGBADGUY = 2;
        public abstract int NPCType { get; }

        private Sliceable m_sliceable;
        public override Sliceable Sliceable { get { return m_sliceable; } }
        public NPCBase(int id, Game game)
            : base(id, game)
        {
            m_sliceable = new Sliceable(this);
        }

        public override bool ProcessEvent(GameTime gameTime, int msgId, EventArgs e)
        {
            switch (msgId)
            {
                case HitEvent:
                    {
                        WeaponHitEventArgs args = (WeaponHitEventArgs)e;
                        LastHitTime = gameTime.TotalGameTime;
                        Health -= args.Weapon.Damage;
                        // Overwritten by every hit, so the last hit decides whether the falling
                        // body trails smoke.
                        IsFireDamage = args.IsFireDamage;
                        if (Health <= 0)
                        {
                            // A killing blow sends a kill event to the weapon's owner before the
                            // kill is applied.
                            GameServices.EventDispatcher.PostEvent(args.OwnerID, Player.RegisterKillEvent, null);
                            Kill(gameTime, args.Velocity);
                        }
                    }
                    break;

                default:
                    return base.ProcessEvent(gameTime, msgId, e);
            }

            return true;
        }
    }
}
