/*
 * Plays back a string of spawn directions on timers: 'R' means right and any other character means
 * left, and the check is case-sensitive. A pause timer starts at construction and Start restarts
 * it; once it signals, an interval timer drives the playback. Each interval tick advances to the
 * next entry and raises Spawn for that one Update, during which SpawnDirection gives the entry's
 * side. With "LRR" after Start, the ticks yield left, right and right, and the fourth tick turns
 * the pattern inactive with no spawn.
 */
using System;
using Microsoft.Xna.Framework;
using XDL.Framework;

namespace JumpNFight.Simulation
{
    class SpawnPattern
    {
        public enum Direction
        {
            Left,
            Right
        }
        private Timer m_timer;
        private Timer m_waitTimer;
        private bool[] m_pattern;
        private int m_currentIndex;

        public bool IsActive { get; private set; }
        public SpawnPattern(TimeSpan pause, TimeSpan interval, string pattern)
        {
            m_timer = new Timer(interval);
            m_waitTimer = new Timer(pause);
            m_waitTimer.Start();
            IsActive = false;
            m_pattern = new bool[pattern.Length];
            int i = 0;
            foreach (var c in pattern)
            {
                m_pattern[i++] = (c == 'R');
            }
        }

        public void Start()
        {
            IsActive = true;
            Spawn = false;
            m_waitTimer.Reset();
            m_timer.Stop();
            m_currentIndex = -1;
        }

        public Direction SpawnDirection
        {
            get
            {
                if (!IsActive)
                {
                    throw new InvalidOperationException("This spawn pattern is currently inactive");
                }
                return m_pattern[m_currentIndex] ? Direction.Right : Direction.Left;
            }
        }

        public bool Spawn { get; private set; }

        public void Update(GameTime gameTime)
        {
            // Spawn is cleared first so it stays true for a single Update only.
            Spawn = false;

            m_waitTimer.Update(gameTime);
            if (m_waitTimer.IsSignaled)
            {
                m_timer.Start();
            }
            
            m_timer.Update(gameTime);
            if (m_timer.IsSignaled)
            {
                m_currentIndex++;
                // After the last entry the pattern goes inactive and spawns nothing more.
                if (m_currentIndex >= m_pattern.Length)
                {
                    IsActive = false;
                }
                Spawn = IsActive;
                m_timer.Reset();
            }

        }
    }
}
