/*
 * Holds the screen stack, drives it from the game's Update and Draw, and loads or unloads each
 * screen's content depending on whether the component has been initialised. Update reads input
 * once, then walks the stack from the top, telling each screen whether a screen above already took
 * input and whether a non-popup screen above covers it. Draw walks bottom up so higher screens
 * paint over lower ones. Both loops work on copies, so screens can add or remove screens while
 * running.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XDL.Framework.Input;

namespace XDL.Framework.Screens
{
    /// <summary>
    /// Keeps the stack of screens: updates them top down, gives input to the topmost active one,
    /// tells the others whether they are covered, and draws the visible ones bottom up.
    /// </summary>
    public class ScreenManager : DrawableGameComponent
    {
        /// <summary>
        /// Ordered bottom to top; the last entry is the topmost screen.
        /// </summary>
        List<GameScreen> m_screens = new List<GameScreen>();
        InputState m_input = new InputState();
        Texture2D m_blankTexture;
        bool m_isInitialized;

        internal SpriteBatch SpriteBatch { get; private set; }

        public ScreenManager(Game game)
            : base(game)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            // From here on, AddScreen and RemoveScreen load and unload content at once; before
            // this, LoadContent loads every screen already in the list.
            m_isInitialized = true;
        }

        protected override void LoadContent()
        {
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            m_blankTexture = Game.Content.Load<Texture2D>("Blank");
            foreach (GameScreen screen in m_screens)
                screen.LoadContent();
        }

        protected override void UnloadContent()
        {
            foreach (GameScreen screen in m_screens)
                screen.UnloadContent();
        }

        public T GetService<T>()
        {
            return (T)Game.Services.GetService(typeof(T));
        }

        public override void Update(GameTime gameTime)
        {
            m_input.Update();

            bool otherScreenHasFocus = false;
            bool coveredByOtherScreen = false;
            // Screens added or removed while updating take effect from the next frame.
            var screens = new List<GameScreen>(m_screens);
            for (int i = screens.Count - 1; i >= 0; i--)
            {
                GameScreen screen = screens[i];
                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                // Screens that are transitioning off or hidden neither take input nor cover
                // anything. With a stack of Background, Menu and a popup, the popup takes input.
                // Menu gets otherScreenHasFocus true but is not covered. Background is covered
                // because Menu is not a popup.
                if (screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Active)
                {
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(gameTime, m_input);
                        otherScreenHasFocus = true;
                    }
                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (GameScreen screen in m_screens.ToArray())
            {
                // Hidden screens are skipped; every other state, transitions included, draws.
                if (screen.ScreenState != ScreenState.Hidden)
                    screen.Draw(gameTime);
            }
        }

        public void AddScreen(GameScreen screen)
        {
            screen.ScreenManager = this;
            if (m_isInitialized)
                screen.LoadContent();
            m_screens.Add(screen);
        }

        public void RemoveScreen(GameScreen screen)
        {
            if (m_isInitialized)
                screen.UnloadContent();
            m_screens.Remove(screen);
        }

        public GameScreen[] GetScreens()
        {
            return m_screens.ToArray();
        }

        /// <summary>
        /// Darkens the whole view: 0 leaves it as it is, 255 makes it black.
        /// </summary>
        public void FadeBackBufferToBlack(int alpha)
        {
            Viewport viewport = GameServices.Viewport;
            SpriteBatch.Begin();
            // Black is scaled by alpha/255, so 128 gives about half-transparent black over the
            // stretched blank texture.
            SpriteBatch.Draw(m_blankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height), Color.Black * (alpha / 255f));
            SpriteBatch.End();
        }
    }
}
