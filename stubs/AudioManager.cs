// Stand-in for the XACT sound engine and the sound device: the game's .xgs/.xwb/.xsb sound
// files can't be built here and there is no sound device. It keeps the music volume and which
// music is playing, and plays nothing.
using Microsoft.Xna.Framework;

namespace XDL.Framework
{
    public class AudioManager
    {
        string m_music;

        /// <summary>
        /// 0 to 100 percent.
        /// </summary>
        public int MusicVolume { get; set; }

        public AudioManager(Game game, string settingsFile, string musicWaveBank, string soundWaveBank, string soundBank)
        {
            MusicVolume = 100;
        }

        public void PlayCue(string cueName)
        {
        }

        public void PlayMusic(string cueName)
        {
            m_music = cueName;
        }

        public void StopMusic()
        {
            m_music = null;
        }
    }
}
