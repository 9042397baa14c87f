/*
 * Fires each weapon from a fixed stance and checks what the shot does to walkers, the screen
 * shake, the player or the weapon's live projectiles. Arm starts play and clears the NPCs. It
 * moves the crate away from the player, places player one and swaps in the named weapon. Fire then
 * shoots through World.Fire at the current time. Walkers are added at set pixel positions, and
 * time is stepped before reading health, life, slicing or the projectile lists.
 */
using System.Linq;
using JumpNFight.Simulation;
using JumpNFight.Weapons;
using Microsoft.Xna.Framework;
using XDL.Framework;
using XDL.Framework.Weapons;
using Xunit;

namespace JumpNFight.Tests
{
    /// <summary>
    /// Player 1 stands on the floor at the left wall (x 80) facing right and fires.
    /// </summary>
    public class WeaponTests : GameTest
    {
        public WeaponTests(GameHost host) : base(host) { }

        /// <summary>
        /// Order matters here: the weapon is set last, after the placement step, so nothing before
        /// it replaces the weapon under test.
        /// </summary>
        void Arm(string weapon)
        {
            StartPlaying();
            World.NPCs.Clear();
            // Player one stands at x 80, tile 2. The crate is redrawn until its tile X is at least
            // 5, so touching it cannot swap the weapon.
            while (World.Crate.Tile.X < 5)
                World.Crate.Tile = World.Level.GetCrateSpawn();
            PlacePlayer(80, 464, true);
            Step(Game, 0.05);
            Player1.Weapon = GameServices.GetService<IWeapon>(weapon);
        }

        void Fire()
        {
            World.Fire(Now, PlayerIndex.One);
        }

        [Fact]
        public void BulletsFlyAsParticlesAndHurtTheFirstEnemyInTheirWay()
        {
            OnGame(() =>
            {
                Arm("Pistol");
                var walker = AddWalker(300, 464, false);
                Fire();
                Step(Game, 0.3);
                // Walker health starts at 100 here, so one pistol hit leaves 100 minus the
                // weapon's Damage.
                Assert.Equal(100 - Player1.Weapon.Settings.Damage, walker.Health);
                Game.RunOneFrame();

                // A thick shot's step to the left that passes the walker between its two ends.
                var step = World.Intersect(new Vector3(walker.Moveable.X + 40, walker.Moveable.Y, 0), -Vector3.UnitX, 80, 2);
                // The step starts 40 pixels right of the walker and runs 80 pixels left, so the
                // walker lies midway and is the target found.
                Assert.Equal(walker.ID, step.Value.TargetID);
            });
        }

        [Fact]
        public void TheMiniGunShakesTheScreen()
        {
            OnGame(() =>
            {
                Arm("MiniGun");
                // At most three shots, each 0.1 s apart so the gun can fire again, until the shake
                // force is non-zero; 0.3 s later it is back to zero.
                for (int i = 0; i < 3 && World.ShakeForce == Vector2.Zero; i++)
                {
                    Step(Game, 0.1);
                    Fire();
                    Step(Game, 1 / 60.0);
                }
                Assert.NotEqual(Vector2.Zero, World.ShakeForce);
                Step(Game, 0.3);
                Assert.Equal(Vector2.Zero, World.ShakeForce);
            });
        }

        [Fact]
        public void TheShotgunsPelletsKillAnEnemyAtCloseRange()
        {
            OnGame(() =>
            {
                Arm("Shotgun");
                // At x 220 the walker is 140 pixels in front of the player, near enough for the
                // pellets to kill it within 0.2 s.
                var walker = AddWalker(220, 464, false);
                Fire();
                Step(Game, 0.2);
                Assert.False(walker.IsAlive);
            });
        }

        [Fact]
        public void TheRocketsBlastThrowsEnemiesWithin150Pixels()
        {
            OnGame(() =>
            {
                Arm("RPG");
                var hit = AddWalker(300, 464, false);
                // The rocket hits the walker at x 300. The near one at (380, 400) is about 102
                // pixels from that point, so it is thrown right and dies. The far one, about 300
                // pixels away, survives.
                var near = AddWalker(380, 400, false);
                var far = AddWalker(600, 464, true);
                Fire();
                Step(Game, 0.6);
                Assert.False(hit.IsAlive);
                Assert.False(near.IsAlive);
                Assert.True(near.Moveable.VX > 0);
                Assert.True(far.IsAlive);
            });
        }

        [Fact]
        public void TheBFGPassesThroughEnemies()
        {
            OnGame(() =>
            {
                Arm("BFG");
                var first = AddWalker(250, 464, false);
                var second = AddWalker(330, 464, false);
                Fire();
                Step(Game, 0.6);
                // Both walkers die, so the shot carried on through the first.
                Assert.False(first.IsAlive);
                Assert.False(second.IsAlive);
            });
        }

        [Fact]
        public void TheDiscSlicesBouncesAndGoesAtItsSecondWall()
        {
            OnGame(() =>
            {
                Arm("DiscGun");
                // The weapon system's entity list holds the live discs, so an empty list means the
                // disc is gone.
                var discs = GameServices.GetService<DiscGunWeaponSystem>("DiscGun").Entities;
                var walker = AddWalker(300, 464, false);
                Fire();
                Step(Game, 0.3);
                Assert.True(walker.IsSliced);

                // The player moves up to (80, 176). Within 0.8 s the disc has turned back with
                // negative VX, and 1.2 s later it has gone.
                PlacePlayer(80, 176, true);
                Step(Game, 0.8);
                Assert.True(discs.Single().Moveable.VX < 0);
                Step(Game, 1.2);
                Assert.Empty(discs);
            });
        }

        [Fact]
        public void TheGrenadeFliesInAnArcAndBlastsWhenItsTimeIsUp()
        {
            OnGame(() =>
            {
                Arm("GrenadeLauncher");
                var grenades = GameServices.GetService<GrenadeLauncherWeaponSystem>("GrenadeLauncher").Entities;
                Fire();
                Step(Game, 0.05);
                // Shortly after the shot the grenade is rising, with negative VY.
                Assert.True(grenades.Single().Moveable.VY < 0);
                Step(Game, 1.9);
                // About 1.95 s after the shot, a walker is put 40 pixels from the grenade. Within
                // 0.1 s the grenade blasts and kills it.
                var walker = AddWalker(grenades.Single().Moveable.X + 40, 464, true);
                Step(Game, 0.1);
                Assert.Empty(grenades);
                Assert.False(walker.IsAlive);
            });
        }

        [Fact]
        public void TheLandMineArmsAfterASecondThenBlastsWhenTouched()
        {
            OnGame(() =>
            {
                Arm("LandMine");
                var mines = GameServices.GetService<LandMineWeaponSystem>("LandMine").Entities;
                Fire();
                // A walker on the mine in the first 0.1 s survives, because the mine is not yet
                // active.
                var early = AddWalker(mines[0].Moveable.X, 464, true);
                Step(Game, 0.1);
                Assert.False(mines[0].IsActive);
                Assert.True(early.IsAlive);

                // Clearing the NPCs keeps the early walker from setting off the mine once it arms.
                World.NPCs.Clear();
                Step(Game, 1);
                Assert.True(mines[0].IsActive);
                Game.RunOneFrame();
                var walker = AddWalker(mines[0].Moveable.X, 464, true);
                Step(Game, 0.05);
                Assert.Empty(mines);
                Assert.False(walker.IsAlive);
            });
        }

        [Fact]
        public void TeleportPutsThePlayerAboveTheCrate()
        {
            OnGame(() =>
            {
                Arm("Teleport");
                Vector2i crate = World.Crate.Tile;
                Fire();
                Step(Game, 1 / 60.0);
                // One frame after the shot the player stands at the crate column's centre, above
                // the crate's top edge at crate.Y * 32.
                Assert.Equal((crate.X + 0.5f) * 32, Player1.Position.X);
                Assert.True(Player1.Position.Y < crate.Y * 32);
            });
        }

        [Fact]
        public void FlamesFallBurnEnemiesAndThrowGroundedPlayers()
        {
            OnGame(() =>
            {
                Arm("FlameThrower");
                var walker = AddWalker(170, 464, false);
                Fire();
                // StepUntil waits up to 0.3 s for the walker at x 170 to lose health.
                Assert.True(StepUntil(() => walker.Health < 100, 0.3));

                World.NPCs.Clear();
                // Thirty shots a frame apart lay flames ahead. The player is then moved to x 220
                // and is thrown upward, with negative VY, within 0.2 s.
                for (int i = 0; i < 30; i++)
                {
                    Fire();
                    Step(Game, 1 / 60.0);
                }
                PlacePlayer(220, 464, true);
                Assert.True(StepUntil(() => Player1.Moveable.VY < 0, 0.2));
            });
        }

        [Fact]
        public void TheMaskTurnsEnemiesItFacesWithinTwoTiles()
        {
            OnGame(() =>
            {
                Arm("TheMask");
                var facing = AddWalker(150, 464, false);
                var far = AddWalker(250, 464, false);
                // No shot is fired. The walker 70 pixels in front turns to run right, while the
                // one 170 pixels away keeps its direction.
                Step(Game, 0.05);
                Assert.True(facing.IsRunningRight);
                Assert.False(far.IsRunningRight);
            });
        }

        [Fact]
        public void TheLightSaberSlicesTheEnemyInFront()
        {
            OnGame(() =>
            {
                Arm("LightSaber");
                // At x 125 the walker is 45 pixels in front of the player, within the saber's
                // reach.
                var walker = AddWalker(125, 464, false);
                Fire();
                Step(Game, 0.05);
                Assert.True(walker.IsSliced);
                Game.RunOneFrame();
            });
        }
    }
}
