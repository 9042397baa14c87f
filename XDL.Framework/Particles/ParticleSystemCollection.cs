/*
 * Owns one particle system per settings asset and drives them all from one place. Initialize loads
 * each settings asset and its texture, creates the system and registers it in GameServices under
 * the asset name. Initialize must therefore run before Update, Draw or Clear, and a repeated asset
 * name makes the registration throw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XDL.Framework.Particles
{
    /// <summary>
    /// Loads the particle systems named by their asset, registers each as a named service under
    /// that name, and updates and draws them together in the camera's space.
    /// </summary>
    public class ParticleSystemCollection
    {
        Game m_game;
        ContentManager m_content;
        string[] m_assets;
        ParticleSystem[] m_systems;
        SpriteBatch m_spriteBatch;
        BasicEffect m_effect;

        public ParticleSystemCollection(Game game, ContentManager content, string[] assets)
        {
            m_game = game;
            m_content = content;
            m_assets = assets;
        }

        public void Initialize()
        {
            m_spriteBatch = new SpriteBatch(m_game.GraphicsDevice);
            m_effect = new BasicEffect(m_game.GraphicsDevice) { TextureEnabled = true, VertexColorEnabled = true };
            m_systems = new ParticleSystem[m_assets.Length];
            for (int i = 0; i < m_assets.Length; i++)
            {
                var settings = m_content.Load<ParticleSettings>(m_assets[i]);
                m_systems[i] = new ParticleSystem(settings, m_content.Load<Texture2D>(settings.TextureName));
                GameServices.AddService(m_assets[i], m_systems[i]);
            }
        }

        /// <summary>
        /// Maps pixel coordinates to the screen with y growing downward, as the top of 0 and the
        /// bottom of viewport.Height give.
        /// </summary>
        public void SetViewport(Viewport viewport)
        {
            SetCamera(Matrix.Identity, Matrix.CreateOrthographicOffCenter(0, viewport.Width, viewport.Height, 0, 0, 1));
        }

        public void SetCamera(Matrix view, Matrix projection)
        {
            // Before Initialize there is no effect, so a camera set then is lost rather than
            // stored.
            if (m_effect == null)
                return;
            m_effect.View = view;
            m_effect.Projection = projection;
        }

        public void Update(GameTime gameTime)
        {
            foreach (var system in m_systems)
                system.Update(gameTime);
        }

        public void Draw(GameTime gameTime)
        {
            // Deferred sorting draws sprites in call order, so later systems in the asset list
            // appear on top; PointClamp keeps texels unblended when scaled.
            m_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, m_effect);
            foreach (var system in m_systems)
                system.Draw(m_spriteBatch);
            m_spriteBatch.End();
        }

        public void Clear()
        {
            foreach (var system in m_systems)
                system.Clear();
        }
    }
}
