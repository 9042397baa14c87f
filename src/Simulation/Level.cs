/*
 * Turns a TileMap into the grid that movement, path search and crate spawning query. The
 * constructor writes fire tiles as '.' and walls as 'X' into a flat char array indexed x + y *
 * width, and leaves every other cell at '\0'. The walkable and deadly checks read that array
 * through TryGetTile, which treats any cell off the map as a wall. A parallel MapCell array holds
 * a cost and two tag slots for each cell, set and read through the IMap methods. Crate spawns are
 * picked at random from the CRATE tiles, never the same tile twice in a row when there is more
 * than one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XDL.Framework.OpenSteer;
using XDL.Framework;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JumpNFight.Simulation
{
    class Level : IMap, ITiledMap
    {
        /// <summary>
        /// Per-cell data for path search: the cost read by GetCost and the two tag categories
        /// written by Tag and read by IsTagged.
        /// </summary>
        struct MapCell
        {
            public int Tag0;
            public int Tag1;
            public int Cost;
        }

        Random m_rnd = new Random();

        Vector2i[] m_spawnPos = new Vector2i[2];
        TileMap m_map;
        
        MapCell[] m_cells;
        /// <summary>
        /// -1 matches no index, so the first GetCrateSpawn call always keeps its random pick.
        /// </summary>
        int m_lastSpawnPos = -1; 

        List<Vector2i> m_crateSpawnTiles;
        List<Vector2i> m_fireTiles;

        char[] Tiles;

        public Level(TileMap map)
        {
            m_map = map;
            m_cells = new MapCell[m_map.Width * m_map.Height];
            for (int i = 0; i < m_cells.Length; i++)
            {
                // Every cell starts at cost 1; IncCost can only raise a cell to 5.
                m_cells[i].Cost = 1;
                m_cells[i].Tag0 = 0;
                m_cells[i].Tag1 = 0;
            }

            m_crateSpawnTiles = m_map.GetTilesByType("CRATE");
            m_fireTiles = m_map.GetTilesByType("FIRE");
            // Only the first PLAYER1 and PLAYER2 tiles are used, and the map must have at least
            // one of each, because indexing an empty list throws.
            m_spawnPos[0] = m_map.GetTilesByType("PLAYER1")[0];
            m_spawnPos[1] = m_map.GetTilesByType("PLAYER2")[0];

            Tiles = new char[m_map.Width * m_map.Height];
            foreach (var tile in m_fireTiles)
            {
                Tiles[tile.X + tile.Y * m_map.Width] = '.';
            }
            // Walls are written after fire, so a tile listed under both types ends up as 'X'.
            var wallTiles = m_map.GetTilesByType("X");
            foreach (var tile in wallTiles)
            {
                Tiles[tile.X + tile.Y * m_map.Width] = 'X';
            }
        }

        /// <summary>
        /// Raises the eight neighbours of (i, j), but not the cell itself; neighbours off the map
        /// are dropped by IncCost, so at (0, 0) only (1, 0), (0, 1) and (1, 1) change.
        /// </summary>
        void IncQuadrantCost(int i, int j)
        {
            Vector2i[] offsets = new Vector2i[]
            {
                new Vector2i(1, 0),
                new Vector2i(0, 1),
                new Vector2i(-1, 0),
                new Vector2i(0, -1),
                new Vector2i(1, -1),
                new Vector2i(-1, -1),
                new Vector2i(1, 1),
                new Vector2i(-1, 1)
            };
            foreach (var offset in offsets)
            {
                IncCost(offset.X + i, offset.Y + j);
            }            
        }

        void IncCost(int i, int j)
        {
            if (i < 0 || i >= m_map.Width)
                return;

            if (j < 0 || j >= m_map.Height)
                return;

            // The cost is set, not added to, so calling this again on a cell still leaves it at 5.
            m_cells[i + j * m_map.Width].Cost = 5;
        }

        char GetTile(int i, int j)
        {
            // No bounds check here; a coordinate off the map has to go through TryGetTile.
            return Tiles[i + j*m_map.Width];
        }

        char? TryGetTile(int tilex, int tiley)
        {
            // Anything outside the map reads as a wall, so IsWalkable is false and IsNotWalkable
            // true there.
            if (tilex < 0 || tilex >= m_map.Width)
                return 'X';
            if (tiley < 0 || tiley >= m_map.Height)
                return 'X';

            return GetTile(tilex, tiley);
        }

        public Vector2i GetPlayerSpawnPoint(PlayerIndex index)
        {
            // The cast uses the enum value as the index, so only PlayerIndex.One and Two fit the
            // two-element array.
            return m_spawnPos[(int)index];
        }

        public List<Vector2i> FireTiles
        {
            get { return m_fireTiles; }
        }
        public bool IsWalkable(int x, int y)
        {
            char? tile = TryGetTile(x, y);

            // Everything except a wall counts as walkable, fire tiles and unmarked cells included.
            return tile != 'X';
        }

        public bool IsNotWalkable(int x, int y)
        {
            char? tile = TryGetTile(x, y);

            return tile == 'X';
        }

        public bool IsDeadly(int x, int y)
        {
            char? tile = TryGetTile(x, y);

            return tile == '.';
        }

        public Vector2i GetCrateSpawn()
        {
            // A repeat of the last pick steps on to the next tile, wrapping round: with 3 tiles
            // and a last pick of 2, a roll of 2 becomes 0. With a single tile, (0 + 1) % 1 is 0,
            // so it repeats.
            var r = m_rnd.Next(m_crateSpawnTiles.Count);
            if (m_lastSpawnPos == r)
                r = (r + 1) % m_crateSpawnTiles.Count;

            m_lastSpawnPos = r;

            return m_crateSpawnTiles[m_lastSpawnPos];
        }

        public int Width
        {
            get { return m_map.Width; }
        }
        public int Height
        {
            get { return m_map.Height; }
        }

        public int GetCost(Vector2i pos)
        {
            // No bounds check: pos must lie on the map.
            return m_cells[pos.X + pos.Y * m_map.Width].Cost;
        }

        public bool IsWalkable(Vector2i pos)
        {
            return IsWalkable(pos.X, pos.Y);
        }

        public float GetHeight(Vector2i pos)
        {
            // The map is flat, so both height overloads return 0.
            return 0f;
        }

        public float GetHeight(int x, int y)
        {
            return 0f;
        }

        public void Tag(Vector2i pos, int tag, int tagCategory)
        {
            // Only categories 0 and 1 exist; any other number throws ArgumentException.
            switch (tagCategory)
            {
                case 0:
                    m_cells[pos.X + pos.Y * m_map.Width].Tag0 = tag;
                    break;
                case 1:
                    m_cells[pos.X + pos.Y * m_map.Width].Tag1 = tag;
                    break;

                default:
                    throw new ArgumentException("Invalid tag identifier");
            }

        }

        /// <summary>
        /// Cells start with 0 in both slots, so asking for tag 0 is true on any cell never tagged.
        /// </summary>
        public bool IsTagged(Vector2i pos, int tag, int tagCategory)
        {
            switch (tagCategory)
            {
                case 0:
                    return m_cells[pos.X + pos.Y * m_map.Width].Tag0 == tag;
                case 1:
                    return m_cells[pos.X + pos.Y * m_map.Width].Tag1 == tag;

                default:
                    throw new ArgumentException("Invalid tag identifier");
            }
        }
    }
}
