namespace MINELIX.Tragic.Model
{
    /// <summary>
    /// A position on a grid (the maze). Points with the same coordinates are equal.
    /// </summary>
    public class Point
    {
        public int X { get; set; }
        public int Y { get; set; }

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public Point(Point other)
            : this(other.X, other.Y)
        {
        }

        public override bool Equals(object obj)
        {
            var compare = obj as Point;
            return compare != null && X == compare.X && Y == compare.Y;
        }

        public override int GetHashCode()
        {
            // Equal points give equal hashes: (1, 2) gives 397 ^ 2 = 399. X and Y can be set, so
            // changing a point that is a dictionary or set key loses it there.
            return (X * 397) ^ Y;
        }
    }
}
