/*
 * Runs the title menu: two large title words and PLAY, OPTIONS and EXIT items, drawn over a
 * background texture with heart particles rising from a fixed point. LoadContent builds the pixel
 * camera and gets the shared particle collection, sprite batch and heart system, so it has to run
 * before Update or Draw touches them. PLAY goes through the loading screen to a new gameplay
 * screen. OPTIONS pushes a popup. EXIT and cancel both open a confirmation box, and only accepting
 * that box exits the game.
 */
using System;
using XDL.Framework.Particles;
using JumpNFight.Simulation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XDL.Framework;
using XDL.Framework.Screens;

namespace JumpNFight.Screens
{
    class MainMenuScreen : MenuScreen
    {
        float sliceHeight = 12;

        public MainMenuScreen()
        {
            // Slow fading with this menu
            TransitionOnTime = TimeSpan.FromSeconds(1.0);
            TransitionOffTime = TimeSpan.FromSeconds(1.0);

            // The two title text blocks are added to Controls before the three menu items.
            var crate = new TextBlock("Crate");
            crate.Scale = 2;
            crate.FontName = "Fonts/TitleHeader";

            Controls.Add(crate);

            var mania = new TextBlock("Mania");
            mania.Scale = 2;
            mania.FontName = "Fonts/TitleHeader";

            Controls.Add(mania);
            var playGameMenuEntry = new MenuItem("PLAY");
            var optionsGameMenuEntry = new MenuItem("OPTIONS");
            var exitMenuEntry = new MenuItem("EXIT");

            playGameMenuEntry.Scale = 2;
            optionsGameMenuEntry.Scale = 2;
            exitMenuEntry.Scale = 2;

            // Hook up menu event handlers
            playGameMenuEntry.Selected += PlayGameMenuEntrySelected;
            optionsGameMenuEntry.Selected += OptionsGameMenuEntrySelected;
            exitMenuEntry.Selected += ExitMenuEntrySelected;

            // Add entries to the menu
            Controls.Add(playGameMenuEntry);
            Controls.Add(optionsGameMenuEntry);
            Controls.Add(exitMenuEntry);
        }

        void PlayGameMenuEntrySelected(object sender, EventArgs e)
        {
            // The gameplay screen is not built here; LoadGameplayScreen is passed as the callback
            // that LoadingScreen.Load invokes.
            LoadingScreen.Load(ScreenManager, LoadGameplayScreen, true);
       }

        void OptionsGameMenuEntrySelected(object sender, EventArgs e)
        {
            var screen = new OptionsPopup();

            ScreenManager.AddScreen(screen);
        }

        /// <summary>
        /// ScreenManager is assigned before Initialize, so the new screen already has its manager
        /// while it initializes; only after that is it added to the manager.
        /// </summary>
        void LoadGameplayScreen(object sender, EventArgs e)
        {
            var gameplayScreen = new GameplayScreen();

            gameplayScreen.ScreenManager = ScreenManager;
            gameplayScreen.Initialize();
            
            ScreenManager.AddScreen(gameplayScreen);
        }

        /// <summary>
        /// EXIT routes through OnCancel, so the button and the cancel input end in the same
        /// confirmation box.
        /// </summary>
        void ExitMenuEntrySelected(object sender, EventArgs e)
        {
            OnCancel();
        }

        /// <summary>
        /// Overrides cancel so that it opens an "Exit Game?" box instead of closing the screen; the
        /// game exits only from ExitMessageBoxAccepted.
        /// </summary>
        protected override void OnCancel()
        {
            var confirmExitMessageBox = new MessageBoxScreen("Exit Game?");

            confirmExitMessageBox.Accepted += ExitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmExitMessageBox);
        }

        void ExitMessageBoxAccepted(object sender, EventArgs e)
        {
            ScreenManager.Game.Exit();
        }

        Texture2D m_backgroundTexture = null;
        
        public override void LoadContent()
        {
            var viewport = GameServices.Viewport;

            // Maps pixel coordinates to clip space with (0,0) at the top left and y growing
            // downward, sized to the current viewport.
            var projectionTransform =
                Matrix.CreateOrthographicOffCenter(0, viewport.Width,
                viewport.Height, 0, 0, 1);

            // Shifts everything by half a pixel before projecting, and the product is stored as
            // the camera projection.
            var halfPixelOffset = Matrix.CreateTranslation(-0.5f, -0.5f, 0);

            m_projectionTransform = halfPixelOffset * projectionTransform;

            m_particleManager = ScreenManager.GetService<ParticleSystemCollection>();
            m_particleManager.SetCamera(m_viewTransform, m_projectionTransform);
            
            m_spriteBatch = new SpriteBatch(ScreenManager.GraphicsDevice);
            m_backgroundTexture = GameServices.LoadContent<Texture2D>("Background");

            m_heartPS = GameServices.GetService<ParticleSystem>("Particles/Hearts");

            base.LoadContent();
        }

        ParticleSystem m_heartPS;
        ParticleSystemCollection m_particleManager;
        Matrix m_projectionTransform;
        Matrix m_viewTransform = Matrix.Identity;

        SpriteBatch m_spriteBatch;

        /// <summary>
        /// One-second period: a heart is emitted each time it signals.
        /// </summary>
        Timer m_timer = new Timer(TimeSpan.FromSeconds(1));

        public override Rectangle GetDrawArea()
        {
            return new Rectangle(12, 12, 400, 400);
        }
         
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // While the screen is exiting, particles are cleared and no hearts are spawned or
            // updated.
            if (IsExiting)
            {
                m_particleManager.Clear();
            }
            else
            {
                m_timer.Update(gameTime);

                if (m_timer.IsSignaled)
                {
                    // The heart starts at pixel (431, 416) with direction -Y, which points up
                    // because y grows downward in this projection.
                    m_heartPS.AddParticle(new Vector3(431, 416, 0), -Vector3.UnitY);
                    // Resetting restarts the one-second wait, so one heart is emitted per second.
                    m_timer.Reset();
                }

                m_particleManager.Update(gameTime);
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            m_spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp,
                DepthStencilState.Default, RasterizerState.CullNone);
            
            // The background is drawn at the origin at its native size, untinted.
            m_spriteBatch.Draw(m_backgroundTexture, Vector2.Zero, Color.White);

            m_spriteBatch.End();
            // The camera is set again each frame, because the gameplay screen sets its own on the
            // same particle collection.
            m_particleManager.SetCamera(m_viewTransform, m_projectionTransform);
            m_particleManager.Draw(gameTime);
            
            base.Draw(gameTime);
        }
    }
}
