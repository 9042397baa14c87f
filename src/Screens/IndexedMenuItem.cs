/*
 * A menu entry that keeps, alongside its text, the player index it was made for, readable through
 * Index.
 */
using System;
using XDL.Framework.Screens;
using Microsoft.Xna.Framework;

namespace JumpNFight.Screens
{
    class IndexedMenuItem : MenuItem
    {
        public IndexedMenuItem(PlayerIndex index, string text)
            : base(text)
        {
            Index = index;
        }

        public PlayerIndex Index { get; private set; }
    }
}
