/*
 * Event payload carrying the ID of the player that a teleport concerns.
 */
using System;

namespace JumpNFight.Weapons
{
    class TeleportEventArgs : EventArgs
    {
        public int PlayerID { get; private set; }
        public TeleportEventArgs(int id)
        {
            PlayerID = id;
        }
    }
}
