using System;
using System.Collections.Generic;

namespace XDL.Framework.OpenSteer
{
    /// <summary>
    /// Grid the path finder walks: cells are Width x Height, entering a cell costs GetCost.
    /// </summary>
    public interface IMap
    {
        int Width { get; }
        int Height { get; }
        bool IsWalkable(Vector2i pos);
        int GetCost(Vector2i pos);
    }

    /// <summary>
    /// Cheapest path over walkable cells, moving to the four neighbours (A* with a Manhattan
    /// estimate).
    /// </summary>
    public class PathFinder
    {
        static readonly Vector2i[] g_neighbours = { new Vector2i(1, 0), new Vector2i(-1, 0), new Vector2i(0, 1), new Vector2i(0, -1) };
        IMap m_map;

        public PathFinder(IMap map)
        {
            m_map = map;
        }

        /// <summary>
        /// The cells after from, up to and including to; empty when to is from, off the map,
        /// not walkable or not reachable.
        /// </summary>
        public List<Vector2i> GetPath(Vector2i from, Vector2i to)
        {
            var path = new List<Vector2i>();
            if (!IsInside(from) || !IsInside(to) || !m_map.IsWalkable(to))
                return path;

            int width = m_map.Width;
            var cost = new int[width * m_map.Height];
            var previous = new int[cost.Length];
            Array.Fill(cost, int.MaxValue);
            int start = from.X + from.Y * width;
            int goal = to.X + to.Y * width;
            cost[start] = 0;

            var open = new PriorityQueue<int, int>();
            open.Enqueue(start, 0);
            int cell, priority;
            while (open.TryDequeue(out cell, out priority))
            {
                if (cell == goal)
                    break;
                var pos = new Vector2i(cell % width, cell / width);
                if (priority - Estimate(pos, to) > cost[cell])
                    continue;

                foreach (var offset in g_neighbours)
                {
                    var next = new Vector2i(pos.X + offset.X, pos.Y + offset.Y);
                    if (!IsInside(next) || !m_map.IsWalkable(next))
                        continue;
                    int index = next.X + next.Y * width;
                    int nextCost = cost[cell] + m_map.GetCost(next);
                    if (nextCost < cost[index])
                    {
                        cost[index] = nextCost;
                        previous[index] = cell;
                        open.Enqueue(index, nextCost + Estimate(next, to));
                    }
                }
            }

            if (cost[goal] == int.MaxValue)
                return path;
            for (cell = goal; cell != start; cell = previous[cell])
                path.Add(new Vector2i(cell % width, cell / width));
            path.Reverse();
            return path;
        }

        bool IsInside(Vector2i pos)
        {
            return pos.X >= 0 && pos.Y >= 0 && pos.X < m_map.Width && pos.Y < m_map.Height;
        }

        static int Estimate(Vector2i from, Vector2i to)
        {
            return Math.Abs(from.X - to.X) + Math.Abs(from.Y - to.Y);
        }
    }
}
