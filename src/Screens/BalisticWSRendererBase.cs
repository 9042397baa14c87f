/*
 * Renders the projectiles of one ballistic weapon system, chosen by the name each subclass returns
 * from WeaponSystemName. LoadContent looks the system up in GameServices and loads textures named
 * after its settings. Draw then walks the system's entities and draws each one at its Moveable
 * position. SpriteBatch and Content are set from outside and must be assigned before LoadContent
 * runs. Draw issues no Begin or End, so the caller has to wrap it in an open sprite batch.
 */
using JumpNFight.Weapons;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XDL.Framework;
using XDL.Framework.Messaging;
using XDL.Framework.Screens;

namespace JumpNFight.Screens
{
    /// <summary>
    /// Draws every live projectile of the weapon system registered under WeaponSystemName.
    /// </summary>
    abstract class BalisticWSRendererBase : DrawableGameComponent
    {
        private BalisticWeaponSystemBase m_weaponSystem = null;
        private Texture2D m_weaponTexture;
        private Texture2D m_inactiveWeaponTexture;
        private SpriteFont m_debugFont;
        private Texture2D m_blankTexture;
        public SpriteBatch SpriteBatch { get; set; }
        public ContentManager Content { get; set; }
        protected abstract string WeaponSystemName { get; }

        public BalisticWSRendererBase(Game game)
            : base(game)
        {
        }

        protected override void LoadContent()
        {
            // The weapon system has to be registered under this name before content loads, because
            // its Settings name builds the texture asset names.
            m_weaponSystem = GameServices.GetService<BalisticWeaponSystemBase>(WeaponSystemName);
            m_weaponTexture = Content.Load<Texture2D>(m_weaponSystem.Settings.Name + "Bullet");
            // The inactive texture is optional. If it doesn't exist inactive projectiles are drawn
            // with the active texture.
            try
            {
                m_inactiveWeaponTexture = Content.Load<Texture2D>(m_weaponSystem.Settings.Name + "InactiveBullet");
            }
            catch (ContentLoadException)
            {
                m_inactiveWeaponTexture = m_weaponTexture;
            }
            m_debugFont = Content.Load<SpriteFont>("Debug");
            m_blankTexture = Content.Load<Texture2D>("Blank");
        }

        public override void Draw(GameTime gameTime)
        {
            // The origin is in source-texture pixels and scales with the doubled destination
            // rectangle, so each sprite is centred on the projectile position: an 8x8 texture gets
            // origin (4,4) and is drawn 16x16.
            Vector2 origin = new Vector2(m_weaponTexture.Width / 2, m_weaponTexture.Height / 2);
            foreach (BalisticWeaponBase wpn in m_weaponSystem.Entities)
            {
                Vector2 pos = wpn.Moveable.Position;
                // The rectangle is sized from the active texture, so an inactive texture of
                // another size is stretched to match it.
                SpriteBatch.Draw(wpn.IsActive ? m_weaponTexture : m_inactiveWeaponTexture, new Rectangle((int)pos.X, (int)pos.Y, m_weaponTexture.Width * 2, m_weaponTexture.Height * 2), null, Color.White, 0, origin, SpriteEffects.None, 0);
            }
        }
    }

    class GrenadeLauncherWSRenderer : BalisticWSRendererBase
    {
        public GrenadeLauncherWSRenderer(Game game)
            : base(game)
        {

        }

        protected override string WeaponSystemName
        {
            // Key under which the grenade launcher weapon system is looked up.
            get { return "GrenadeLauncher"; }
        }
    }
}
