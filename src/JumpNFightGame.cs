#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using JumpNFight.Simulation;

using XDL.Framework;
using XDL.Framework.Messaging;
using XDL.Framework.Screens;
using System.IO;
using XDL.Framework.Particles;
using JumpNFight.Screens;

#endregion

namespace JumpNFight
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class JumpNFightGame : Game
    {
        private RenderTarget2D m_renderTexture;
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        AudioManager audioManager;
        private World m_world;

        private ScreenManager screenManager;
        private ParticleSystemCollection m_particleManager;
        public JumpNFightGame()
        {
            Window.Title = "Crate Mania";
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferMultiSampling = false;
            graphics.SynchronizeWithVerticalRetrace = true;
            // Variable time step: updates get real elapsed time, so movement code must scale by
            // ElapsedGameTime.
            IsFixedTimeStep = false;
            // The back buffer matches the desktop resolution, so the fixed-size render target is
            // letterboxed or pillarboxed to fit it.
            graphics.PreferredBackBufferWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
            graphics.PreferredBackBufferHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
            graphics.IsFullScreen = true;

            Content.RootDirectory = "Content";

            
            //--------------------------------------------
            GameServices.EnableNamedServices(this);

            // All game drawing targets this fixed 768x512 virtual resolution; Draw scales it to
            // the real back buffer afterwards.
            GameServices.Viewport = new Viewport(0, 0, 768, 512);
            GameServices.RegisterContentFolder("Content");

            // the screen mangager manages which screen is displayed
            screenManager = new ScreenManager(this);
            Components.Add(screenManager);
            Services.AddService(typeof(ScreenManager), screenManager);

            audioManager = new AudioManager(this, "Content\\Sounds\\JumpNFight.xgs", "Content\\Sounds\\Music.xwb", "Content\\Sounds\\Waves.xwb", "Content\\Sounds\\Sounds.xsb");
            Services.AddService(typeof(AudioManager), audioManager);
        }


        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // display the background screen
            screenManager.AddScreen(new BackgroundScreen());
            base.Initialize();
        }

        /// <summary>
        /// Load your graphics content.
        /// </summary>
        protected override void LoadContent()
        {
            // load graphics content for the menu screen
            //--------------------------------------------

            // create a new sprite batch
            spriteBatch = new SpriteBatch(GraphicsDevice);


            // create a render target
            m_renderTexture = new RenderTarget2D(GraphicsDevice, GameServices.Viewport.Width, GameServices.Viewport.Height);

            // Particle Systems
            //----------------------
            List<string> fileNames = Content.Load<List<string>>("Manifest");
            // Only extension-less entries under "Particles/" are particle systems; files with an
            // extension in the manifest are skipped.
            var particleFiles = from file in fileNames
                                where Path.HasExtension(file) == false && 
                                      file.StartsWith("Particles/")
                                select file;

            m_particleManager = new ParticleSystemCollection(this,
                                                             Content, 
                                                             particleFiles.ToArray());
            m_particleManager.Initialize();
            m_particleManager.SetViewport(GameServices.Viewport);
            Services.AddService(typeof(ParticleSystemCollection), m_particleManager);


            // the world
            TileMap map = GameServices.LoadContent<TileMap>("Level1");
            // The map must be initialized before World is built from it.
            map.Initialize(screenManager.Game);
            
            m_world = new World(this, map);
            m_world.Initialize();

            // World is registered as a service before LoadContent and before any weapon system's
            // Initialize, which looks it up with GetService.
            Services.AddService(typeof(World), m_world);
            m_world.LoadContent();

            // The main menu is added after the world exists, so screens opened from it can resolve
            // World.
            MainMenuScreen mainMenu = new MainMenuScreen();
            screenManager.AddScreen(mainMenu);
        }


        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Queued events are dispatched before components update, so handlers see them in the
            // same frame they were posted.
            GameServices.EventDispatcher.Update(gameTime);

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Components draw into the fixed-size render target, not the back buffer.
            GraphicsDevice.SetRenderTarget(m_renderTexture);
            GraphicsDevice.Clear(Color.Black);
          
            base.Draw(gameTime);

            // Switching back to the back buffer before the scaled blit; the render target must not
            // be bound while it is sampled.
            GraphicsDevice.SetRenderTarget(null);

            var viewport = GraphicsDevice.Viewport;

            GraphicsDevice.Clear(Color.Black);
            // PointClamp keeps pixel art sharp when scaling up; Opaque ignores alpha since the
            // target is fully redrawn.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            
            // A screen wider than the render target's 3:2 fits its height, a narrower one its width.
            var hasWideRatio = viewport.Width * m_renderTexture.Height > viewport.Height * m_renderTexture.Width;

            int width = viewport.Width;
            int height = viewport.Height;
            int offsetX = 0;
            int offsetY = 0;

            if (hasWideRatio)
            {
                // Fit height, scale width by the 3:2 ratio and centre horizontally, e.g. 1920x1080
                // gives width 1620 and offsetX 150.
                width = (m_renderTexture.Width * viewport.Height) / m_renderTexture.Height;
                offsetX = (viewport.Width - width) / 2;
            }
            else
            {
                // Fit width and centre vertically, e.g. 1080x1920 gives height 720 and offsetY
                // 600.
                height = (m_renderTexture.Height * viewport.Width) / m_renderTexture.Width;
                offsetY = (viewport.Height - height) / 2;
            }

            // The world's shake offset moves the whole scaled image, so the shake size is in
            // screen pixels.
            spriteBatch.Draw(m_renderTexture, new Rectangle(offsetX + (int)m_world.ShakeForce.X, offsetY + (int)m_world.ShakeForce.Y, width, height), Color.White);
            
            spriteBatch.End();
        }
    }
}
