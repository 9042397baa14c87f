/*
 * Gives each screen a transition value that moves between off (1) and fully on (0) over
 * configurable times. Every Update sets the state from whether the screen is exiting or covered.
 * An exiting screen removes itself from its ScreenManager once its off transition finishes, and
 * ExitScreen skips that wait when no off time is set. Screens start at position 1, so each new
 * screen first transitions on.
 */
using System;
using Microsoft.Xna.Framework;
using XDL.Framework.Input;

namespace XDL.Framework.Screens
{
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden
    }

    /// <summary>
    /// One layer of the screen stack. TransitionPosition runs from 1 (off) to 0 (fully on).
    /// </summary>
    public abstract class GameScreen
    {
        public bool IsPopup { get; protected set; }
        public TimeSpan TransitionOnTime { get; protected set; }
        public TimeSpan TransitionOffTime { get; protected set; }
        public float TransitionPosition { get; protected set; }
        public ScreenState ScreenState { get; protected set; }
        public bool IsExiting { get; protected set; }
        public ScreenManager ScreenManager { get; set; }

        protected GameScreen()
        {
            TransitionPosition = 1;
        }

        public byte TransitionAlpha
        {
            // The inverse of the position: 0 gives 255, 0.5 gives 127 after the byte cast, and 1
            // gives 0.
            get { return (byte)(255 - TransitionPosition * 255); }
        }

        public virtual void LoadContent()
        {
        }

        public virtual void UnloadContent()
        {
        }

        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Exiting is tested first, so a covered screen that is exiting still goes through
            // removal.
            if (IsExiting)
            {
                ScreenState = ScreenState.TransitionOff;
                if (!UpdateTransition(gameTime, TransitionOffTime, 1))
                    ScreenManager.RemoveScreen(this);
            }
            else if (coveredByOtherScreen)
            {
                ScreenState = UpdateTransition(gameTime, TransitionOffTime, 1) ? ScreenState.TransitionOff : ScreenState.Hidden;
            }
            else
            {
                ScreenState = UpdateTransition(gameTime, TransitionOnTime, -1) ? ScreenState.TransitionOn : ScreenState.Active;
            }
        }

        /// <summary>
        /// Moves the transition towards direction (-1 on, 1 off); false once it has arrived.
        /// </summary>
        bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            // A zero time moves the whole way in one step. Otherwise a 16 ms frame against 250 ms
            // moves 0.064, about 16 frames for a full change.
            float delta = time == TimeSpan.Zero ? 1 : (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);
            TransitionPosition += delta * direction;
            if ((direction < 0 && TransitionPosition <= 0) || (direction > 0 && TransitionPosition >= 1))
            {
                // Clamping on arrival keeps overshoot, such as -0.02, from leaving the 0 to 1
                // range.
                TransitionPosition = MathHelper.Clamp(TransitionPosition, 0, 1);
                return false;
            }
            return true;
        }

        public virtual void HandleInput(GameTime gameTime, InputState input)
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        /// <summary>
        /// Leaves through the off transition; with none the screen goes at once.
        /// </summary>
        public void ExitScreen()
        {
            if (TransitionOffTime == TimeSpan.Zero)
                ScreenManager.RemoveScreen(this);
            else
                IsExiting = true;
        }
    }
}
