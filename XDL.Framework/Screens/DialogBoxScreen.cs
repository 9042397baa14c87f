/*
 * Builds popup dialogs on MenuScreen: the base class sizes a centred box from its controls, dims
 * the screens beneath it and reports the outcome through OnExit before leaving. PauseMenuScreen
 * and MessageBoxScreen fill the box with scaled menu items whose Selected handlers raise their own
 * events; all but the pause menu's quit item then close the screen. Cancelling yields a false
 * result unless a subclass overrides OnCancel, as the pause menu does.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XDL.Framework.Screens
{
    /// <summary>
    /// A menu in a box centred over the darkened screens below it; it closes with a result.
    /// </summary>
    public class DialogBoxScreen : MenuScreen
    {
        public class DialogBoxResultEventArgs : EventArgs
        {
            public bool Result { get; private set; }

            public DialogBoxResultEventArgs(bool result)
            {
                Result = result;
            }
        }

        public event EventHandler<DialogBoxResultEventArgs> OnExit;

        public DialogBoxScreen()
        {
            IsPopup = true;
        }

        public void ExitScreen(bool result)
        {
            // OnExit fires before ExitScreen, so subscribers run while the screen is still on the
            // stack.
            if (OnExit != null)
                OnExit(this, new DialogBoxResultEventArgs(result));
            ExitScreen();
        }

        protected override void OnCancel()
        {
            ExitScreen(false);
        }

        public override Rectangle GetDrawArea()
        {
            Viewport viewport = GameServices.Viewport;
            // On an 800 x 600 viewport, three controls 40 pixels tall give a height of 120 and the
            // box (64, 240, 672, 120), with 64 pixels spare on each side.
            int height = (int)Controls.Sum(c => c.Size.Y);
            return new Rectangle(64, (viewport.Height - height) / 2, viewport.Width - 128, height);
        }

        public override void Draw(GameTime gameTime)
        {
            // Integer arithmetic: a fully shown dialog, with alpha 255, dims the screens below at
            // 510 / 3 = 170.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);
            base.Draw(gameTime);
        }
    }

    /// <summary>
    /// Pause menu with its own resume and quit items; cancel resumes.
    /// </summary>
    public class PauseMenuScreen : DialogBoxScreen
    {
        public event EventHandler<EventArgs> OnClose;
        public event EventHandler<EventArgs> OnExitToMainMenu;

        public PauseMenuScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.25);
            TransitionOffTime = TimeSpan.FromSeconds(0.25);

            MenuItem resume = new MenuItem("Resume") { Scale = 2 };
            // Routes through the overridden OnCancel, so both Resume and cancel raise OnClose
            // rather than OnExit.
            resume.Selected += (o, e) => OnCancel();
            Controls.Add(resume);

            MenuItem quit = new MenuItem("Quit To Menu") { Scale = 2 };
            // Only raises the event; the pause screen stays open until something else exits it.
            quit.Selected += (o, e) => { if (OnExitToMainMenu != null) OnExitToMainMenu(this, EventArgs.Empty); };
            Controls.Add(quit);
        }

        protected override void OnCancel()
        {
            if (OnClose != null)
                OnClose(this, EventArgs.Empty);
            ExitScreen();
        }
    }

    /// <summary>
    /// Asks a yes or no question; Accepted is raised on yes.
    /// </summary>
    public class MessageBoxScreen : DialogBoxScreen
    {
        public event EventHandler<EventArgs> Accepted;

        public MessageBoxScreen(string message)
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);

            Controls.Add(new TextBlock(message) { Scale = 2, TextAlignment = TextElement.TextAlign.Center });
            MenuItem yes = new MenuItem("Yes") { Scale = 2, TextAlignment = TextElement.TextAlign.Center };
            // Accepted fires before ExitScreen(true) raises OnExit with a true result.
            yes.Selected += (o, e) => { if (Accepted != null) Accepted(this, EventArgs.Empty); ExitScreen(true); };
            Controls.Add(yes);
            MenuItem no = new MenuItem("No") { Scale = 2, TextAlignment = TextElement.TextAlign.Center };
            no.Selected += (o, e) => ExitScreen(false);
            Controls.Add(no);
        }
    }
}
