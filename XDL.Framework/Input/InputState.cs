/*
 * Polls the keyboard and two gamepads once per frame and turns the current and last states into
 * menu and gameplay queries. Menu queries accept a new press from the keyboard or from any polled
 * pad. Per-player queries first look up the player's device in AnyInputState.InputDeviceTypes and
 * then read only that device. Update must run once per frame before any query, since every
 * new-press test compares against the state saved on the previous call.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace XDL.Framework.Input
{
    /// <summary>
    /// Which device drives each player: player N reads the gamepad of index N, or the keyboard.
    /// </summary>
    public static class AnyInputState
    {
        public enum InputDeviceType
        {
            Gamepad,
            ArrowKeys
        }

        /// <summary>
        /// Indexed by the PlayerIndex value: index 0 plays on the keyboard and index 1 on the
        /// gamepad of index 1. A player index past these two entries throws in UsesKeyboard.
        /// </summary>
        public static InputDeviceType[] InputDeviceTypes = { InputDeviceType.ArrowKeys, InputDeviceType.Gamepad };
    }

    /// <summary>
    /// Keyboard and gamepad state of this frame and the last one. Keyboard: arrows move (Up
    /// also jumps), Space action, Ctrl fire, Enter start, Esc pause or cancel. Gamepad: stick or
    /// D-pad, A, X, Start, Back.
    /// </summary>
    public class InputState
    {
        public KeyboardState CurrentKeyboardState;
        public KeyboardState LastKeyboardState;
        /// <summary>
        /// Two pads are polled, matching the two device entries; per-player pad reads index these
        /// arrays with the player index.
        /// </summary>
        public GamePadState[] CurrentGamePadStates = new GamePadState[2];
        public GamePadState[] LastGamePadStates = new GamePadState[2];

        public void Update()
        {
            // Copying before polling is what lets IsNewKeyPress see a press only on the first
            // frame the key is down.
            LastKeyboardState = CurrentKeyboardState;
            CurrentKeyboardState = Keyboard.GetState();
            for (int i = 0; i < CurrentGamePadStates.Length; i++)
            {
                LastGamePadStates[i] = CurrentGamePadStates[i];
                CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);
            }
        }

        bool IsNewKeyPress(Keys key)
        {
            return CurrentKeyboardState.IsKeyDown(key) && LastKeyboardState.IsKeyUp(key);
        }

        /// <summary>
        /// True when any polled pad has a new press, whichever device that pad's player is
        /// assigned.
        /// </summary>
        bool IsNewButtonPress(Buttons button)
        {
            for (int i = 0; i < CurrentGamePadStates.Length; i++)
            {
                if (IsNewButtonPress((PlayerIndex)i, button))
                    return true;
            }
            return false;
        }

        bool IsNewButtonPress(PlayerIndex index, Buttons button)
        {
            return CurrentGamePadStates[(int)index].IsButtonDown(button) && LastGamePadStates[(int)index].IsButtonUp(button);
        }

        bool UsesKeyboard(PlayerIndex index)
        {
            return AnyInputState.InputDeviceTypes[(int)index] == AnyInputState.InputDeviceType.ArrowKeys;
        }

        public bool MenuUp
        {
            get { return IsNewKeyPress(Keys.Up) || IsNewButtonPress(Buttons.DPadUp) || IsNewButtonPress(Buttons.LeftThumbstickUp); }
        }

        public bool MenuDown
        {
            get { return IsNewKeyPress(Keys.Down) || IsNewButtonPress(Buttons.DPadDown) || IsNewButtonPress(Buttons.LeftThumbstickDown); }
        }

        public bool MenuSelect
        {
            get { return IsNewKeyPress(Keys.Enter) || IsNewButtonPress(Buttons.A) || IsNewButtonPress(Buttons.Start); }
        }

        public bool MenuCancel
        {
            get { return IsNewKeyPress(Keys.Escape) || IsNewButtonPress(Buttons.B) || IsNewButtonPress(Buttons.Back); }
        }

        public bool PauseGame
        {
            // Escape and Back also count as MenuCancel, so one press reads as both when both are
            // queried in the same frame.
            get { return IsNewKeyPress(Keys.Escape) || IsNewButtonPress(Buttons.Back); }
        }

        public bool StartGame(PlayerIndex index)
        {
            return UsesKeyboard(index) ? IsNewKeyPress(Keys.Enter) : IsNewButtonPress(index, Buttons.Start);
        }

        /// <summary>
        /// X runs left (-1) or right (1); Y is 1 while up is held.
        /// </summary>
        public Vector2 Move(PlayerIndex index)
        {
            Vector2 move = Vector2.Zero;
            if (UsesKeyboard(index))
            {
                // Holding Left and Right together cancels out: -1 + 1 gives X = 0.
                if (CurrentKeyboardState.IsKeyDown(Keys.Left)) move.X -= 1;
                if (CurrentKeyboardState.IsKeyDown(Keys.Right)) move.X += 1;
                if (CurrentKeyboardState.IsKeyDown(Keys.Up)) move.Y = 1;
                return move;
            }

            GamePadState pad = CurrentGamePadStates[(int)index];
            // The stick supplies analogue values; a held D-pad direction then overrides that axis
            // with a full -1 or 1, or 1 upward.
            move = pad.ThumbSticks.Left;
            if (pad.IsButtonDown(Buttons.DPadLeft)) move.X = -1;
            if (pad.IsButtonDown(Buttons.DPadRight)) move.X = 1;
            if (pad.IsButtonDown(Buttons.DPadUp)) move.Y = 1;
            return move;
        }

        public bool IsActionPressed(PlayerIndex index)
        {
            // Reports the key or button held, not a new press, so it stays true every frame it is
            // down.
            return UsesKeyboard(index) ? CurrentKeyboardState.IsKeyDown(Keys.Space) : CurrentGamePadStates[(int)index].IsButtonDown(Buttons.A);
        }

        /// <summary>
        /// A single shot needs a new press; otherwise holding the button keeps firing.
        /// </summary>
        public bool IsFirePressed(PlayerIndex index, bool singleShot)
        {
            if (UsesKeyboard(index))
            {
                if (singleShot)
                    return IsNewKeyPress(Keys.LeftControl) || IsNewKeyPress(Keys.RightControl);
                return CurrentKeyboardState.IsKeyDown(Keys.LeftControl) || CurrentKeyboardState.IsKeyDown(Keys.RightControl);
            }

            return singleShot ? IsNewButtonPress(index, Buttons.X) : CurrentGamePadStates[(int)index].IsButtonDown(Buttons.X);
        }
    }
}
