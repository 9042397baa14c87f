/*
 * Serves as both the mask weapon and its weapon system. Settings, audio, the World and a particle
 * system come from GameServices in Initialize, which must run before Update or Settings is used.
 * Each Update checks every living player holding a weapon with this settings name against every
 * living NPC on the same tile row that faces the opposite way and stands 0 to 2 tiles ahead. For
 * each such NPC it emits a particle, posts BouhEvent to that NPC and plays the fire cue. Fire does
 * nothing, so the effect comes only from this proximity check.
 */
using XDL.Framework;
using XDL.Framework.Weapons;
using XDL.Framework.Particles;
using Microsoft.Xna.Framework;
using JumpNFight.Simulation;

namespace JumpNFight.Weapons
{
    class TheMaskWeaponSystem : IWeapon, IWeaponSystem
    {
        public const int BouhEvent = 20001;

        public WeaponSettings Settings
        {
            get { return m_settings; }
        }

        public TheMaskWeaponSystem(Game game)
        {
        }

        public void Initialize()
        {
            m_settings = GameServices.LoadContent<WeaponSettings>("Weapons/TheMask");
            m_audio = GameServices.GetService<AudioManager>();
            m_world = GameServices.GetService<World>();

            m_bouhPS = GameServices.GetService<ParticleSystem>("Particles/Bouh");
        }

        public void Update(GameTime gameTime)
        {
            // Check for each player if it's throwing the mask
            foreach (Player player in m_world.Players)
            {
                if (!player.IsAlive) continue;

                // Matches the held weapon by settings name, not by instance.
                if (player.Weapon != null && player.Weapon.Settings.Name == Settings.Name)
                {
                    // Find if an enemy is close by - if so bouh!
                    foreach (BadGuy npc in m_world.NPCs)
                    {
                        if (!npc.IsAlive) continue;
                        if (npc.Moveable.TileY == player.Moveable.TileY)
                        {
                            // Is it facing the same way?
                            if (npc.IsRunningRight == player.IsRunningRight) continue;

                            // Tiles ahead in the player's facing direction: facing right at tile
                            // 10 with the NPC at 12 gives delta 2, which triggers, while an NPC
                            // behind gives a negative delta.
                            int delta = player.IsRunningRight ? npc.Moveable.TileX - player.Moveable.TileX : player.Moveable.TileX - npc.Moveable.TileX;
                            if (delta >= 0 && delta <= 2)
                            {
                                m_bouhPS.AddParticle(new Vector3(player.Position.X, player.Position.Y, 0), new Vector3(0, -1, 0));
                                // The event and cue repeat on every Update while the condition
                                // holds.
                                GameServices.EventDispatcher.PostEvent(npc.ID, BouhEvent, null);
                                m_audio.PlayCue(Settings.Name + "/Fire");
                            }
                        }
                    }
                }
            }
        }
        public void Fire(int ownerID, Vector3 position, Vector3 direction)
        {
            // nothing to do here
        }

        public void Clear()
        {
            // nothing to do here
        }

        private World m_world;
        private AudioManager m_audio;
        private ParticleSystem m_bouhPS;
        private WeaponSettings m_settings;
    }
}
