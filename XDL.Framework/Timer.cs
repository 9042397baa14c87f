using System;
using Microsoft.Xna.Framework;

namespace XDL.Framework
{
    /// <summary>
    /// One-shot countdown driven by Update. IsSignaled is set only by the Update in which its
    /// duration has passed; the timer then stops. Start on a running timer does nothing, so it
    /// can be called every frame.
    /// </summary>
    public class Timer
    {
        TimeSpan m_duration;
        TimeSpan m_age;

        public bool IsActive { get; private set; }
        public bool IsSignaled { get; private set; }

        public float NormalizedAge
        {
            get { return m_duration > TimeSpan.Zero ? MathHelper.Clamp((float)(m_age.TotalSeconds / m_duration.TotalSeconds), 0, 1) : 1; }
        }

        public Timer(TimeSpan duration)
            : this(duration, true)
        {
        }

        public Timer(TimeSpan duration, bool start)
        {
            m_duration = duration;
            if (start)
                Reset();
        }

        public void Update(GameTime gameTime)
        {
            IsSignaled = false;
            if (!IsActive)
                return;

            m_age += gameTime.ElapsedGameTime;
            if (m_age >= m_duration)
            {
                IsSignaled = true;
                IsActive = false;
            }
        }

        public void Start()
        {
            if (!IsActive)
                Reset();
        }

        public void Stop()
        {
            IsActive = false;
            IsSignaled = false;
        }

        public void Reset()
        {
            m_age = TimeSpan.Zero;
            IsSignaled = false;
            IsActive = true;
        }

        public void Reset(TimeSpan duration)
        {
            m_duration = duration;
            Reset();
        }
    }
}
