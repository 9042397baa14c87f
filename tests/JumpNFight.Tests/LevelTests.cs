/*
 * Checks the first level's layout once the game runs. It checks the 24 by 16 tile grid, the two
 * spawn tiles, the fire tiles in the floor, the crates and the ring of walls with a gap in the
 * ceiling. It also checks the pixel size of the map layers.
 */
using JumpNFight.Simulation;
using Microsoft.Xna.Framework;
using XDL.Framework;
using Xunit;

namespace JumpNFight.Tests
{
    /// <summary>
    /// What the built Level1 gives the game once it has started.
    /// </summary>
    public class LevelTests : GameTest
    {
        public LevelTests(GameHost host) : base(host) { }

        [Fact]
        public void Level1HasBothSpawnsCratesAFirePitAndWallsAroundAnOpenTop()
        {
            OnGame(() =>
            {
                Level level = World.Level;
                Assert.Equal(24, level.Width);
                Assert.Equal(16, level.Height);
                Assert.Equal(new Vector2i(6, 14), level.GetPlayerSpawnPoint(PlayerIndex.One));
                Assert.Equal(new Vector2i(17, 14), level.GetPlayerSpawnPoint(PlayerIndex.Two));
                Assert.Equal(new[] { new Vector2i(11, 15), new Vector2i(12, 15) }, level.FireTiles);
                Assert.True(level.IsDeadly(11, 15));
                var crates = World.Map.GetTilesByType("CRATE");
                Assert.Equal(8, crates.Count);
                // Tile Y grows downward, so the tile just below each crate is at Y + 1 and must be
                // solid.
                foreach (var crate in crates)
                    Assert.True(level.IsNotWalkable(crate.X, crate.Y + 1));

                for (int x = 0; x < 24; x++)
                {
                    // Row 0 is solid except x 10 to 14, the opening at the top; row 15 is solid
                    // except the fire tiles 11 and 12.
                    Assert.Equal(x < 10 || x > 14, level.IsNotWalkable(x, 0));
                    Assert.Equal(x != 11 && x != 12, level.IsNotWalkable(x, 15));
                }
                for (int y = 1; y < 15; y++)
                    Assert.True(level.IsNotWalkable(0, y) && level.IsNotWalkable(23, y));
                Assert.True(level.IsWalkable(6, 14));
                // A coordinate outside the grid counts as not walkable.
                Assert.True(level.IsNotWalkable(-1, 5));

                // 768 by 512 pixels is the 24 by 16 grid at 32 pixels a tile.
                Assert.Equal(768, World.Map.Background.Width);
                Assert.Equal(512, World.Map.Foreground.Height);
            });
        }
    }
}
