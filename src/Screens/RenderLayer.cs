/*
 * Draws one frame of the World with a single SpriteBatch, back to front: background, crate, NPCs,
 * players with their held weapons, the weapon-system renderers, foreground, crate messages and
 * finally the crate score. A private ContentManager loads every sprite and font, including one
 * texture per weapon keyed by the weapon's settings name. The SpriteBatch and ContentManager are
 * shared with each registered ballistic weapon renderer, whose Draw runs inside this class's
 * Begin/End pair. Update emits flame particles over the level's fire tiles on a fixed timer and
 * forwards Update to the weapon renderers. The World comes from GameServices in the constructor,
 * so it must be registered before this is built.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using XDL.Framework;
using XDL.Framework.Particles;
using XDL.Framework.Weapons;
using JumpNFight.Simulation;
using JumpNFight.Weapons;

namespace JumpNFight.Screens
{
    class RenderLayer : DrawableGameComponent
    {
        /// <summary>
        /// Private alias that RegisterWeaponRenderer hands to each weapon renderer.
        /// </summary>
        private ContentManager Content { get { return m_content; } }
        private ContentManager m_content;

        private SpriteBatch spriteBatch;
        private SpriteFont m_debugFont;
        private SpriteFont m_messageFont;
        private SpriteFont m_crateScoreFont;
        private Texture2D m_blankTexture;
        /// <summary>
        /// Indexed by player ID, so only IDs 0 and 1 have textures.
        /// </summary>
        private Texture2D[] m_playerTextures = new Texture2D[2];
        private Texture2D[] m_idlePlayerTextures = new Texture2D[2];
        /// <summary>
        /// Indexed by npc.NPCType, so only types 0 to 2 have textures.
        /// </summary>
        private Texture2D[] m_badGuyTextures = new Texture2D[3];
        private Texture2D m_crateTexture;

        private World m_world;
        /// <summary>
        /// Fire particles are emitted in bursts every 0.12 s rather than every frame.
        /// </summary>
        private Timer m_fireTimer = new Timer(TimeSpan.FromSeconds(0.12));
        private ParticleSystem m_baseFire;

        /// <summary>
        /// Filled once in LoadContent; Draw looks up the held weapon here, so any weapon a player
        /// holds must appear in World.Weapons.
        /// </summary>
        private Dictionary<string, Texture2D> m_weaponImageByName = new Dictionary<string, Texture2D>();

        private List<BalisticWSRendererBase> m_weaponRenderers = new List<BalisticWSRendererBase>(8);

        public RenderLayer(Game game)
            : base(game)
        {
            // A private ContentManager lets UnloadContent free these assets on its own.
            m_content = new ContentManager(game.Services);
            m_content.RootDirectory = "Content";

            // World must already be a registered service; GameplayScreen builds this layer after
            // starting the World.
            m_world = GameServices.GetService<World>();
        }

        protected override void LoadContent()
        {
            this.spriteBatch = new SpriteBatch(Game.GraphicsDevice);

            m_playerTextures[0] = Content.Load<Texture2D>("RedHair");
            m_idlePlayerTextures[0] = Content.Load<Texture2D>("RedHairIdle");
            m_playerTextures[1] = Content.Load<Texture2D>("YellowHair");
            m_idlePlayerTextures[1] = Content.Load<Texture2D>("YellowHairIdle");
            m_badGuyTextures[0] = Content.Load<Texture2D>("GreenGundam");
            m_badGuyTextures[1] = Content.Load<Texture2D>("RedGundam");
            m_badGuyTextures[2] = Content.Load<Texture2D>("FlyingRobot");
            m_blankTexture = Content.Load<Texture2D>("Blank");
            m_debugFont = Content.Load<SpriteFont>("Debug");
            m_messageFont = Content.Load<SpriteFont>("Fonts/Message");
            m_crateScoreFont = Content.Load<SpriteFont>("Fonts/CrateScore");

            m_crateTexture = Content.Load<Texture2D>("Crate");

            // Taken from GameServices rather than loaded through this ContentManager.
            m_baseFire = GameServices.GetService<ParticleSystem>("Particles/FireBase");

            foreach (IWeapon weapon in m_world.Weapons)
            {
                string name = weapon.Settings.Name;
                // Dictionary.Add throws on a duplicate key, so each weapon needs a distinct
                // Settings.Name; the same name is the texture asset to load.
                m_weaponImageByName.Add(name, Content.Load<Texture2D>(name));
            }

            {
                BalisticWSRendererBase wsRenderer = new GrenadeLauncherWSRenderer(Game);
                RegisterWeaponRenderer(wsRenderer);
            }
            {
                BalisticWSRendererBase wsRenderer = new DiscGunWSRenderer(Game);
                RegisterWeaponRenderer(wsRenderer);
            }
            {
                BalisticWSRendererBase wsRenderer = new LandMineWSRenderer(Game);
                RegisterWeaponRenderer(wsRenderer);
            }
            
            base.LoadContent();
        }

        private void RegisterWeaponRenderer(BalisticWSRendererBase wsRenderer)
        {
            // The batch and content are assigned before Initialize is called, and because the
            // batch is shared, the renderer's draws land inside this layer's Begin/End.
            wsRenderer.SpriteBatch = spriteBatch;
            wsRenderer.Content = Content;
            wsRenderer.Initialize();
            m_weaponRenderers.Add(wsRenderer);
        }

        protected override void UnloadContent()
        {
            base.UnloadContent();

            // Frees every asset this layer loaded through its own ContentManager.
            m_content.Unload();
        }

        static Random g_rnd = new Random();

        public override void Update(GameTime gameTime)
        {
            m_fireTimer.Update(gameTime);
            if (m_fireTimer.IsSignaled)
            {
                foreach (var tile in m_world.Level.FireTiles)
                {
                    // Each burst adds 16 particles per fire tile at a random x across the tile's
                    // pixel width, 5 pixels above its bottom edge. For tile (3,7) that is x
                    // between 3*UnitToPixel and 4*UnitToPixel and y = 8*UnitToPixel - 5.
                    int numParticles = 16;
                    for (int i = 0; i < numParticles; ++i)
                    {
                        float x = MathHelper.Lerp(tile.X * World.UnitToPixel, (tile.X + 1) * World.UnitToPixel, (float) g_rnd.NextDouble());
                        m_baseFire.AddParticle(new Vector3(x, (tile.Y + 1) * World.UnitToPixel - 5, 0), Vector3.Zero);
                    }
                }
                // Reset restarts the interval after each burst.
                m_fireTimer.Reset();
            }

            // Weapon renderers are updated after the fire effect, and their drawing happens later
            // inside Draw's batch.
            foreach (var weaponRenderer in m_weaponRenderers) weaponRenderer.Update(gameTime);

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // Deferred draws in the order of the calls below, back to front.
            // PointClamp keeps the pixel art sharp when it is scaled up.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            // First draw the background
            spriteBatch.Draw(m_world.Map.Background, new Rectangle(0, 0, m_world.Width * World.UnitToPixel, m_world.Height * World.UnitToPixel), Color.White);

            // ... then render the crates - they may be behind the actual level
            spriteBatch.Draw(m_crateTexture,
                new Rectangle(m_world.Crate.Tile.X * World.UnitToPixel, m_world.Crate.Tile.Y * World.UnitToPixel, World.UnitToPixel, World.UnitToPixel),
                Color.White);

            // ... then render the NPCs
            foreach (var npc in m_world.NPCs)
            {
                // Sprite sheets are drawn at double scale: source frames are width/2 wide, and
                // destinations are width wide and 2*texture.Height tall.
                int width = npc.Moveable.Width;
                int height = npc.Moveable.Height;
                // The rotation origin is in source-texture pixels, so width/4 is the horizontal
                // middle of a width/2 frame.
                Vector2 origin = new Vector2(width / 4, height / 4);

                Vector2 position = new Vector2(npc.Moveable.X, npc.Moveable.Y);

                int frameIndex = 0;
                if (npc.IsAlive)
                {
                    // Plays 25 frames per second over a 6-frame strip, offset by ID so NPCs do not
                    // animate in step. At 2.0 s with ID 3, (50 + 3) % 6 = 5. Dead NPCs stay on
                    // frame 0.
                    frameIndex = ((int)(25 * gameTime.TotalGameTime.TotalSeconds) + npc.ID) % 6;
                }

                float angle = 0;
                if (!npc.IsAlive)
                {
                    // A dead NPC spins at one radian per second since its last hit.
                    angle = (float)(gameTime.TotalGameTime.TotalSeconds - npc.LastHitTime.TotalSeconds);
                }

                Color color = Color.White;
                // Tints the NPC red for 0.15 s after each hit.
                if (gameTime.TotalGameTime.TotalSeconds - npc.LastHitTime.TotalSeconds < 0.15) color = Color.Red;

                Texture2D texture = m_badGuyTextures[npc.NPCType];

                if (npc.IsSliced)
                {
                    // Sliced bodies barely rotate: it takes 100 s after the hit to reach 1 radian.
                    angle *= .01f;

                    origin = new Vector2(width / 4, height / 4);

                    // Upper piece: the top texture.Height - sliceHeight/2 rows of frame 0, drawn 8
                    // pixels up like the intact sprite.
                    int sliceHeight = npc.Sliceable.SliceHeight;
                    spriteBatch.Draw(texture,
                        new Rectangle((int)position.X, (int)position.Y - 8, width, 2 * texture.Height - sliceHeight),
                        new Rectangle(0, 0, width / 2, texture.Height - sliceHeight / 2),
                        color,
                        angle,
                        origin,
                        npc.IsRunningRight ? SpriteEffects.None : SpriteEffects.FlipHorizontally,
                        0.0f);

                    // Lower piece: the remaining sliceHeight/2 rows, placed at the Sliceable
                    // position and turned the opposite way. A negative y origin puts the pivot
                    // above the piece; texture height 32 with sliceHeight 8 gives -12.
                    origin = new Vector2(width / 4, -texture.Height / 2 + sliceHeight / 2);
                    spriteBatch.Draw(texture,
                        new Rectangle((int)npc.Sliceable.X, (int)npc.Sliceable.Y - sliceHeight / 2, width, sliceHeight),
                        new Rectangle(0, texture.Height - sliceHeight / 2, width / 2, sliceHeight / 2),
                        color,
                        -angle,
                        origin,
                        npc.IsRunningRight ? SpriteEffects.None : SpriteEffects.FlipHorizontally,
                        0.0f);
                }
                else
                {
                    // Intact NPC: frame frameIndex of a horizontal strip, drawn 8 pixels above
                    // Moveable Y at double scale.
                    spriteBatch.Draw(texture,
                        new Rectangle((int)position.X, (int)position.Y - 8, width, 2 * texture.Height),
                        new Rectangle(frameIndex * width / 2, 0, width / 2, texture.Height),
                        color,
                        angle,
                        origin,
                        npc.IsRunningRight ? SpriteEffects.None : SpriteEffects.FlipHorizontally,
                        0.0f);
                }
            }

            // ... now the players
            foreach (var player in m_world.Players)
            {
                // Inactive players are skipped entirely, including their weapon.
                if (!player.IsActive) continue;
                // Player position is the top-left corner computed from the centre, unlike NPCs,
                // which use Moveable X/Y directly.
                Vector2 position = new Vector2(player.Position.X - player.Width / 2, player.Position.Y - player.Height / 2);

                int frameIndex = 0;
                // The running cycle only plays when |VX| exceeds 3, at 18 frames per second over 7
                // frames; otherwise it stays on frame 0.
                if (Math.Abs(player.Moveable.VX) > 3.0f)
                {
                    frameIndex = ((int)(18 * gameTime.TotalGameTime.TotalSeconds) + player.ID) % 7;
                }

                float angle = 0;
                if (!player.IsAlive)
                {
                    angle = (float)(gameTime.TotalGameTime.TotalSeconds - player.LastHitTime.TotalSeconds);
                }

                // Idle figure when standing still, running figure otherwise
                int animationOffset = 0;
                Texture2D texture = null;
                // Idle when squared speed is at most 0.5 (speed about 0.71). This replaces
                // frameIndex with a 10 fps cycle and leaves animationOffset at 0.
                if (player.Moveable.Velocity.LengthSquared() <= .5f)
                {
                    texture = m_idlePlayerTextures[player.ID];
                    frameIndex = ((int)(10 * gameTime.TotalGameTime.TotalSeconds) + player.ID) % 7;
                }
                else
                {
                    texture = m_playerTextures[player.ID];
                    if (player.IsAlive)
                    {
                        // Ping-pong bob for the gun: frames 0 to 6 give offsets 0, 1, 2, 3, 3, 2,
                        // 1.
                        animationOffset = frameIndex < 4 ? frameIndex : 7 - frameIndex;
                    }
                }

                // Same two-piece split as for sliced NPCs, but without the 8-pixel lift or the hit
                // tint.
                if (player.IsSliced)
                {
                    int width = player.Moveable.Width;
                    int height = player.Moveable.Height;

                    angle *= .01f;

                    Vector2 origin = new Vector2(width / 4, height / 4);

                    int sliceHeight = player.Sliceable.SliceHeight;
                    spriteBatch.Draw(texture,
                        new Rectangle((int)position.X, (int)position.Y, width, 2 * texture.Height - sliceHeight),
                        new Rectangle(0, 0, width / 2, texture.Height - sliceHeight / 2),
                        Color.White,
                        angle,
                        origin,
                        player.IsRunningRight ? SpriteEffects.None : SpriteEffects.FlipHorizontally,
                        0.0f);

                    origin = new Vector2(width / 4, -texture.Height / 2 + sliceHeight / 2);
                    spriteBatch.Draw(texture,
                        new Rectangle((int)player.Sliceable.X, (int)player.Sliceable.Y - sliceHeight / 2, width, sliceHeight),
                        new Rectangle(0, texture.Height - sliceHeight / 2, width / 2, sliceHeight / 2),
                        Color.White,
                        -angle,
                        origin,
                        player.IsRunningRight ? SpriteEffects.None : SpriteEffects.FlipHorizontally,
                        0.0f);
                }
                else
                {
                    // Intact players use fixed 16x16 frames scaled to 32x32 and ignore the death
                    // angle. frameIndex % 6 wraps frame 6 back to 0.
                    spriteBatch.Draw(texture,
                        new Rectangle((int)position.X, (int)position.Y, 32, 32),
                        new Rectangle((frameIndex % 6) * 16, 0, 16, 16),
                        Color.White,
                        0.0f,
                        Vector2.Zero,
                        player.IsRunningRight ? SpriteEffects.None : SpriteEffects.FlipHorizontally,
                        0.0f);
                }

                // Draw gun, if applicable
                if (player.Weapon != null)
                {
                    int verticalAdjustment = 0;
                    // The weapon named "LightSaber" is drawn 8 pixels higher, and pushed 6 more
                    // offset steps (12 pixels) outward.
                    if (player.Weapon.Settings.Name == "LightSaber")
                    {
                        verticalAdjustment = 8;
                        animationOffset += 6;
                    }

                    // The indexer throws if the held weapon's name was not loaded in LoadContent.
                    Texture2D img = m_weaponImageByName[player.Weapon.Settings.Name];

                    int firingFrame = 0;
                    // A zero duration means no firing animation, and this check also avoids
                    // dividing by zero.
                    if (player.Weapon.Settings.FireAnimationDuration != TimeSpan.Zero)
                    {
                        // The fraction of the fire animation elapsed since the last shot. 0.05 s
                        // into a 0.2 s animation gives 0.25, and with a 64-pixel-wide strip of 4
                        // frames that gives firingFrame 1.
                        double firingAnimationTime = (gameTime.TotalGameTime.TotalSeconds - player.LastFireTime.TotalSeconds) /
                            player.Weapon.Settings.FireAnimationDuration.TotalSeconds;
                        // Outside the range 0 to 1 the weapon shows frame 0.
                        if (firingAnimationTime >= 0 && firingAnimationTime < 1.0)
                        {
                            // The firing strip is 16-pixel frames laid out horizontally.
                            int numFrames = img.Width / 16;
                            firingFrame = (int)(firingAnimationTime * numFrames);
                        }
                    }

                    // The weapon sits half a player width ahead of the top-left position plus
                    // twice animationOffset, on the right when facing right and on the left,
                    // mirrored, otherwise.
                    spriteBatch.Draw(img,
                        new Rectangle((int)position.X + (player.IsRunningRight ? player.Width/2 + 2*animationOffset : -player.Width/2 - 2*animationOffset), 
                            (int)position.Y - verticalAdjustment, 32, 32),
                        new Rectangle(firingFrame * 16, 0, 16, 16),
                        Color.White,
                        0.0f,
                        Vector2.Zero,
                        player.IsRunningRight ? SpriteEffects.None : SpriteEffects.FlipHorizontally,
                        0.0f);
                }
            }

            // ... now render the weapon rendering systems...
            foreach (var weaponRenderer in m_weaponRenderers)
            {
                // These draws fall between the players and the foreground in the shared batch.
                weaponRenderer.Draw(gameTime);
            }

            // ...finally render the foreground, which is on top of everything
            spriteBatch.Draw(m_world.Map.Foreground, new Rectangle(0, 0, m_world.Width * World.UnitToPixel, m_world.Height * World.UnitToPixel), Color.White);

            // ... render messages
            const float kScale = 2.0f;

            foreach (CrateMessage message in m_world.Messages)
            {
                // Measured at the same 2x scale so the text is centred on message.Position.X.
                Vector2 msgSize = m_messageFont.MeasureString(message.Message) * kScale;
                // A black copy 2 pixels right and down makes a drop shadow under the white text
                // drawn next.
                spriteBatch.DrawString(m_messageFont,
                    message.Message,
                    new Vector2(message.Position.X - (msgSize.X / 2) + 2, message.Position.Y + 2),
                    Color.Black,
                    0,
                    Vector2.Zero,
                    kScale,
                    SpriteEffects.None,
                    0);

                spriteBatch.DrawString(m_messageFont,
                    message.Message,
                    new Vector2(message.Position.X - (msgSize.X / 2), message.Position.Y),
                    Color.White,
                    0,
                    Vector2.Zero,
                    kScale,
                    SpriteEffects.None,
                    0);
            }

            // ... render crate score
            {
                string score = m_world.CrateScore.ToString();

                const float crateScale = 12.0f;
                // Using the scaled width centres the score on x = 384; y starts at -28.
                Vector2 size = crateScale * m_crateScoreFont.MeasureString(score);
                Vector2 origin = new Vector2(384 - size.X / 2, -28);

                spriteBatch.DrawString(m_crateScoreFont,
                    score,
                    origin,
                    Color.Black,
                    0,
                    Vector2.Zero,
                    crateScale,
                    SpriteEffects.None,
                    0);

                // The white copy sits 4 pixels above the black one, which shows as a dark edge
                // below it.
                origin -= new Vector2(0, 4);
                spriteBatch.DrawString(m_crateScoreFont,
                    score,
                    origin,
                    Color.White,
                    0,
                    Vector2.Zero,
                    crateScale,
                    SpriteEffects.None,
                    0);
            }

            spriteBatch.End();
        }

        public void Stop()
        {
        }
    }
}
