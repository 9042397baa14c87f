/*
 * Declares per-cell walkability and danger queries for a tiled map, plus an Intersection record
 * holding a hit target's ID, a tile flag and a position.
 */
using Microsoft.Xna.Framework;
using XDL.Framework;

namespace JumpNFight.Simulation
{
    interface ITiledMap
    {
        bool IsWalkable(int x, int y);
        bool IsNotWalkable(int x, int y);
        bool IsDeadly(int x, int y);
    }
   
    struct Intersection 
    {
        public int TargetID;
        public bool IsTile;
        public Vector2 Position;
    }
}
