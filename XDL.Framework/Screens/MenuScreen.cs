/*
 * Draws a menu as a column of text controls inside the area GetDrawArea returns, and turns menu
 * input into selection moves, item selection or cancel. Controls holds every text element in draw
 * order. The selection index counts only the MenuItem entries among them, so plain text lines are
 * skipped when moving and always draw in TextColor.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XDL.Framework.Input;

namespace XDL.Framework.Screens
{
    /// <summary>
    /// Lays its controls out top down in GetDrawArea. Up and down move the selection between
    /// the menu items, select raises the item's Selected event, cancel calls OnCancel.
    /// </summary>
    public abstract class MenuScreen : GameScreen
    {
        const string DefaultFontName = "Fonts/Menu";
        /// <summary>
        /// Index into the MenuItem subset, not into Controls; starts at 0.
        /// </summary>
        int m_selectedItem;

        public List<TextElement> Controls { get; private set; }
        public Color TextColor { get; set; }

        protected MenuScreen()
        {
            Controls = new List<TextElement>();
            TextColor = Color.White;
        }

        MenuItem[] MenuItems
        {
            get { return Controls.OfType<MenuItem>().ToArray(); }
        }

        public override void LoadContent()
        {
            // Only controls present when LoadContent runs get their font loaded here.
            foreach (var control in Controls)
                control.LoadContent(ScreenManager.Game.Content, DefaultFontName);
        }

        public override void HandleInput(GameTime gameTime, InputState input)
        {
            MenuItem[] items = MenuItems;
            if (input.MenuUp)
                m_selectedItem = (m_selectedItem + items.Length - 1) % items.Length;
            if (input.MenuDown)
                m_selectedItem = (m_selectedItem + 1) % items.Length;
            // Select takes precedence over cancel in the same frame.
            if (input.MenuSelect)
                items[m_selectedItem].Select();
            else if (input.MenuCancel)
                OnCancel();
        }

        protected virtual void OnCancel()
        {
            ExitScreen();
        }

        public virtual Rectangle GetDrawArea()
        {
            Viewport viewport = GameServices.Viewport;
            // Insets by an eighth on each side: a 1280x720 viewport gives (160, 90, 960, 540).
            return new Rectangle(viewport.Width / 8, viewport.Height / 8, viewport.Width * 3 / 4, viewport.Height * 3 / 4);
        }

        public override void Draw(GameTime gameTime)
        {
            Rectangle area = GetDrawArea();
            MenuItem[] items = MenuItems;
            float y = area.Y;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Begin();
            foreach (var control in Controls)
            {
                Color color = items.Length > 0 && control == items[m_selectedItem] ? Color.Yellow : TextColor;
                // TransitionAlpha runs from 0 to 255; scaling the colour by it fades the text in
                // and out with the screen.
                control.Draw(spriteBatch, area, y, color * (TransitionAlpha / 255f));
                y += control.Size.Y;
            }
            spriteBatch.End();
        }
    }
}
