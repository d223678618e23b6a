using System.Drawing;


namespace PriroTia.Common
{
    public static class PointEx
    {
        /// <summary>
        /// Overflowing coordinates throw OverflowException instead of wrapping around.
        /// </summary>
        public static Point Add(this Point point, Point other)
            => checked(new Point(point.X + other.X, point.Y + other.Y));

        public static Point Subtract(this Point point, Point other)
            => checked(new Point(point.X - other.X, point.Y - other.Y));

        public static Point Multiply(this Point point, int factor)
            => checked(new Point(point.X * factor, point.Y * factor));

        /// <summary>
        /// Integer division truncates toward zero, so (5,-5)/2 gives (2,-2). A divisor of 0 throws.
        /// </summary>
        public static Point Divide(this Point point, int divisor)
            => new(point.X / divisor, point.Y / divisor);
    }
}
