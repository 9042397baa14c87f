/*
 * Menu lines that measure and draw themselves inside an area handed in by their menu. Each element
 * needs LoadContent before Size or Draw, since both read the loaded font or texture. Separator
 * swaps the text for a texture strip, and MenuItem raises Selected when Select is called.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XDL.Framework.Screens
{
    /// <summary>
    /// A line of text in a menu, laid out in the menu's draw area by its alignment.
    /// </summary>
    public class TextElement
    {
        public enum TextAlign
        {
            Left,
            Center,
            Right,
            /// <summary>
            /// Aliases with the same values as Center and Right, so either spelling compares equal.
            /// </summary>
            CENTER = Center,
            RIGHT = Right
        }

        public string Text { get; set; }
        public float Scale { get; set; }
        public string FontName { get; set; }
        public TextAlign TextAlignment { get; set; }
        protected SpriteFont Font { get; private set; }

        public TextElement(string text)
        {
            Text = text;
            Scale = 1;
        }

        public virtual void LoadContent(ContentManager content, string defaultFontName)
        {
            // A null FontName falls back to the font name the caller passes.
            Font = content.Load<SpriteFont>(FontName ?? defaultFontName);
        }

        public virtual Vector2 Size
        {
            get { return Font.MeasureString(Text) * Scale; }
        }

        public virtual void Draw(SpriteBatch spriteBatch, Rectangle area, float y, Color color)
        {
            float width = Size.X;
            float x = area.X;
            // With area X 64, width 512 and a text width of 200, centring gives x = 64 + (512 -
            // 200) / 2 = 220, and right alignment gives 64 + 312 = 376.
            if (TextAlignment == TextAlign.Center)
                x += (area.Width - width) / 2;
            else if (TextAlignment == TextAlign.Right)
                x += area.Width - width;
            spriteBatch.DrawString(Font, Text, new Vector2(x, y), color, 0, Vector2.Zero, Scale, SpriteEffects.None, 0);
        }
    }

    public class TextBlock : TextElement
    {
        public TextBlock(string text)
            : base(text)
        {
        }
    }

    public class MenuItem : TextElement
    {
        public event EventHandler<EventArgs> Selected;

        public MenuItem(string text)
            : base(text)
        {
        }

        public void Select()
        {
            // With no subscribers, selecting does nothing.
            if (Selected != null)
                Selected(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A horizontal rule drawn with the named texture across the draw area.
    /// </summary>
    public class Separator : TextElement
    {
        string m_textureName;
        Texture2D m_texture;

        public Separator(string textureName)
            : base(string.Empty)
        {
            m_textureName = textureName;
        }

        public override void LoadContent(ContentManager content, string defaultFontName)
        {
            m_texture = content.Load<Texture2D>(m_textureName);
        }

        public override Vector2 Size
        {
            // The width is 0. The 16 extra pixels split into 8 above the strip, from Draw's y + 8
            // offset, and 8 below it.
            get { return new Vector2(0, m_texture.Height + 16); }
        }

        public override void Draw(SpriteBatch spriteBatch, Rectangle area, float y, Color color)
        {
            spriteBatch.Draw(m_texture, new Rectangle(area.X, (int)y + 8, area.Width, m_texture.Height), color);
        }
    }
}
