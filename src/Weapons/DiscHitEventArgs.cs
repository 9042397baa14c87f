/*
 * Carries a disc weapon hit: the base owner and weapon data, plus the disc's and the target's
 * positions, both set once in the constructor.
 */
using Microsoft.Xna.Framework;
using XDL.Framework.Weapons;

namespace JumpNFight.Weapons
{
    internal class DiscHitEventArgs : WeaponHitEventArgs
    {
        public Vector2 DiscPosition { get; private set; }
        public Vector2 TargetPosition { get; private set; }

        public DiscHitEventArgs(int ownerId, WeaponSettings weapon, Vector2 discPos, Vector2 targetPos)
            : base(ownerId, weapon)
        {
            DiscPosition = discPos;
            TargetPosition = targetPos;
        }
    }
}
