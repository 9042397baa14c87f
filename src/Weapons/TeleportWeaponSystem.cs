/*
 * Implements IWeapon directly rather than through the bullet base. Initialize loads its
 * WeaponSettings from content and resolves the World and the AudioManager. Both must have run
 * before Fire. Fire ignores position and direction; it plays a cue and posts TeleportEventID to
 * the world's ID with the shooter's ID.
 */
using JumpNFight.Simulation;
using XDL.Framework;
using XDL.Framework.Weapons;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;


namespace JumpNFight.Weapons
{
    /// <summary>
    /// A weapon that asks the world to teleport the player who fired it.
    /// </summary>
    class TeleportWeaponSystem : GameComponent, IWeapon
    {
        public const int TeleportEventID = 9001;

        World m_world;
        AudioManager m_audio;

        public TeleportWeaponSystem(Game game) : base(game)
        {
        }

        public override void Initialize()
        {
            // Player.Fire reads Settings.ReloadTime, so this load must happen before the weapon is
            // fired.
            Settings = Game.Content.Load<WeaponSettings>("Weapons/Teleport");
            m_world = GameServices.GetService<World>();
            m_audio = GameServices.GetService<AudioManager>();
        }

        public WeaponSettings Settings { get; private set; }

        public void Fire(int ownerID, Vector3 position, Vector3 direction)
        {
            m_audio.PlayCue("Teleport/Fire");
            // The world receives the owner ID inside TeleportEventArgs and handles the move
            // itself.
            GameServices.EventDispatcher.PostEvent(m_world.ID, TeleportEventID, new TeleportEventArgs(ownerID));
        }
    }
}
