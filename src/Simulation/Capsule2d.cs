/*
 * Models a capsule as a ray segment of the given length swept by a radius, for overlap tests
 * against boxes. The constructor builds two end spheres and a middle box, and Intersects tests
 * their union. With zero radius the spheres and box go unused and a bounded ray test is used
 * instead.
 */
using Microsoft.Xna.Framework;

namespace JumpNFight.Simulation
{
    // NOTE: Minimally implemented capsule, should not be use for anything else
    internal struct Capsule2d
    {
        private Ray Ray;
        private float Radius;

        private float m_length;
        private BoundingSphere m_bsBegin;
        private BoundingSphere m_bsEnd;
        private BoundingBox m_innerBBox;
        
        public bool IsFlat { get { return Radius == 0; } }
        
        public Capsule2d(Ray r, float length, float radius)
        {
            Ray = r;
            m_length = length;
            Radius = radius;

            m_bsBegin = new BoundingSphere(r.Position, radius);
            m_bsEnd = new BoundingSphere(r.Position + length * r.Direction, radius);

            // The middle box follows only one axis: with no Y direction it spans along X,
            // otherwise along Y. For example, start (10,5), direction (1,0), length 20 and radius
            // 4 give the box (10,1) to (30,9).
            if (r.Direction.Y == 0f)
            {
                m_innerBBox = new BoundingBox(
                    new Vector3(r.Position.X, r.Position.Y - radius, 0f),
                    new Vector3(r.Position.X + length * r.Direction.X, r.Position.Y + radius, 0f)
                    );
            }
            else
            {
                m_innerBBox = new BoundingBox(
                    new Vector3(r.Position.X - radius, r.Position.Y, 0f),
                    new Vector3(r.Position.X + radius, r.Position.Y + length * r.Direction.Y, 0f)
                    );
            }
            // A negative direction yields Min above Max on that axis, so the corners are ordered.
            m_innerBBox = new BoundingBox(Vector3.Min(m_innerBBox.Min, m_innerBBox.Max), Vector3.Max(m_innerBBox.Min, m_innerBBox.Max));
        }
        
        public bool Intersects(BoundingBox box)
        {
            if (IsFlat)
            {
                float? intersectLength = this.Ray.Intersects(box);
                // A missed ray returns null, and GetValueOrDefault then yields 0, so HasValue is
                // needed to reject the miss. A hit only counts within the segment length.
                return intersectLength.GetValueOrDefault() <= m_length && intersectLength.HasValue;
            }

            // Each end sphere covers the rounded caps, and the box covers the straight middle.
            return m_bsBegin.Intersects(box) || m_bsEnd.Intersects(box) || m_innerBBox.Intersects(box);
        }
    }
}
