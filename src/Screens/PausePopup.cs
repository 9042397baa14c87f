/*
 * A pause menu that inserts an "OPTIONS" header, at double scale in the popup header font, and
 * then a separator, both ahead of whatever controls the base pause menu already holds.
 */
using XDL.Framework.Screens;
using Microsoft.Xna.Framework;
using XDL.Framework;

namespace JumpNFight.Screens
{
    class PausePopup : PauseMenuScreen
    {
        public PausePopup()
        {
            Controls.Insert(0, new TextBlock("OPTIONS") { TextAlignment = TextElement.TextAlign.Center, FontName = "Fonts/PopupHeader", Scale = 2 });
            Controls.Insert(1, new Separator("Separator"));
        }
    }
}
