/*
 * Holds a crate's tile position and a matching one-tile bounding box in pixels; each Tile
 * assignment rebuilds the box that Intersects tests against.
 */
using Microsoft.Xna.Framework;
using XDL.Framework;

namespace JumpNFight.Simulation
{
    class Crate
    {
        public const int HitEvent = 3001;

        public Vector2i Tile
        {
            get { return m_position; }
            set
            {
                m_position = value;
                m_bbox.Min = new Vector3(m_position.X * World.UnitToPixel, m_position.Y * World.UnitToPixel, 0);
                m_bbox.Max = new Vector3((m_position.X + 1) * World.UnitToPixel, (m_position.Y + 1) * World.UnitToPixel, 0);
            }
        }

        public bool Intersects(Moveable other)
        {
            return other.Intersects(m_bbox);
        }

        /// <summary>
        /// The box stays at its default until Tile is first assigned.
        /// </summary>
        BoundingBox m_bbox = new BoundingBox();
        Vector2i m_position = Vector2i.Zero;
    }
}
