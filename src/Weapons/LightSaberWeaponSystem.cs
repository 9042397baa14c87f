/*
 * A melee weapon with no projectiles: Fire checks a thin box round the given position against live
 * NPCs and posts hit events at once, so Update and Clear have nothing to do. Initialize must run
 * first to load the settings, audio and world.
 */
using Microsoft.Xna.Framework;
using XDL.Framework.Weapons;
using XDL.Framework.Messaging;
using JumpNFight.Simulation;

using XDL.Framework;

namespace JumpNFight.Weapons
{
    class LightSaberWeaponSystem : IWeapon, IWeaponSystem
    {
        public const int FryEvent = 10001;
        WeaponSettings m_settings;
        World m_world;
        AudioManager m_audio;

        public WeaponSettings Settings { get { return m_settings; } }

        public LightSaberWeaponSystem(Game game)
        {
        }
      
        public void Initialize()
        {
            m_settings = GameServices.LoadContent<WeaponSettings>("Weapons/LightSaber");
            m_audio = GameServices.GetService<AudioManager>();
            m_world = GameServices.GetService<World>();
        }

        public void Update(GameTime gameTime)
        {
        }

        public void Fire(int ownerID, Vector3 position, Vector3 direction)
        {
                        // The box spans 24 units each way horizontally and 2 vertically in the z =
                        // 0 plane; direction is ignored, so both sides are hit alike.
                        var hitBox = new BoundingBox(new Vector3(position.X - 24, position.Y - 2, 0), new Vector3(position.X + 24, position.Y + 2, 0));

                        foreach (var npc in m_world.NPCs)
                        {
                            if (npc.IsAlive && npc.Moveable.Intersects(hitBox))
                            {
                                // Every live NPC in the box gets a disc hit, and the shooter
                                // gets a register-hit event for each one.
                                GameServices.EventDispatcher.PostEvent(npc.ID, DiscGunWeaponSystem.HitEvent, new DiscHitEventArgs(ownerID, Settings, new Vector2(position.X, position.Y), npc.Moveable.Position));
                                GameServices.EventDispatcher.PostEvent(ownerID, Player.RegisterHitEvent, null);
                            }
                        }
            // The fire cue plays once per swing, whether or not anything was hit.
            m_audio.PlayCue(Settings.Name + "/Fire");
        }

        public void Clear()
        {
        }
    }
}
