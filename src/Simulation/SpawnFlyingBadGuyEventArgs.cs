/*
 * Event payload naming the player index that a flying bad guy spawn concerns.
 */
using System;
using Microsoft.Xna.Framework;
using XDL.Framework;

namespace JumpNFight.Simulation
{
    class SpawnFlyingBadGuyEventArgs : EventArgs
    {
        public PlayerIndex Index { get; private set; }
        public SpawnFlyingBadGuyEventArgs(PlayerIndex index)
        {
            Index = index;
        }
    }
}
