namespace XDL.Framework
{
    /// <summary>
    /// Integer 2D coordinate, used for tiles.
    /// </summary>
    public struct Vector2i
    {
        public static readonly Vector2i Zero = new Vector2i(0, 0);

        public int X;
        public int Y;

        public Vector2i(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
