/*
 * Switches between sets of screens. Load tells every current screen to exit and pushes a
 * LoadingScreen, which waits until it is fully on and the only screen left. It then removes itself
 * and runs the load handler. BackgroundScreen draws a full-view texture that fades with its
 * transition and stays on under the screens stacked over it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XDL.Framework.Screens
{
    /// <summary>
    /// Exits every screen, waits until they are gone, then calls the load handler. A slow load
    /// shows "Loading..." meanwhile.
    /// </summary>
    public class LoadingScreen : GameScreen
    {
        EventHandler<EventArgs> m_load;
        bool m_isSlow;
        bool m_otherScreensAreGone;
        SpriteFont m_font;

        LoadingScreen(EventHandler<EventArgs> load, bool isSlow)
        {
            m_load = load;
            m_isSlow = isSlow;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
        }

        public static void Load(ScreenManager screenManager, EventHandler<EventArgs> load, bool isSlow)
        {
            // Screens with an off transition keep running until it ends, which is why the loading
            // screen waits instead of loading at once.
            foreach (GameScreen screen in screenManager.GetScreens())
                screen.ExitScreen();
            screenManager.AddScreen(new LoadingScreen(load, isSlow));
        }

        public override void LoadContent()
        {
            m_font = ScreenManager.Game.Content.Load<SpriteFont>("Fonts/Menu");
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // One more frame is drawn between seeing the other screens gone and loading.
            if (m_otherScreensAreGone)
            {
                ScreenManager.RemoveScreen(this);
                m_load(this, EventArgs.Empty);
                // Resets the game's elapsed time so the time spent in the load is not counted into
                // the next frame.
                ScreenManager.Game.ResetElapsedTime();
                return;
            }
            // Checked after the base update, so the flag needs the fade-in finished; it is acted
            // on in the following Update.
            m_otherScreensAreGone = ScreenState == ScreenState.Active && ScreenManager.GetScreens().Length == 1;
        }

        public override void Draw(GameTime gameTime)
        {
            if (!m_isSlow)
                return;
            const string message = "Loading...";
            Viewport viewport = GameServices.Viewport;
            Vector2 size = m_font.MeasureString(message) * 2;
            ScreenManager.SpriteBatch.Begin();
            // Scaled by 2 and centred: a message measuring 100 x 20 on 800 x 600 gives a size of
            // 200 x 40 and a position of (300, 280); the alpha follows the fade-in.
            ScreenManager.SpriteBatch.DrawString(m_font, message, (new Vector2(viewport.Width, viewport.Height) - size) / 2,
                Color.White * (TransitionAlpha / 255f), 0, Vector2.Zero, 2, SpriteEffects.None, 0);
            ScreenManager.SpriteBatch.End();
        }
    }

    /// <summary>
    /// Draws the Background texture over the whole view behind the other screens.
    /// </summary>
    public class BackgroundScreen : GameScreen
    {
        Texture2D m_backgroundTexture;

        public BackgroundScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            m_backgroundTexture = ScreenManager.Game.Content.Load<Texture2D>("Background");
        }

        /// <summary>
        /// The base update still honours exiting, so the background fades out over its 0.5 s off
        /// time when exited.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Never covered: it stays visible under the screens above it.
            base.Update(gameTime, otherScreenHasFocus, false);
        }

        public override void Draw(GameTime gameTime)
        {
            Viewport viewport = GameServices.Viewport;
            ScreenManager.SpriteBatch.Begin();
            ScreenManager.SpriteBatch.Draw(m_backgroundTexture, new Rectangle(0, 0, viewport.Width, viewport.Height), Color.White * (TransitionAlpha / 255f));
            ScreenManager.SpriteBatch.End();
        }
    }
}
