/*
 * Runs the tile-based game world for up to two players, their enemies and a weapon crate, as a
 * GameComponent that also takes events from the dispatcher. The constructor builds the Level and
 * path finder from the tile map. Initialize then fetches the particle systems and audio from
 * GameServices, and LoadContent creates the players and registers the weapons, so all three must
 * run before Start or Update. Each Update advances, in order, the screen shake, the spawn pattern,
 * the idle timers, the players, the NPCs, the crate pickup, the crate messages and the weapon
 * systems. Movement is resolved against tiles by Adjust and AdjustPoint, and spawns and teleports
 * arrive as events through ProcessEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using XDL.Framework;
using JumpNFight.Simulation;
using XDL.Framework.OpenSteer;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using XDL.Framework.Messaging;
using JumpNFight.Weapons;
using XDL.Framework.Weapons;
using XDL.Framework.Particles;

namespace JumpNFight.Simulation
{
    internal class World : GameComponent, IEventDispatcherClient
    {
        /// <summary>
        /// Sets the length of m_players and m_playerIdleTimers; Update loops over this many slots,
        /// so LoadContent must fill every slot.
        /// </summary>
        public const int MaxPlayers = 2;
        /// <summary>
        /// Limit on the NPC list; ground and flying spawns are both refused once the list holds
        /// this many entries.
        /// </summary>
        public const int MaxNPCs = 32;
        /// <summary>
        /// Event ids that Adjust posts to a Moveable's owner when a move is blocked on the matching
        /// side.
        /// </summary>
        public const int HitLeftTileEvent = 1;
        public const int HitRightTileEvent = 2;
        public const int HitTopTileEvent = 3;
        public const int HitBottomTileEvent = 4;
        /// <summary>
        /// Pixels per tile edge. A world coordinate divided by this and floored gives a tile index,
        /// e.g. x = 70 gives column 2.
        /// </summary>
        public const int UnitToPixel = 32;

        Crate m_crate;
        ParticleSystem m_smokePS;
        ParticleSystem m_teleportPS;
        /// <summary>
        /// Counts crates picked up by either player; Stop resets it to zero.
        /// </summary>
        int m_crateScore;
        /// <summary>
        /// Index into m_patterns of the pattern that Update drives; PickNextSpawnPattern chooses it
        /// at random.
        /// </summary>
        int m_currentPattern;
        int m_width, m_height;
        AudioManager m_audio;
        PathFinder m_pathFinder;
        /// <summary>
        /// Shared random source for pattern choice, weapon rolls, smoke placement, super bad guy
        /// direction and shake offsets.
        /// </summary>
        static readonly Random g_rnd = new Random();
        /// <summary>
        /// AdjustPoint adds this scaled by mass and elapsed seconds; positive Y is down, the same
        /// direction Adjust treats as falling toward the floor.
        /// </summary>
        public static readonly Vector2 Gravity = new Vector2(0, 9.8f);
        /// <summary>
        /// One timer per player; when a timer signals, Update posts a flying bad guy spawn event
        /// for that player.
        /// </summary>
        Timer[] m_playerIdleTimers = new Timer[MaxPlayers];
        Player[] m_players = new Player[MaxPlayers];
        /// <summary>
        /// NPC ids start at 1000 and go up by one for each spawned NPC, ground or flying.
        /// </summary>
        int m_nextBadGuyID = 1000;
        List<NPCBase> m_npcActors = new List<NPCBase>(16);
        List<CrateMessage> m_crateMessages = new List<CrateMessage>(4);
        /// <summary>
        /// Every registered weapon in registration order. Index 0 is the pistol, which AddPlayer
        /// hands to new players and PickNextWeapon never returns.
        /// </summary>
        List<IWeapon> m_weapons = new List<IWeapon>(); 
        /// <summary>
        /// The weapons registered as weapon systems; Update ticks them and Stop clears them.
        /// </summary>
        List<IWeaponSystem> m_weaponSystems = new List<IWeaponSystem>(8); 

        /// <summary>
        /// Each pattern is built from two time spans and a string of L and R directions; Update
        /// draws a new one at random whenever the current one ends.
        /// </summary>
        SpawnPattern[] m_patterns = new SpawnPattern[]{
            new SpawnPattern(TimeSpan.FromSeconds(1.5), TimeSpan.FromSeconds(1.0), "LRLRLR"),
            new SpawnPattern(TimeSpan.FromSeconds(1.75), TimeSpan.FromSeconds(0.75), "LLL"),
            new SpawnPattern(TimeSpan.FromSeconds(1.75), TimeSpan.FromSeconds(0.75), "RRR")
        };

        /// <summary>
        /// Runs for 0.15 seconds after Shake; while it is active Update eases m_shakeForce from the
        /// random offset down to zero.
        /// </summary>
        Timer m_shakeScreenTimer = new Timer(TimeSpan.FromSeconds(0.15), false);
        /// <summary>
        /// Start offset set by Shake, each axis in the range -10 to 9.
        /// </summary>
        Vector2 m_shakingOffset = Vector2.Zero;
        /// <summary>
        /// Value returned by ShakeForce; it is zero when no shake is running.
        /// </summary>
        Vector2 m_shakeForce = Vector2.Zero;

        public int CrateScore
        {
            get { return m_crateScore; }
        }

        public List<IWeapon> Weapons
        {
            get { return m_weapons; }
        }

        public List<NPCBase> NPCs
        {
            get { return m_npcActors; }
        }

        public Crate Crate
        {
            get { return m_crate; }
        }

        public List<CrateMessage> Messages
        {
            get { return m_crateMessages; }
        }

        public int Width
        {
            get { return m_width; }
        }

        public int Height
        {
            get { return m_height; }
        }

        public Level Level { get; private set; }
        public TileMap Map;

        /// <summary>
        /// Builds the Level and path finder from the map and puts the crate on a spawn tile.
        /// Players and weapons are created later, in LoadContent.
        /// </summary>
        public World(Game game, TileMap map) 
            : base(game)
        {
            for (int i = 0; i < m_playerIdleTimers.Length; i++)
            {
                m_playerIdleTimers[i] = new Timer(Configuration.IdlePlayerTimer, false);
            }

            m_crate = new Crate();

            this.Map = map;
            this.Level = new Level(map);
            m_pathFinder = new PathFinder(Level);
            m_crate.Tile = Level.GetCrateSpawn();
            m_width = Level.Width;
            m_height = Level.Height;
        }

        /// <summary>
        /// The particle systems and audio manager fetched here are used later, without further
        /// lookup, by crate pickups, teleports and flying spawns.
        /// </summary>
        public override void Initialize()
        {
            m_smokePS = GameServices.GetService<ParticleSystem>("Particles/SmallSmoke");
            m_teleportPS = GameServices.GetService<ParticleSystem>("Particles/Teleport");
            m_audio = GameServices.GetService<AudioManager>();

            base.Initialize();
        }

        /// <summary>
        /// Registration order sets the indices in m_weapons, so the pistol must stay first for
        /// AddPlayer and PickNextWeapon.
        /// </summary>
        public void LoadContent()
        {
            m_players[0] = new Player(Game, PlayerIndex.One);
            m_players[1] = new Player(Game, PlayerIndex.Two);

            RegisterWeapon(new PistolWeaponSystem(Game));
            RegisterWeapon(new GunWeaponSystem(Game));
            RegisterWeapon(new ShotgunWeaponSystem(Game));
            RegisterWeapon(new MachineGunWeaponSystem(Game));
            RegisterWeapon(new MiniGunWeaponSystem(Game));
            RegisterWeapon(new RPGWeaponSystem(Game));
            RegisterWeapon(new DiscGunWeaponSystem(Game));
            RegisterWeapon(new GrenadeLauncherWeaponSystem(Game));
            RegisterWeapon(new LandMineWeaponSystem(Game));
            RegisterWeapon(new BFGWeaponSystem(Game));
            RegisterWeapon(new TeleportWeaponSystem(Game));
            RegisterWeapon(new FlameThrowerWeaponSystem(Game));
            RegisterWeapon(new TheMaskWeaponSystem(Game));
            RegisterWeapon(new LightSaberWeaponSystem(Game));
        }

        /// <summary>
        /// Component overload: it initializes the weapon and publishes it under its settings name,
        /// but does not add it to m_weaponSystems, so Update never ticks it.
        /// </summary>
        void RegisterWeapon(GameComponent weapon)
        {
            weapon.Initialize();
            m_weapons.Add(weapon as IWeapon);
            GameServices.AddService((weapon as IWeapon).Settings.Name, weapon);
        }

        /// <summary>
        /// Does the same as the component overload and also adds the system to m_weaponSystems, so
        /// Update ticks it and Stop clears it.
        /// </summary>
        void RegisterWeapon(IWeaponSystem weaponSystem)
        {
            weaponSystem.Initialize();
            m_weapons.Add(weaponSystem as IWeapon);
            GameServices.AddService((weaponSystem as IWeapon).Settings.Name, weaponSystem);
            m_weaponSystems.Add(weaponSystem);
        }

        public Player[] Players
        {
            get { return m_players; }
        }

        /// <summary>
        /// True only when at least one player has been started and no started player is alive. For
        /// example, if player one started and died while player two never joined, the count is 1
        /// and the result is true. With no player started the result is false.
        /// </summary>
        public bool IsGameOver
        {
            get
            {
                int activePlayers = 0;
                foreach (Player p in m_players)
                {
                    if (p.HasBeenStarted)
                        ++activePlayers;

                    if (p.HasBeenStarted && p.IsAlive)
                        return false;
                }

                return activePlayers > 0;
            }
        }

        public bool IsActive(PlayerIndex index)
        {
            return m_players[(int)index].IsActive;
        }

        /// <summary>
        /// Unlike IsGameOver, this ignores whether a player was started and looks only at IsAlive.
        /// Spawning stops while it is true.
        /// </summary>
        public bool AllPlayersDead
        {
            get
            {
                foreach (Player p in m_players)
                {
                    if (p.IsAlive) return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Checks only whether the player is alive, not whether it is active.
        /// </summary>
        public bool AcceptInput(PlayerIndex index)
        {
            Player p = m_players[(int)index];
            return p.IsAlive ;
        }

        /// <summary>
        /// Does nothing for a player who is already active, so a repeated join keeps the current
        /// state.
        /// </summary>
        public void AddPlayer(PlayerIndex index)
        {
            Player player = m_players[(int)index];
            if (!player.IsActive)
            {
                player.HasBeenStarted = true;
                player.Moveable.Reset();

                Vector2i tile = Level.GetPlayerSpawnPoint(index);
                // Puts the player at the centre of its spawn tile, e.g. tile (3,5) gives
                // (112,176).
                player.Moveable.Position = new Vector2((tile.X + 0.5f) * UnitToPixel, (tile.Y + 0.5f) * UnitToPixel);
                player.Weapon = m_weapons[0];
                // Tile coordinates are taken from the new position, so Adjust starts from the
                // correct tile.
                player.Moveable.TileX = WorldToMapUnit(player.Position.X);
                player.Moveable.TileY = WorldToMapUnit(player.Position.Y);
                player.IsAlive = true;
                player.IsActive = true;
                player.Start();
            }
        }

        /// <summary>
        /// Adds a ground enemy at x 384, y 16, the left edge of column 12 in row 0, running in the
        /// direction the pattern asks for. Nothing spawns once all players are dead.
        /// </summary>
        void SpawnBadGuy(bool isSuperBadGuy, SpawnPattern.Direction dir)
        {
            if (AllPlayersDead) return;

            // Spawn requests past the cap on live NPCs are dropped silently.
            if (m_npcActors.Count < MaxNPCs)
            {
                var badGuy = new BadGuy(m_nextBadGuyID++, Game, isSuperBadGuy);
                badGuy.IsRunningRight = dir == SpawnPattern.Direction.Right;
                badGuy.Moveable.Position = new Vector2(12 * UnitToPixel, 16);
                badGuy.Moveable.TileX = WorldToMapUnit(badGuy.Moveable.Position.X);
                badGuy.Moveable.TileY = WorldToMapUnit(badGuy.Moveable.Position.Y);
                m_npcActors.Add(badGuy);
            }
        }

        /// <summary>
        /// Adds a flying enemy aimed at the given player at the top edge of column 13 and plays its
        /// spawn cue. It is refused at the NPC cap or when enough flying NPCs are already listed.
        /// </summary>
        void SpawnFlyingBadGuy(PlayerIndex index)
        {
            if (AllPlayersDead) return;

            if (m_npcActors.Count < MaxNPCs)
            {
                int flyingBadGuyCount = 0;
                foreach (NPCBase n in m_npcActors)
                {
                    if (n.NPCType == NPCBase.TYPE_FLYINGBADGUY)
                    {
                        ++flyingBadGuyCount;
                        // The loop returns on finding the fifth flying NPC in the list, so this
                        // path can add a fifth but never a sixth. Inactive NPCs that have not yet
                        // been removed still count.
                        if (flyingBadGuyCount > 4)
                            return;
                    }
                }

                var badGuy = new FlyingBadGuy(m_nextBadGuyID++, Game, index);
                badGuy.Moveable.Position = new Vector2(13 * UnitToPixel, 0);
                badGuy.Moveable.TileX = WorldToMapUnit(badGuy.Moveable.Position.X);
                badGuy.Moveable.TileY = WorldToMapUnit(badGuy.Moveable.Position.Y);
                m_npcActors.Add(badGuy);
                m_audio.PlayCue("FlyingBadGuy/Spawn");
            }
        }

        SpawnPattern CurrentPattern
        {
            get { return m_patterns[m_currentPattern]; }
        }

        /// <summary>
        /// The same pattern can be picked again; it is restarted either way.
        /// </summary>
        void PickNextSpawnPattern()
        {
            m_currentPattern = g_rnd.Next(m_patterns.Length);
            m_patterns[m_currentPattern].Start();
        }

        public override void Update(GameTime gameTime)
        {
            m_shakeScreenTimer.Update(gameTime);
            // Once the timer signals, the shake ends. While it runs, the force eases from the
            // start offset to zero by the timer's normalized age; at half way SmoothStep gives
            // half the offset.
            if (m_shakeScreenTimer.IsSignaled)
            {
                m_shakeForce = Vector2.Zero;
            }
            else
            {
                if (m_shakeScreenTimer.IsActive)
                {
                    m_shakeForce = Vector2.SmoothStep(m_shakingOffset, Vector2.Zero, m_shakeScreenTimer.NormalizedAge);
                }
            }

            // The pattern is updated before the expiry check, so a replacement is picked in the
            // same frame the old one ends, and its Spawn flag is read right away.
            CurrentPattern.Update(gameTime);
            if (!CurrentPattern.IsActive)
            {
                PickNextSpawnPattern();
            }
            if (CurrentPattern.Spawn)
            {
                SpawnBadGuy(false, CurrentPattern.SpawnDirection);
            }

            for (int i = 0; i < m_playerIdleTimers.Length; ++i)
            {
                m_playerIdleTimers[i].Update(gameTime);
                if (m_playerIdleTimers[i].IsSignaled)
                {
                    // The event is posted under the world's ID, and ProcessEvent performs the
                    // actual spawn.
                    GameServices.EventDispatcher.PostEvent(ID, FlyingBadGuy.SpawnFlyingBadGuyEvent, new SpawnFlyingBadGuyEventArgs((PlayerIndex)i));
                }
            }

            for (int i = 0; i < MaxPlayers; ++i)
            {
                var player = m_players[i];
                if (player.IsActive)
                {
                    // -1 marks a player who was dead before its update. If that player is alive
                    // afterwards, -1 does not match a real tile, so its idle timer is stopped.
                    int origTileX = -1;
                    if (player.IsAlive)
                        origTileX = player.Moveable.TileX;
                    player.Update(gameTime);
                    if (player.IsAlive)
                    {
                        Adjust(player.Moveable, gameTime);

                        // Only the column is compared, so moving up or down within the same column
                        // still counts as idle.
                        if (origTileX == player.Moveable.TileX)
                        {
                            m_playerIdleTimers[i].Start();
                        }
                        else
                        {
                            m_playerIdleTimers[i].Stop();
                        }
                    }
                }
            }

            // Walks backwards so RemoveAt does not skip an entry. Inactive NPCs are removed before
            // they are updated.
            for (int i = m_npcActors.Count - 1; i >= 0; i--)
            {
                var npc = m_npcActors[i];
                if (!npc.IsActive)
                {
                    m_npcActors.RemoveAt(i);
                    continue;
                }
                npc.Update(gameTime);
                // Only living NPCs are moved against the tiles and can kill players by touch.
                if (npc.IsAlive)
                {
                    Adjust(npc.Moveable, gameTime);
                    Intersect(npc);
                }
            }

            // The player checked first alternates each frame, so when both touch the crate in one
            // frame neither always wins. The second player is checked only if the first did not
            // take the crate.
            if (!Intersect(gameTime, m_checkPlayerOneFirst ? PlayerIndex.One : PlayerIndex.Two, m_crate))
            {
                Intersect(gameTime, m_checkPlayerOneFirst ? PlayerIndex.Two : PlayerIndex.One, m_crate);
            }
            m_checkPlayerOneFirst = !m_checkPlayerOneFirst;

            // Walks backwards so expired messages can be removed during the loop.
            for (int i = m_crateMessages.Count - 1; i >= 0; i--)
            {
                var message = m_crateMessages[i];
                message.Update(gameTime);
                if (!message.IsActive)
                {
                    m_crateMessages.RemoveAt(i);
                    continue;
                }

            }

            foreach (var w in m_weaponSystems)
            {
                w.Update(gameTime);
            }
        }

        /// <summary>
        /// Draws uniformly from indices 1 to Count-1.
        /// </summary>
        IWeapon PickNextWeapon(Player p)
        {
            int index = g_rnd.Next(1, m_weapons.Count);
            var weapon = m_weapons[index];
            if (weapon.Settings.Name == p.Weapon.Settings.Name)
            {
                // Only a repeat of the player's current weapon is re-rolled, by stepping to the
                // next entry and then raising the index to at least 2. With 14 weapons a roll of
                // 13 wraps to 0 and becomes 2. Index 0 is never handed out from here, since Next
                // starts at 1.
                index = (index + 1) % m_weapons.Count;
                index = Math.Max(2, index); // better not to start on the pistol
                weapon = m_weapons[index];
            }

            return weapon;
        }

        /// <summary>
        /// Selects which player gets the first crate check; it flips at the end of every Update.
        /// </summary>
        bool m_checkPlayerOneFirst = true;

        /// <summary>
        /// Handles a pickup by one active, living player: it raises the score, rolls the weapon,
        /// shows a message and smoke at the crate tile, moves the crate and posts a hit event
        /// carrying the weapon. It returns true only when the crate was taken, which lets Update
        /// skip the other player.
        /// </summary>
        bool Intersect(GameTime gameTime, PlayerIndex index, Crate crate)
        {
            Player p = m_players[(int)index];
            if (p.IsActive && p.IsAlive)
            {
                if (crate.Intersects(p.Moveable))
                {
                    m_crateScore++;
                    m_audio.PlayCue("WeaponChange");

                    var weapon = PickNextWeapon(p);

                    // The message sits at the centre of the old tile, because the crate has not
                    // moved yet.
                    m_crateMessages.Add(new CrateMessage(gameTime,
                        new Vector2((crate.Tile.X + 0.5f) * UnitToPixel, (crate.Tile.Y + 0.5f) * UnitToPixel),
                        weapon.Settings.Name));

                    //pick up crate
                    for (int i = 0; i < 4; ++i)
                    {
                        // Four smoke puffs go to random points inside the old crate tile; e.g.
                        // tile (4,2) spans x 128 to 160 and y 64 to 96.
                        Vector3 pos = new Vector3(MathHelper.Lerp(crate.Tile.X * UnitToPixel, (crate.Tile.X + 1) * UnitToPixel, (float)g_rnd.NextDouble()),
                            MathHelper.Lerp(crate.Tile.Y * UnitToPixel, (crate.Tile.Y + 1) * UnitToPixel, (float)g_rnd.NextDouble()), 0);
                        this.m_smokePS.AddParticle(pos, Vector3.Zero);
                    }

                    crate.Tile = Level.GetCrateSpawn();

                    // The new weapon reaches the player only through this event; this method never
                    // sets player.Weapon.
                    GameServices.EventDispatcher.PostEvent(p.ID, Crate.HitEvent, new CrateHitEventArgs(weapon));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Posts a death event to every living player the NPC overlaps, so one call can post to
        /// both players.
        /// </summary>
        public void Intersect(NPCBase npc)
        {
            foreach (var p in m_players)
            {
                if (p != null)
                {
                    if (p.IsAlive && npc.Moveable.Intersects(p.Moveable))
                    {
                        GameServices.EventDispatcher.PostEvent(p.ID, EntityBase.DieEvent, null);
                    }
                }
            }
        }

        public void Move(PlayerIndex index, Vector2 direction)
        {
            Player player = m_players[(int)index];
            player.Move(direction);
        }

        public void Jump(PlayerIndex index)
        {
            Player player = m_players[(int)index];
            player.Jump();
        }

        public void Fire(GameTime gameTime, PlayerIndex index)
        {
            Player player = m_players[(int)index];
            player.Fire(gameTime);
        }

        /// <summary>
        /// True only when the rectangle lies entirely outside the map's pixel bounds; a rectangle
        /// that is partly inside counts as inside.
        /// </summary>
        public bool IsOutside(Rectangle rect)
        {
            return !new Rectangle(0, 0, Width * UnitToPixel, Height * UnitToPixel).Intersects(rect);
        }

        bool IsTouchingGround(Moveable p)
        {
            return IsTouchingGround(p.Position, p.Width, p.Height);
        }

        /// <summary>
        /// Tests the tile row one pixel below the box's bottom edge, at its left and right columns;
        /// either solid tile counts as ground. For example, a box 20 tall at y 50 gives row
        /// floor(61/32) = 1. The right column uses -1, so a box 32 wide at x 48 gives left and
        /// right both equal to column 1.
        /// </summary>
        bool IsTouchingGround(Vector2 position, int width, int height)
        {
            int row = (int)Math.Floor(((position.Y + height / 2 + 1) / UnitToPixel));
            int left = (int)Math.Floor(((position.X - width / 2) / UnitToPixel));
            int right = (int)Math.Floor(((position.X + width / 2 - 1) / UnitToPixel));

            bool isTouchingLeft = Level.IsNotWalkable(left, row);
            if (isTouchingLeft) return true;

            bool isTouchingRight = Level.IsNotWalkable(right, row);
            if (isTouchingRight) return true;

            return false;
        }

        bool IsWalkable(TileHitTest.TouchingSide dir, Moveable p, float x, float y)
        {
            return IsWalkable(dir, p.Height, p.Width, x, y);
        }

        /// <summary>
        /// Maps the box at (x,y) to its corner tiles, pulling the far edges in by one pixel so a
        /// box that ends exactly on a tile boundary stays in one tile. It then checks the two
        /// corners on the requested side. For example, width 32 at x 48 gives col0 = 1 and col1 =
        /// floor(63/32) = 1.
        /// </summary>
        bool IsWalkable(TileHitTest.TouchingSide dir, int height, int width, float x, float y)
        {
            int row0 = (int)Math.Floor(((y - height / 2) / UnitToPixel));
            int row1 = (int)Math.Floor(((y + height / 2 - 1) / UnitToPixel));
            int col0 = (int)Math.Floor(((x - width / 2) / UnitToPixel));
            int col1 = (int)Math.Floor(((x + width / 2 - 1) / UnitToPixel));

            switch (dir)
            {
                case TileHitTest.TouchingSide.Top: return Level.IsWalkable(col0, row0) && Level.IsWalkable(col1, row0);
                case TileHitTest.TouchingSide.Bottom: return Level.IsWalkable(col0, row1) && Level.IsWalkable(col1, row1);
                case TileHitTest.TouchingSide.Right: return Level.IsWalkable(col1, row0) && Level.IsWalkable(col1, row1);
                case TileHitTest.TouchingSide.Left: return Level.IsWalkable(col0, row0) && Level.IsWalkable(col0, row1);
            }

            // Reached only for a side value outside the four cases above.
            throw new InvalidOperationException("Unknown hit test direction");
        }

        /// <summary>
        /// Resolves one frame of movement against the tiles. A deadly tile posts a death event and
        /// ends the step. Otherwise velocity is updated and each axis is tested at its next
        /// position. If blocked, it is snapped flush to the current tile edge and a hit event is
        /// posted. Finally the position is advanced and ground contact is recomputed.
        /// </summary>
        public void Adjust(Moveable p, GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Uses the stored TileX and TileY rather than the pixel position.
            if (Level.IsDeadly(p.TileX, p.TileY))
            {
                GameServices.EventDispatcher.PostEvent(p.OwnerID, EntityBase.DieEvent, null);
                return;
            }

            // Update velocity
            p.UpdateVelocity(elapsed);

            // Reset each frame; ground contact is set again after the move.
            p.TouchingGround = false;
            p.Drag = 0;

            // Adjust against walls
            if (p.Velocity.Y < 0)
            {
                // The axes are tested separately, each at its own next coordinate with the other
                // axis left at its current position.
                if (!IsWalkable(TileHitTest.TouchingSide.Top, p, p.Position.X, p.Position.Y + elapsed * p.Velocity.Y))
                {
                    // Snaps the top edge to the top of the current row; e.g. TileY 3 and height 20
                    // give y = 106.
                    p.Position.Y = p.TileY * UnitToPixel + p.Height / 2;
                    p.HitCeiling();

                    GameServices.EventDispatcher.PostEvent(p.OwnerID, HitTopTileEvent, null);
                }
            }
            else if (p.Velocity.Y > 0)
            {
                if (!IsWalkable(TileHitTest.TouchingSide.Bottom, p, p.Position.X, p.Position.Y + elapsed * p.Velocity.Y))
                {
                    // Puts the bottom edge on the row's floor line; e.g. TileY 3 and height 20
                    // give y = 118.
                    p.Position.Y = (p.TileY + 1) * UnitToPixel - p.Height / 2;
                    p.HitFloor();
                    GameServices.EventDispatcher.PostEvent(p.OwnerID, HitBottomTileEvent, null);
                }
            }

            if (p.Velocity.X < 0)
            {
                if (!IsWalkable(TileHitTest.TouchingSide.Left, p, p.Position.X + elapsed * p.Velocity.X, p.Position.Y))
                {
                    p.Position.X = p.TileX * UnitToPixel + p.Width / 2;
                    p.HitWall();

                    GameServices.EventDispatcher.PostEvent(p.OwnerID, HitLeftTileEvent, null);
                }
            }
            else if (p.Velocity.X > 0)
            {
                if (!IsWalkable(TileHitTest.TouchingSide.Right, p, p.Position.X + elapsed * p.Velocity.X, p.Position.Y))
                {
                    p.Position.X = (p.TileX + 1) * UnitToPixel - p.Width / 2;
                    p.HitWall();

                    GameServices.EventDispatcher.PostEvent(p.OwnerID, HitRightTileEvent, null);
                }
            }

            p.UpdatePosition(elapsed);
            p.TouchingGround = IsTouchingGround(p);
        }

        /// <summary>
        /// Applies the same tile resolution to a 2 by 2 pixel point that has no Moveable. It adds
        /// gravity scaled by mass while airborne and horizontal drag while grounded, snaps a
        /// blocked axis one pixel inside the current tile with its velocity zeroed, then integrates
        /// and tests the ground again.
        /// </summary>
        public void AdjustPoint(ref Vector2 position, ref Vector2 velocity, ref bool isTouchingGround, float mass, float wallDrag, GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // The tile is computed once from the start position and used for every snap below.
            int col = WorldToMapUnit(position.X);
            int row = WorldToMapUnit(position.Y);

            if (!isTouchingGround)
            {
                velocity.X += elapsed * mass * Gravity.X;
                velocity.Y += elapsed * mass * Gravity.Y;
            }
            else
            {
                // Each frame removes a fraction elapsed*wallDrag of the X speed; e.g. 0.016 s with
                // drag 5 cuts it by 8%.
                velocity.X -= (elapsed * wallDrag * velocity.X);
            }

            if (velocity.Y < 0)
            {
                // With size 2, half the size is 1, so the tested box spans from one pixel before
                // the point up to the point on each axis.
                if (!IsWalkable(TileHitTest.TouchingSide.Top, 2, 2, position.X, position.Y + elapsed * velocity.Y))
                {
                    // Sitting one pixel below the tile's top edge keeps the point inside its
                    // current row.
                    position.Y = row * UnitToPixel + 1;
                    velocity.Y = 0;
                }
            }
            else if (velocity.Y > 0)
            {
                if (!IsWalkable(TileHitTest.TouchingSide.Bottom, 2, 2, position.X, position.Y + elapsed * velocity.Y))
                {
                    position.Y = (row + 1) * UnitToPixel - 1;
                    velocity.Y = 0;
                }
            }

            if (velocity.X < 0)
            {
                if (!IsWalkable(TileHitTest.TouchingSide.Left, 2, 2, position.X + elapsed * velocity.X, position.Y))
                {
                    position.X = col * UnitToPixel + 1;
                    velocity.X = 0;
                }
            }
            else if (velocity.X > 0)
            {
                if (!IsWalkable(TileHitTest.TouchingSide.Right, 2, 2, position.X + elapsed * velocity.X, position.Y))
                {
                    position.X = (col + 1) * UnitToPixel - 1;
                    velocity.X = 0;
                }
            }

            position.X += elapsed * velocity.X;
            position.Y += elapsed * velocity.Y;

            isTouchingGround = IsTouchingGround(position, 2, 2);
        }

        /// <summary>
        /// Registers with the dispatcher, then picks and starts the first spawn pattern before
        /// starting the players.
        /// </summary>
        public void Start()
        {
            GameServices.EventDispatcher.RegisterClient(this);
            PickNextSpawnPattern();
            foreach (Player p in m_players)
                p.Start();
        }

        /// <summary>
        /// Returns the world to a between-rounds state: timers stopped, NPCs, messages and weapon
        /// systems cleared, players stopped and the score zeroed, with the dispatcher cleared last.
        /// </summary>
        public void Stop()
        {
            m_shakeForce = Vector2.Zero;
            m_shakeScreenTimer.Stop();

            for (int i = 0; i < m_playerIdleTimers.Length; ++i)
                m_playerIdleTimers[i].Stop();

            m_npcActors.Clear();
            m_crateMessages.Clear();
            foreach (var w in m_weaponSystems)
                w.Clear();
            foreach (var p in m_players)
                p.Stop();
            m_crateScore = 0;

            GameServices.EventDispatcher.Clear();
        }

        /// <summary>
        /// Tests a weapon probe. If the start point is off the map, it returns a tile hit clamped
        /// to the map edge. Otherwise it returns the id of the first living NPC the capsule from
        /// position along direction touches, then a tile hit if the start point is on a solid tile,
        /// and otherwise null. Only the start point is tested against tiles.
        /// </summary>
        public Intersection? Intersect(Vector3 position, Vector3 direction, float length, float radius)
        {
            // early out if point is off of the map
            if (position.X < 0 || position.Y < 0 || position.X > Width * UnitToPixel || position.Y > Height * UnitToPixel)
            {
                return new Intersection()
                {
                    IsTile = true,
                    Position = new Vector2(
                        MathHelper.Clamp(position.X, 0, (Width * UnitToPixel)), 
                        MathHelper.Clamp(position.Y, 0, (Height * UnitToPixel))
                        )
                };
            }

            var capsule = new Capsule2d(new Ray(new Vector3(position.X, position.Y, 0), new Vector3(direction.X, direction.Y, 0)), length, radius);
            // NPCs are checked in list order, so the first listed hit is returned, not the
            // nearest.
            foreach (BadGuy b in m_npcActors)
            {
                if (b.IsAlive && b.Moveable.Intersects(capsule))
                {
                    return new Intersection()
                    {
                        TargetID = b.ID
                    };
                }
            }

            int col = WorldToMapUnit(position.X);
            int row = WorldToMapUnit(position.Y);
            if (Level.IsNotWalkable(col, row))
            {
                return new Intersection()
                {
                    IsTile = true
                };
            }

            return null;
        }

        /// <summary>
        /// Fixed dispatcher id for the world; Update posts flying spawn events under it.
        /// </summary>
        public int ID
        {
            get { return 500; }
        }

        /// <summary>
        /// Handles three event ids and ignores any other, returning true in every case.
        /// </summary>
        public bool ProcessEvent(GameTime gameTime, int msgId, EventArgs e)
        {
            switch (msgId)
            {
                case BadGuy.SpawnSuperBadGuyEvent:
                    // Super bad guys start in a random direction: 1 gives Left and 0 gives Right.
                    SpawnBadGuy(true, g_rnd.Next(2) == 1 ? SpawnPattern.Direction.Left : SpawnPattern.Direction.Right);
                    break;
                case FlyingBadGuy.SpawnFlyingBadGuyEvent:
                    var args = e as SpawnFlyingBadGuyEventArgs;
                    SpawnFlyingBadGuy(args.Index);
                    break;
                case TeleportWeaponSystem.TeleportEventID:
                    var te = e as TeleportEventArgs;
                    // The event's PlayerID is used directly as an index into m_players.
                    TeleportPlayer(te.PlayerID);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Moves a living player to the crate, emitting one particle per pixel of width at the old
        /// feet and then at the new head. The target is the centre of the crate's column, half a
        /// tile above its top edge; e.g. crate tile (5,8) gives (176,240).
        /// </summary>
        void TeleportPlayer(int playerId)
        {
            var player = m_players[playerId];
            if (player.IsAlive)
            {
                //departure particles
                for (int i = 0; i < player.Moveable.Width; ++i)
                {
                    m_teleportPS.AddParticle(new Vector3(
                        player.Moveable.X - player.Moveable.Width / 2 + i,
                        player.Moveable.Y + player.Moveable.Height / 2, 0), new Vector3(0, -1, 0));
                }

                // Cleared so the player does not carry its old motion to the crate.
                player.Moveable.Velocity = Vector2.Zero;
                player.Moveable.Teleport(new Vector2(this.Crate.Tile.X * UnitToPixel + UnitToPixel/2,this.Crate.Tile.Y * UnitToPixel - UnitToPixel/2));

                //arrival particles
                for (int i = 0; i < player.Moveable.Width; ++i)
                {
                    m_teleportPS.AddParticle(new Vector3(
                        player.Moveable.X - player.Moveable.Width / 2 + i,
                        player.Moveable.Y - player.Moveable.Height / 2, 0), new Vector3(0, 1, 0));
                }
            }
        }

        /// <summary>
        /// Floors, so negative coordinates map to negative tiles: -1 gives -1, not 0.
        /// </summary>
        public int WorldToMapUnit(float x)
        {
            return (int)Math.Floor(x / UnitToPixel);
        }

        public Vector2i WorldToMapUnit(Vector2 pos)
        {
            return new Vector2i(WorldToMapUnit(pos.X), WorldToMapUnit(pos.Y));
        }

        /// <summary>
        /// Returns the tile's top-left corner, not its centre.
        /// </summary>
        public Vector2 MapToWorldUnit(Vector2i tile)
        {
            return new Vector2(tile.X * UnitToPixel, tile.Y * UnitToPixel);
        }

        /// <summary>
        /// Returns the tile's centre; e.g. (2,3) gives (80,112).
        /// </summary>
        public Vector2 MapCenterToWorldUnit(Vector2i tile)
        {
            return new Vector2((tile.X + 0.5f) * UnitToPixel, (tile.Y + 0.5f) * UnitToPixel);
        }

        /// <summary>
        /// Both points are converted to tiles before the path search.
        /// </summary>
        public List<Vector2i> GetPath(Vector2 startPoint, Vector2 endPoint)
        {
            return m_pathFinder.GetPath(WorldToMapUnit(startPoint), WorldToMapUnit(endPoint));
        }

        /// <summary>
        /// Starts from the Moveable's stored tile rather than its pixel position.
        /// </summary>
        public List<Vector2i> GetPath(Moveable m, Vector2 endPoint)
        {
            return m_pathFinder.GetPath(new Vector2i(m.TileX, m.TileY), WorldToMapUnit(endPoint));
        }

        /// <summary>
        /// Single shot means the weapon's settings do not allow continuous fire.
        /// </summary>
        public bool IsSingleShot(PlayerIndex index)
        {
            Player player = m_players[(int)index];
            return !player.Weapon.Settings.ContinousFire;
        }

        public Vector2 ShakeForce
        {
            get { return m_shakeForce; }
        }

        /// <summary>
        /// Next excludes its upper bound, so each axis lands in -10 to 9. Update then eases this
        /// offset to zero over the shake timer.
        /// </summary>
        public void Shake()
        {
            m_shakingOffset.X = g_rnd.Next(-10, 10);
            m_shakingOffset.Y = g_rnd.Next(-10, 10);
            m_shakeScreenTimer.Start();
        }
    }
}
