/*
 * Records where a moving body touched a tile: the tile address, the hit position and one edge
 * coordinate, which is the tile's y for top or bottom hits and its x for left or right hits.
 */
using Microsoft.Xna.Framework;

namespace JumpNFight.Simulation
{
    class TileHitTest
    {
        public enum TouchingSide { Top = 0, Right, Bottom, Left };
        public int Coordinate { get; private set; }
        public Vector2 TileAddress { get; private set; }
        public Vector2 HitPosition { get; private set; }

        public TileHitTest(TouchingSide side, int x, int y, Vector2 hit)
        {
            TileAddress = new Vector2(x, y);
            HitPosition = hit;

            switch (side)
            {
                case TouchingSide.Top: Coordinate = y; break;
                case TouchingSide.Bottom: Coordinate = y; break;
                case TouchingSide.Right: Coordinate = x; break;
                case TouchingSide.Left: Coordinate = x; break;
            }
        }
    }
}
