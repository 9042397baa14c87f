/*
 * Runs the in-game screen: it starts the shared World simulation, then each frame drives the
 * world, its RenderLayer and the particle collection, and routes input from two gamepads into
 * World calls. Initialize pulls services through ScreenManager, so it must run after the screen is
 * attached to one; it also builds the projection used for particle drawing. While a pause or
 * game-over popup covers the screen, Update keeps simulating unless m_isPaused is set, and once
 * the screen is exiting it stops everything. Popup events flip m_isPaused and m_gameOver, restart
 * the world or go back to the main menu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XDL.Framework;
using XDL.Framework.Screens;
using XDL.Framework.Input;
using XDL.Framework.Particles;
using JumpNFight.Simulation;
using JumpNFight.Screens;
using JumpNFight.Weapons;

namespace JumpNFight.Screens
{
    class GameplayScreen : GameScreen
    {
        public GameplayScreen()
        {
            // Both fades last half a second; Draw turns the transition position into a fade to
            // black.
            TransitionOnTime = TimeSpan.FromSeconds(0.5f);
            TransitionOffTime = TimeSpan.FromSeconds(0.5f);
        }

        public void Initialize()
        {
            Viewport viewport = GameServices.Viewport;
            // Maps pixel coordinates to clip space with y growing downward: top edge 0, bottom
            // edge viewport.Height, depth 0 to 1.
            Matrix orthoMatrix = Matrix.CreateOrthographicOffCenter(0, viewport.Width, viewport.Height, 0, 0, 1);

            // Adjust the matrix - so that pixels match properly.

            Matrix halfPixelOffset = Matrix.CreateTranslation(-0.5f, -0.5f, 0);
            // XNA multiplies row vectors, so the half-pixel shift is applied before the
            // orthographic projection.
            m_projectionTransform = halfPixelOffset * orthoMatrix;

            m_particleManager = ScreenManager.GetService<ParticleSystemCollection>();
            // The camera is set here and again in Draw each frame, with the same two matrices.
            m_particleManager.SetCamera(m_viewTransform, m_projectionTransform);

            m_audio = GameServices.GetService<AudioManager>();

            m_world = GameServices.GetService<World>();
            // Start is called here and again in OnExit on restart, where it follows a Stop.
            m_world.Start();

            m_worldRenderer = new RenderLayer(ScreenManager.Game);
            m_worldRenderer.Initialize();
        }

        public override void LoadContent()
        {
            m_content = new ContentManager(ScreenManager.Game.Services, "Content");
            base.LoadContent();
        }

        public override void UnloadContent()
        {
            m_content.Unload();
            base.UnloadContent();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (IsExiting)
            {
                // Gameplay must be actively removed - otherwise updates will carry on..
                m_world.Stop();
                // This branch returns before any simulation step, so nothing advances during the
                // fade-out.
                m_worldRenderer.Stop();
                m_audio.StopMusic();
                m_particleManager.Clear();
                return;
            }

            // Gameplay screen is always the base screen. If another screen is active, stop vibration and only keep updating while not paused
            if (otherScreenHasFocus || coveredByOtherScreen)
            {
                // Only players One and Two are handled, matching the two-iteration loop in
                // HandleInput.
                for (int index = 0; index < 2; ++index)
                {
                    GamePad.SetVibration((PlayerIndex)index, 0, 0);
                }

                // Only the pause popup sets m_isPaused, so the world keeps running behind the
                // game-over popup but freezes behind the pause menu.
                if (!m_isPaused)
                {
                    m_particleManager.Update(gameTime);
                    m_world.Update(gameTime);
                    m_worldRenderer.Update(gameTime);
                }
                return;
            }

            // The timer only advances while this screen has focus, and music is requested once it
            // signals after 250 ms.
            m_musicTimer.Update(gameTime);
            if (m_musicTimer.IsSignaled)
            {
                m_audio.PlayMusic("BackgroundMusic");
            }

            // Do popup if the game is over
            if (!m_gameOver && m_world.IsGameOver)
            {
                // Set before the popup is added, so only one popup appears per game over;
                // HandleInput ignores players until OnExit clears the flag.
                m_gameOver = true;
                GameOverPopup popup = new GameOverPopup();
                popup.OnExit += OnExit;
                ScreenManager.AddScreen(popup);
            }

            m_particleManager.Update(gameTime);
            m_world.Update(gameTime);
            m_worldRenderer.Update(gameTime);
        }

        public override void HandleInput(GameTime gameTime, InputState input)
        {
            // Look for 'Esc' key to pop up a 'pause' screen
            if (input.PauseGame)
            {
                // The pause popup takes focus, so Update's covered branch sees this flag and stops
                // stepping the world until OnClose clears it.
                m_isPaused = true;
                PausePopup pause = new PausePopup();
                pause.OnClose += delegate(object o, EventArgs e) { m_isPaused = false; };
                // Exiting from pause goes through a loading screen that calls QuitToMainMenu,
                // which loads the menu through a second loading screen.
                pause.OnExitToMainMenu += delegate(object o, EventArgs e) { LoadingScreen.Load(ScreenManager, QuitToMainMenu, false); };
                ScreenManager.AddScreen(pause);
                return;
            }

            for (int index = 0; index < 2; ++index)
            {
                if (!m_gameOver) HandleInput(gameTime, input, (PlayerIndex)index);
            }
        }

        private void QuitToMainMenu(object sender, EventArgs e)
        {
            // The second loading screen's completion callback adds the background and main menu
            // screens.
            LoadingScreen.Load(ScreenManager, LoadMainMenuScreen, false);
        }

        private void LoadMainMenuScreen(object sender, EventArgs e)
        {
            ScreenManager.AddScreen(new BackgroundScreen());
            ScreenManager.AddScreen(new MainMenuScreen());
        }

        private void HandleInput(GameTime gameTime, InputState input, PlayerIndex index)
        {
            if (input.StartGame(index))
            {
                m_world.AddPlayer(index);
            }

            if (m_world.AcceptInput(index))
            {
                Vector2 move = input.Move(index);
                // Only horizontal stick motion moves the player; the vertical component is dropped
                // here.
                m_world.Move(index, new Vector2(move.X, 0));
                // A jump comes from the action button or from move.Y being exactly 1.
                if (input.IsActionPressed(index) || (move.Y == 1))
                {
                    m_world.Jump(index);
                }

                // For single-shot weapons the fire button has to be pressed again for each shot.
                if (input.IsFirePressed(index, m_world.IsSingleShot(index)))
                {
                    m_world.Fire(gameTime, index);
                }
            }
        }

        private void OnExit(object sender, DialogBoxScreen.DialogBoxResultEventArgs e)
        {
            // True restarts in place: stop world and renderer, start the world again and re-arm
            // the game-over popup. False quits to the main menu.
            if (e.Result)
            {
                m_world.Stop();
                m_worldRenderer.Stop();
                m_world.Start();
                m_gameOver = false;
            }
            else
            {
                LoadingScreen.Load(ScreenManager, QuitToMainMenu, false);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            m_worldRenderer.Draw(gameTime);

            // The camera is reapplied every frame before the particles are drawn.
            m_particleManager.SetCamera(m_viewTransform, m_projectionTransform);
            m_particleManager.Draw(gameTime);

            // If the game is transitioning on or off, fade it out to black.
            if (TransitionPosition > 0)
            {
                // The fade amount is 255 minus TransitionAlpha.
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
            }
        }

        // Audio
        private AudioManager m_audio;
        private ContentManager m_content;

        // Rendering
        private RenderLayer m_worldRenderer;
        /// <summary>
        /// Signals 250 ms of focused play after the screen starts; see Update.
        /// </summary>
        private Timer m_musicTimer = new Timer(new TimeSpan(0, 0, 0, 0, 250));
        Matrix m_projectionTransform;
        /// <summary>
        /// The view stays identity because world positions are already screen pixels.
        /// </summary>
        Matrix m_viewTransform = Matrix.Identity;

        // Simulation
        private World m_world;
        /// <summary>
        /// Guards both the single game-over popup and player input; only a restart in OnExit clears
        /// it.
        /// </summary>
        private bool m_gameOver = false;
        private bool m_isPaused = false;

        private ParticleSystemCollection m_particleManager;
    }
}
