/*
 * Plays the first level through its simulation: players join at their spawn tiles, then run, jump
 * and fire. They score the crate, walkers and flyers spawn and chase them, and walkers are drawn
 * behind the wall. Each test starts play inside OnGame and often clears the NPCs so spawns do not
 * interfere. It then feeds keys to the gameplay screen or edits the world, and advances time with
 * Step or StepUntil before reading results. Tiles are 32 pixels, so a tile's centre is at (tile +
 * 0.5) * 32.
 */
using System;
using System.Linq;
using JumpNFight.Simulation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XDL.Framework;
using XDL.Framework.Input;
using XDL.Framework.Weapons;
using Xunit;

namespace JumpNFight.Tests
{
    public class PlayTests : GameTest
    {
        public PlayTests(GameHost host) : base(host) { }

        [Fact]
        public void PlayJoinsEachSeatAtItsSpawnTileWithThePistol()
        {
            OnGame(() =>
            {
                var gameplay = StartPlaying();
                Vector2i spawn = World.Level.GetPlayerSpawnPoint(PlayerIndex.One);
                Assert.True(Player1.IsAlive);
                Assert.Equal(spawn.X, Player1.Moveable.TileX);
                Assert.Equal(spawn.Y, Player1.Moveable.TileY);
                Assert.Equal("Pistol", Player1.Weapon.Settings.Name);
                Assert.False(World.Players[1].IsActive);

                // Seat two's device is set to the arrow keys only for this Enter, so the keyboard
                // join goes to player two; afterwards it is set to Gamepad.
                AnyInputState.InputDeviceTypes[1] = AnyInputState.InputDeviceType.ArrowKeys;
                gameplay.HandleInput(Now, Press(Keys.Enter));
                AnyInputState.InputDeviceTypes[1] = AnyInputState.InputDeviceType.Gamepad;
                Vector2i spawn2 = World.Level.GetPlayerSpawnPoint(PlayerIndex.Two);
                // Worked number: spawn tile (17, 14) gives a centre of (17.5 * 32, 14.5 * 32) =
                // (560, 464).
                Assert.Equal(new Vector2((spawn2.X + 0.5f) * 32, (spawn2.Y + 0.5f) * 32), World.Players[1].Position);
                Game.RunOneFrame();
            });
        }

        [Fact]
        public void ArrowsRunSpaceJumpsFromTheGroundOnlyAndCtrlFiresAfterTheReload()
        {
            OnGame(() =>
            {
                var gameplay = StartPlaying();
                World.NPCs.Clear();
                gameplay.HandleInput(Now, Hold(Keys.Left));
                Step(Game, 0.1);
                // After Left is held and 0.1 s passes, player one is not running right.
                Assert.False(Player1.IsRunningRight);
                gameplay.HandleInput(Now, Hold(Keys.Right));
                // Right takes effect on the same call, before any step, for both facing and
                // horizontal speed.
                Assert.True(Player1.IsRunningRight);
                Assert.True(Player1.Moveable.VX > 0);

                Step(Game, 0.5);
                gameplay.HandleInput(Now, Hold(Keys.Space));
                // From the ground Space sets VY to -650, upward since Y grows down; the last
                // argument asks for 0 decimal places.
                Assert.Equal(-650, Player1.Moveable.VY, 0);
                Step(Game, 0.1);
                float rising = Player1.Moveable.VY;
                // In the air Up leaves VY unchanged, so a jump starts only from the ground.
                gameplay.HandleInput(Now, Hold(Keys.Up));
                Assert.Equal(rising, Player1.Moveable.VY);

                Step(Game, 1);
                float vx = Player1.Moveable.VX;
                // A shot stamps LastFireTime with the current time and pushes the player back by
                // RecoilForce; he faces right, so VX drops.
                gameplay.HandleInput(Now, Press(Keys.LeftControl));
                Assert.Equal(Now.TotalGameTime, Player1.LastFireTime);
                Assert.Equal(vx - Player1.Weapon.Settings.RecoilForce, Player1.Moveable.VX);
                Step(Game, 0.5);
                // Half a second later the pistol has not reloaded, so holding Ctrl does not fire.
                gameplay.HandleInput(Now, Hold(Keys.LeftControl));
                Assert.NotEqual(Now.TotalGameTime, Player1.LastFireTime);

                // The machine gun refuses to fire 0.05 s after a shot but fires at 0.15 s, so its
                // interval lies between the two.
                Player1.Weapon = GameServices.GetService<IWeapon>("MachineGun");
                gameplay.HandleInput(Now, Hold(Keys.LeftControl));
                Assert.Equal(Now.TotalGameTime, Player1.LastFireTime);
                Step(Game, 0.05);
                gameplay.HandleInput(Now, Hold(Keys.LeftControl));
                Assert.NotEqual(Now.TotalGameTime, Player1.LastFireTime);
                Step(Game, 0.1);
                gameplay.HandleInput(Now, Hold(Keys.LeftControl));
                Assert.Equal(Now.TotalGameTime, Player1.LastFireTime);
            });
        }

        [Fact]
        public void TouchingTheCrateScoresMovesItAndHandsOverItsWeapon()
        {
            OnGame(() =>
            {
                StartPlaying();
                World.NPCs.Clear();
                var crates = World.Map.GetTilesByType("CRATE");
                Vector2i crate = World.Crate.Tile;
                // The player is put at the crate tile's centre, so the next step registers the
                // touch.
                PlacePlayer((crate.X + 0.5f) * 32, (crate.Y + 0.5f) * 32, true);
                Step(Game, 0.05);

                Assert.Equal(1, World.CrateScore);
                // The crate moves to another tile from the CRATE list. The player receives a
                // weapon other than the pistol. One message with its name appears above the old
                // crate's centre.
                Assert.NotEqual(crate, World.Crate.Tile);
                Assert.Contains(World.Crate.Tile, crates);
                Assert.NotEqual("Pistol", Player1.Weapon.Settings.Name);
                Assert.Equal(Player1.Weapon.Settings.Name, World.Messages.Single().Message);
                Assert.True(World.Messages[0].Position.Y < (crate.Y + 0.5f) * 32);
            });
        }

        [Fact]
        public void WalkersDropFromTheTopTurnAtWallsAndBurnIntoSuperWalkers()
        {
            OnGame(() =>
            {
                var gameplay = StartPlaying();
                // Player one is placed at (80, 176); StepUntil then waits up to 3 s for the first
                // walker.
                PlacePlayer(80, 176, true);
                World.NPCs.Clear();
                Assert.True(StepUntil(() => World.NPCs.Any(), 3));
                // New walkers appear within 10 pixels of x 384, which is 12 * 32, at the top
                // opening.
                Assert.InRange(World.NPCs[0].Moveable.X, 12 * 32 - 10, 12 * 32 + 10);
                Assert.Equal(0, World.NPCs[0].NPCType);

                World.NPCs.Clear();
                // One walker starts at x 48 near the left wall and must turn to run right. The
                // other starts at 330 and runs into the fire tiles, which span x 352 to 415, and
                // dies.
                var turning = AddWalker(48, 464, false);
                var burning = AddWalker(330, 464, true);
                Assert.True(StepUntil(() => !burning.IsAlive, 1));
                Assert.True(turning.IsRunningRight);
                // A burned walker comes back as type 1, again dropping in near x 384.
                Assert.True(StepUntil(() => World.NPCs.Any(n => n.NPCType == 1), 0.1));
                Assert.InRange(World.NPCs.Single(n => n.NPCType == 1).Moveable.X, 12 * 32 - 10, 12 * 32 + 10);

                // A walker placed on the player kills him within 0.1 s.
                AddWalker(80, 176, true);
                Step(Game, 0.1);
                Assert.False(Player1.IsAlive);

                // However many walkers are drawn, the wall in front covers them.
                for (int i = 0; i < 20; i++)
                    AddWalker(16, 300, true);
                // The gameplay screen is drawn into its own 768 by 512 target, the level's pixel
                // size. The pixel at (16, 300), inside the left wall column, is read back and
                // compared with the foreground layer there.
                var frame = new RenderTarget2D(Game.GraphicsDevice, 768, 512);
                Game.GraphicsDevice.SetRenderTarget(frame);
                gameplay.Draw(Now);
                Game.GraphicsDevice.SetRenderTarget(null);
                var drawn = new Color[1];
                var wall = new Color[1];
                frame.GetData(0, new Rectangle(16, 300, 1, 1), drawn, 0, 1);
                World.Map.Foreground.GetData(0, new Rectangle(16, 300, 1, 1), wall, 0, 1);
                Assert.Equal(wall[0], drawn[0]);

                // A pattern spawns once per entry, then nothing.
                var pattern = new SpawnPattern(TimeSpan.Zero, TimeSpan.FromSeconds(1), "R");
                // With one second elapsed, the "R" entry is due, so Spawn is true with direction
                // Right. A second update at the same time yields nothing because that entry is
                // spent.
                pattern.Start();
                var second = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1));
                pattern.Update(second);
                Assert.True(pattern.Spawn);
                Assert.Equal(SpawnPattern.Direction.Right, pattern.SpawnDirection);
                pattern.Update(second);
                Assert.False(pattern.Spawn);
            });
        }

        [Fact]
        public void AnIdlePlayerBringsFlyersThatFollowAPathToHimAtMostFive()
        {
            OnGame(() =>
            {
                StartPlaying();
                PlacePlayer(80, 176, true);
                // No flyer appears in the first 4.5 s of standing still, but one does by 5.1 s.
                StepWithoutWalkers(4.5);
                Assert.DoesNotContain(World.NPCs, n => n.NPCType == NPCBase.TYPE_FLYINGBADGUY);
                StepWithoutWalkers(0.6);
                var flyer = (FlyingBadGuy)World.NPCs.Single(n => n.NPCType == NPCBase.TYPE_FLYINGBADGUY);
                // Only the flyer is kept, so its path and its approach to the player are measured
                // alone.
                World.NPCs.RemoveAll(n => n != flyer);

                Step(Game, 0.1);
                // The flyer's path ends at the player's tile, and a further second of steps brings
                // it closer.
                Assert.Equal(new Vector2i(Player1.Moveable.TileX, Player1.Moveable.TileY), flyer.Path.Last());
                float distance = Vector2.Distance(flyer.Moveable.Position, Player1.Position);
                Step(Game, 1);
                Assert.True(Vector2.Distance(flyer.Moveable.Position, Player1.Position) < distance);

                // Six spawn requests for player one, handled in one short step, leave five flyers.
                for (int i = 0; i < 6; i++)
                    GameServices.EventDispatcher.PostEvent(World.ID, FlyingBadGuy.SpawnFlyingBadGuyEvent, new SpawnFlyingBadGuyEventArgs(PlayerIndex.One));
                Step(Game, 0.05);
                Assert.Equal(5, World.NPCs.Count(n => n.NPCType == NPCBase.TYPE_FLYINGBADGUY));
                Game.RunOneFrame();
            });
        }
    }
}
