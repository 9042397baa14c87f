/*
 * Builds the game-over popup as a stack of dialog controls: a large title, a separator, the crate
 * count, a fixed message, another separator and two menu items. The crate count is read from the
 * World service once, in the constructor, so the text shows the score at the moment the popup is
 * created. Both menu items close the screen and differ only in the flag they pass to ExitScreen.
 */
using System;
using Microsoft.Xna.Framework;
using XDL.Framework.Screens;
using JumpNFight.Simulation;
using XDL.Framework;

namespace JumpNFight.Screens
{
    class GameOverPopup : DialogBoxScreen
    {
        public GameOverPopup()
        {
            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.25);
            TransitionOffTime = TimeSpan.FromSeconds(0.25);
            TextColor = Color.White;

            TextBlock title = new TextBlock("GAME OVER");
            title.TextAlignment = TextElement.TextAlign.CENTER;
            title.FontName = "Fonts/TitleHeader";
            title.Scale = 2;
            Controls.Add(title);

            Separator sep = new Separator("Separator");
            Controls.Add(sep);

            // World must already be registered as a game service when the popup is built.
            World world = GameServices.GetService<World>();
            TextBlock cratesCollected = new TextBlock(string.Format("Got: {0} crate(s)", world.CrateScore));
            cratesCollected.Scale = 2;
            cratesCollected.FontName = "Fonts/Message";
            Controls.Add(cratesCollected);

            TextBlock weaponTB = new TextBlock("New weapon at 20 crates");
            weaponTB.Scale = 2;
            weaponTB.FontName = "Fonts/Message";
            Controls.Add(weaponTB);

            Separator sep2 = new Separator("Separator");
            Controls.Add(sep2);

            MenuItem restartMenuItem = new MenuItem("Restart");
            restartMenuItem.Scale = 2;
            restartMenuItem.TextAlignment = TextElement.TextAlign.RIGHT;
            restartMenuItem.Selected += (o, e) => ExitScreen(true);
            Controls.Add(restartMenuItem);

            MenuItem backMenuItem = new MenuItem("Exit To Menu");
            backMenuItem.Scale = 2;
            backMenuItem.TextAlignment = TextElement.TextAlign.RIGHT;
            backMenuItem.Selected += (o, e) => ExitScreen(false);

            Controls.Add(backMenuItem);
        }
    }
}
