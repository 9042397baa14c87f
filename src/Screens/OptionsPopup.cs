/*
 * Builds a popup options dialog with a header, a separator, one input item for each of two
 * players, a music-volume item and an exit item. Each player item stores its PlayerIndex.
 * Selecting it flips that slot of the static AnyInputState.InputDeviceTypes array between gamepad
 * and arrow keys, then rewrites the item's label. The volume item steps the AudioManager's music
 * volume, and the exit item closes the screen.
 */
using System;
using Microsoft.Xna.Framework;
using JumpNFight.Simulation;
using XDL.Framework;
using XDL.Framework.Input;
using XDL.Framework.Screens;
using XDL.Framework.Weapons;

namespace JumpNFight.Screens
{
    class OptionsPopup : DialogBoxScreen
    {
        private AudioManager m_audio;
        private MenuItem m_musicVolumeMenu;
        public OptionsPopup()
        {
            m_audio = GameServices.GetService<AudioManager>();

            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.25);
            TransitionOffTime = TimeSpan.FromSeconds(0.25);
            TextColor = Color.White;

            TextBlock optionsText = new TextBlock("OPTIONS");
            optionsText.TextAlignment = TextElement.TextAlign.Center;
            optionsText.FontName = "Fonts/PopupHeader";
            optionsText.Scale = 2;
            Controls.Add(optionsText);

            Separator separator = new Separator("Separator");
            Controls.Add(separator);

            // Exactly two slots: i is both the index into InputDeviceTypes and, once cast, the
            // PlayerIndex stored on the item, so the labels read Player 1 and Player 2.
            for (int i = 0; i < 2; i++)
            {
                IndexedMenuItem ipMenu = new IndexedMenuItem((PlayerIndex)i, 
                    String.Format("Player {0} Input: {1}", i+1, InputToString(AnyInputState.InputDeviceTypes[i])));
                ipMenu.Scale = 2;
                ipMenu.TextAlignment = TextElement.TextAlign.Left;
                ipMenu.Selected += ChangePlayerInput;
                Controls.Add(ipMenu);
            }

            m_musicVolumeMenu = new MenuItem(String.Format("Music volume: {0}%", m_audio.MusicVolume));
            m_musicVolumeMenu.Scale = 2;
            m_musicVolumeMenu.TextAlignment = TextElement.TextAlign.Left;
            m_musicVolumeMenu.Selected += musicVolumeMenu_Selected;
            Controls.Add(m_musicVolumeMenu);

            MenuItem exitMenu = new MenuItem("Exit To Menu");
            exitMenu.Scale = 2;
            exitMenu.TextAlignment = TextElement.TextAlign.Right;
            exitMenu.Selected += (o, e) => ExitScreen(false);
            Controls.Add(exitMenu);
        }
        /// <summary>
        /// Steps by 10 and wraps past 100 to 0: 90 becomes 100, while 100 becomes 110 and so resets
        /// to 0. A value such as 95 would reach 105 and also reset to 0.
        /// </summary>
        void musicVolumeMenu_Selected(object sender, EventArgs e)
        {
            int volume = m_audio.MusicVolume;
            volume += 10;
            if (volume > 100) volume = 0;
            m_audio.MusicVolume = volume;
            // The label reads the volume back from the audio manager, so it shows the value the
            // manager kept.
            m_musicVolumeMenu.Text = String.Format("Music volume: {0}%", m_audio.MusicVolume);
        }
        /// <summary>
        /// Any device type other than the two handled here is labelled "N/A".
        /// </summary>
        private string InputToString(AnyInputState.InputDeviceType inputType)
        {
            switch (inputType)
            {
                case AnyInputState.InputDeviceType.Gamepad:
                    return "Paddle";
                case AnyInputState.InputDeviceType.ArrowKeys:
                    return "Arrows+Space+Ctrl";
            }
            return "N/A";
        }
        private void ToggleInputDevice(IndexedMenuItem menuItem)
        {
            int i = (int)menuItem.Index;

            // Any value that is not Gamepad switches to Gamepad, including a type other than
            // ArrowKeys.
            if(AnyInputState.InputDeviceTypes[i] == AnyInputState.InputDeviceType.Gamepad)
            {
                AnyInputState.InputDeviceTypes[i] = AnyInputState.InputDeviceType.ArrowKeys;
            }
            else
            {
                AnyInputState.InputDeviceTypes[i] = AnyInputState.InputDeviceType.Gamepad;
            }

            menuItem.Text = String.Format("Player {0} Input: {1}", i+1, InputToString(AnyInputState.InputDeviceTypes[i]));
        }
        void ChangePlayerInput(object sender, EventArgs e)
        {
            // The cast holds because this handler is attached only to the IndexedMenuItem entries
            // built in the constructor.
            ToggleInputDevice((IndexedMenuItem)sender);
        }
    }
}
