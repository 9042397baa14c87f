/*
 * Drives the title menu, the options popup, the exit confirmation box, the game over popup and the
 * pause popup. Each test runs inside OnGame and feeds key presses straight to a screen's
 * HandleInput. It then reads the screen stack, control texts or game state. Private members of
 * Game are reached through reflection, to see whether an exit was requested and to draw a frame on
 * demand. Tests that change the exit flag or the display mode set them to fixed values before
 * returning.
 */
using System.Linq;
using System.Reflection;
using JumpNFight.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using XDL.Framework;
using XDL.Framework.Input;
using XDL.Framework.Screens;
using Xunit;

namespace JumpNFight.Tests
{
    public class MenuTests : GameTest
    {
        /// <summary>
        /// Screens the host recorded for the first frame; the start test expects the background and
        /// the title menu there, in that order.
        /// </summary>
        readonly GameScreen[] m_firstFrameScreens;

        public MenuTests(GameHost host) : base(host)
        {
            m_firstFrameScreens = host.FirstFrameScreens;
        }

        /// <summary>
        /// Reflection handle to Game's private exit flag. It is read to tell whether accepting Exit
        /// asked the game to close, and cleared afterwards so the flag does not stay set.
        /// </summary>
        static readonly FieldInfo g_shouldExit = typeof(Game).GetField("_shouldExit", BindingFlags.NonPublic | BindingFlags.Instance);
        /// <summary>
        /// Reflection handle to Game's non-public Draw, invoked to render a frame into the back
        /// buffer whenever the test needs pixels.
        /// </summary>
        static readonly MethodInfo g_draw = typeof(Game).GetMethod("Draw", BindingFlags.NonPublic | BindingFlags.Instance);

        [Fact]
        public void StartShowsTheTitleMenuAndTheArrowsMoveTheSelection()
        {
            OnGame(() =>
            {
                Assert.Equal(2, m_firstFrameScreens.Length);
                Assert.IsType<BackgroundScreen>(m_firstFrameScreens[0]);
                var menu = Assert.IsType<MainMenuScreen>(m_firstFrameScreens[1]);
                // The two title lines come first, so PLAY is index 2, OPTIONS 3 and EXIT 4. One
                // Down from the first selection lands on OPTIONS, and Enter opens the options
                // popup.
                Assert.Equal(new[] { "Crate", "Mania", "PLAY", "OPTIONS", "EXIT" }, menu.Controls.Select(c => c.Text));

                menu.HandleInput(Now, Press(Keys.Down));
                menu.HandleInput(Now, Press(Keys.Enter));
                Assert.IsType<OptionsPopup>(Screens.GetScreens().Last());

                Game.RunOneFrame();

                // On a 4:3 screen the 3:2 picture fits the width, with black bars above and below.
                var graphics = (GraphicsDeviceManager)Game.Services.GetService(typeof(IGraphicsDeviceManager));
                graphics.IsFullScreen = false;
                graphics.PreferredBackBufferWidth = 1024;
                graphics.PreferredBackBufferHeight = 768;
                graphics.ApplyChanges();
                // After ApplyChanges one frame runs, then Draw renders into the back buffer, which
                // is read back whole.
                Game.RunOneFrame();
                g_draw.Invoke(Game, new object[] { Now });
                var pixels = new Color[1024 * 768];
                Game.GraphicsDevice.GetBackBufferData(pixels);
                // Worked numbers: a 3:2 picture 1024 wide is about 683 high. That leaves about 42
                // black rows at top and bottom. So row 10 at the middle column falls in a bar,
                // while row 384 at column 0 lies in the picture.
                Assert.Equal(Color.Black, pixels[10 * 1024 + 512]);
                Assert.NotEqual(Color.Black, pixels[384 * 1024]);
                // The display is set to full screen at 1280 by 800 so later tests do not run at
                // the 1024 by 768 size.
                graphics.IsFullScreen = true;
                graphics.PreferredBackBufferWidth = 1280;
                graphics.PreferredBackBufferHeight = 800;
                graphics.ApplyChanges();
            });
        }

        [Fact]
        public void OptionsToggleTheInputDeviceAndWrapTheMusicVolume()
        {
            OnGame(() =>
            {
                Select(ToTitle(), "OPTIONS");
                var options = Top<OptionsPopup>();
                // Enter counts as a start press for player one only while that seat's device is
                // the arrow keys. After toggling to Paddle the same press no longer counts, and
                // after toggling back it counts again.
                Assert.True(Press(Keys.Enter).StartGame(PlayerIndex.One));

                Select(options, "Player 1 Input");
                // The input option is the control at index 2; its text shows the current device,
                // and each selection toggles it.
                Assert.Equal("Player 1 Input: Paddle", options.Controls[2].Text);
                Assert.False(Press(Keys.Enter).StartGame(PlayerIndex.One));
                Select(options, "Player 1 Input");
                Assert.Equal("Player 1 Input: Arrows+Space+Ctrl", options.Controls[2].Text);
                Assert.True(Press(Keys.Enter).StartGame(PlayerIndex.One));

                // Starting at 90, one selection shows 100% and the next wraps to 0%.
                GameServices.GetService<AudioManager>().MusicVolume = 90;
                Select(options, "Music volume");
                Assert.Equal("Music volume: 100%", options.Controls[4].Text);
                Select(options, "Music volume");
                Assert.Equal("Music volume: 0%", options.Controls[4].Text);

                // Exit To Menu closes the popup, which shows as IsExiting.
                Select(options, "Exit To Menu");
                Assert.True(options.IsExiting);
            });
        }

        [Fact]
        public void ExitAsksFirstAndClosesTheGameOnlyWhenAccepted()
        {
            OnGame(() =>
            {
                var menu = ToTitle();
                menu.HandleInput(Now, Press(Keys.Escape));
                var box = Top<MessageBoxScreen>();
                Assert.Equal("Exit Game?", box.Controls[0].Text);
                // Escape declines: the box closes and the exit flag stays false.
                box.HandleInput(Now, Press(Keys.Escape));
                Assert.True(box.IsExiting);
                Assert.False((bool)g_shouldExit.GetValue(Game));

                // Up from the first selection moves to EXIT, so Enter opens a fresh confirmation
                // box, and Enter there sets the exit flag.
                menu.HandleInput(Now, Press(Keys.Up));
                menu.HandleInput(Now, Press(Keys.Enter));
                var exitBox = Assert.IsType<MessageBoxScreen>(Screens.GetScreens().Last());
                Assert.NotSame(box, exitBox);
                exitBox.HandleInput(Now, Press(Keys.Enter));
                Assert.True((bool)g_shouldExit.GetValue(Game));
                // Cleared so the game is not left marked to close.
                g_shouldExit.SetValue(Game, false);
            });
        }

        [Fact]
        public void GameOverShowsTheCratesAndRestartsOrLeaves()
        {
            OnGame(() =>
            {
                var gameplay = StartPlaying();
                // Posting the die event with ID 0 and stepping 0.1 s brings up the game over
                // popup, which reports the crate count.
                GameServices.EventDispatcher.PostEvent(0, Simulation.EntityBase.DieEvent, null);
                Step(Game, 0.1);
                var popup = Top<GameOverPopup>();
                Assert.Contains(popup.Controls, c => c.Text == "Got: 0 crate(s)");

                Select(popup, "Restart");
                Step(Game, 0.5);
                // After Restart, player one waits inactive with no NPCs until Enter on the
                // gameplay screen brings him back alive.
                Assert.False(Player1.IsActive);
                Assert.Empty(World.NPCs);
                gameplay.HandleInput(Now, Press(Keys.Enter));
                Assert.True(Player1.IsAlive);

                GameServices.EventDispatcher.PostEvent(0, Simulation.EntityBase.DieEvent, null);
                Step(Game, 0.1);
                Select(Top<GameOverPopup>(), "Exit To Menu");
                // Four seconds of steps give the screens time to swap, leaving the title menu and
                // no gameplay screen.
                Step(Game, 4);
                Assert.Contains(Screens.GetScreens(), s => s is MainMenuScreen);
                Assert.DoesNotContain(Screens.GetScreens(), s => s is GameplayScreen);
            });
        }

        [Fact]
        public void PauseFreezesTheWorldUntilResumedAndCanQuitToTheTitle()
        {
            OnGame(() =>
            {
                var gameplay = StartPlaying();
                // The walker's position shows whether the world is updating while paused.
                var walker = AddWalker(300, 464, false);
                gameplay.HandleInput(Now, Press(Keys.Escape));
                Step(Game, 0.05);
                var pause = Top<PausePopup>();
                Vector2 frozen = walker.Moveable.Position;
                // Half a second under the pause popup must leave the walker where it was.
                Step(Game, 0.5);
                Assert.Equal(frozen, walker.Moveable.Position);

                // Escape on the pause popup resumes play, so the walker moves again.
                pause.HandleInput(Now, Press(Keys.Escape));
                Step(Game, 0.5);
                Assert.NotEqual(frozen, walker.Moveable.Position);

                gameplay.HandleInput(Now, Press(Keys.Escape));
                Select(Top<PausePopup>(), "Quit");
                // As with game over, four seconds of steps let Quit replace gameplay with the
                // title menu.
                Step(Game, 4);
                Assert.Contains(Screens.GetScreens(), s => s is MainMenuScreen);
                Assert.DoesNotContain(Screens.GetScreens(), s => s is GameplayScreen);
            });
        }
    }
}
