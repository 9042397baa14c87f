/*
 * Drives a flying enemy that chases one of two players. Each update it keeps or replaces its
 * target, asks World for a path of map cells toward that player, and steers toward the first cell.
 * Its vertical motion also bobs on a cosine wave. Two engine emitters follow its position, and an
 * ambient cue plays while it is alive. On death its moveable is switched to ballistic before base
 * kill handling.
 */
using System;
using System.Collections.Generic;
using XDL.Framework.Particles;
using Microsoft.Xna.Framework;
using XDL.Framework;
using XDL.Framework.Weapons;

namespace JumpNFight.Simulation
{
    class FlyingBadGuy : BadGuy
    {
        public List<Vector2i> Path
        {
            get { return m_path; }
        }

        /// <summary>
        /// Starts true; each update in which it is set requests a fresh path from World.
        /// </summary>
        public bool RefreshPath = true;

        public override int NPCType
        {
            get { return TYPE_FLYINGBADGUY; }
        }

        public override Moveable Moveable
        {
            get { return m_moveable; }
        }

        public FlyingBadGuy(int id, Game game, PlayerIndex targetIndex)
            : base(id, game)
        {
            // The PlayerIndex value is cast to an int and used directly as an index into
            // World.Players.
            m_targetIndex = (int)targetIndex;
            Health = 50;

            m_moveable = new FlyingMoveable(id);
            m_moveable.Width = 16;
            m_moveable.Height = 16;
            m_moveable.Mass = 150.0f;
            m_moveable.MaxSpeed = 90;
            
            var ps = GameServices.GetService<ParticleSystem>("Particles/FusionEngine");
            
            // Both engines share the FusionEngine particle system and are created with 25.0 as the
            // rate argument.
            m_leftEmitter = new ParticleEmitter(ps, 25.0f);
            m_rightEmitter = new ParticleEmitter(ps, 25.0f);
            
            m_audio = GameServices.GetService<AudioManager>();
        }
        
        protected override void Kill(GameTime gameTime, Vector2 velocity)
        {
            m_moveable.IsBalistic = true;
            base.Kill(gameTime, velocity);
        }

        ParticleEmitter m_rightEmitter = null;
        ParticleEmitter m_leftEmitter = null;

        int m_targetIndex = 0;

        List<Vector2i> m_path;
        AudioManager m_audio;

        /// <summary>
        /// Normalized diagonals (-1,1) and (1,1), so each component is about 0.707; the left engine
        /// pushes particles left and down-screen, the right one right.
        /// </summary>
        static Vector3 g_leftThrust = Vector3.Normalize(new Vector3(-1, 1, 0));
        static Vector3 g_rightThrust = Vector3.Normalize(new Vector3(1, 1, 0));

        FlyingMoveable m_moveable = null;

        /// <summary>
        /// Scans player slots 0 and 1 and returns the first living one that is not the current
        /// target, updating m_targetIndex. Example: target 0 is dead and player 1 is alive, so
        /// index 1 is chosen. It returns null when no other player is alive.
        /// </summary>
        private Player PickNextPlayer()
        {
            for (int i = 0; i < 2; i++)
            {
                var player = World.Players[i];

                if (m_targetIndex != i && player.IsAlive)
                {
                    m_targetIndex = i;
                    return player;
                }
            }

            return null;
        }

        public const int SpawnFlyingBadGuyEvent = 7001;
        
        public override void Update(GameTime gameTime)
        {
            if (IsAlive)
            {
                Player target = World.Players[m_targetIndex];

                if (!target.IsAlive)
                {
                    target = PickNextPlayer();
                }
                
                if (target != null && target.IsAlive)
                {
                    Vector2 deltaPosition = (target.Position - Moveable.Position);

                    float distanceSq = deltaPosition.LengthSquared();

                    if (distanceSq > 0)
                    {
                        // Direction is zeroed here, so the enemy moves only toward a path
                        // waypoint, never straight at the player.
                        deltaPosition = Vector2.Zero;                        

                        if (RefreshPath)
                        {
                            m_path = World.GetPath(Moveable, target.Position);

                            RefreshPath = true;
                        }
                        
                        if (m_path != null)
                        {
                            if (m_path.Count > 0)
                            {
                                // Steers toward the world-space centre of the first path cell.
                                Vector2 worldPosition = World.MapCenterToWorldUnit(m_path[0]);

                                // A waypoint within 0.5 units (squared distance 0.25) is removed,
                                // although the direction for this frame is still computed toward
                                // it.
                                if (Vector2.DistanceSquared(worldPosition, Moveable.Position) < 0.25f)
                                {
                                    m_path.RemoveAt(0);
                                }

                                deltaPosition = (worldPosition - Moveable.Position);
                            }
                        }
                    }

                    if (deltaPosition.LengthSquared() > 0)
                    {
                        // Normalizes only a non-zero vector, so steering has unit length and a
                        // zero vector stays zero.
                        deltaPosition.Normalize();
                    }

                    // Adds a bob in the range -1 to 1 after normalization; subtracting ID shifts
                    // the phase per enemy, and the factor 10 sets the speed of the wave.
                    deltaPosition.Y += (float)Math.Cos(10.0 * gameTime.TotalGameTime.TotalSeconds - ID);

                    Moveable.Move(deltaPosition);
                }


                // The engines sit 8 units to either side of the moveable's position.
                m_leftEmitter.Update(gameTime, new Vector3(m_moveable.X - 8, m_moveable.Y, 0), g_leftThrust);
                m_rightEmitter.Update(gameTime, new Vector3(m_moveable.X + 8, m_moveable.Y, 0), g_rightThrust);

                m_audio.PlayCue("FlyingBadGuy/Ambient");
            }

            base.Update(gameTime);
        }
    }
}
