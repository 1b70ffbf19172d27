using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Sysworx.Runtime.Wrappers.ELOIndexServerBS.Objects;

namespace ECMCommander.UI.Workflow
{
    /// <summary>
    /// Computes the points of an <see cref="Arrow"/>'s route, from the centre of its source node to
    /// the border of its target node. It uses only Point, Vector, Rect and Size, so that it runs
    /// without WPF's user interface.
    /// </summary>
    public static class ArrowRoute
    {
        /// <summary>
        /// Space kept between a route with two bends and the rectangle that it goes around.
        /// </summary>
        const double Gap = 10;

        /// <summary>
        /// Returns the route from source to the border of the target's rectangle (destinationSize
        /// centred on destination). Direct gives one straight segment. Orthogonal gives horizontal
        /// and vertical segments that meet the border at a right angle: a single segment for nodes
        /// in line, else the first route with one bend, then with two, that crosses none of the
        /// obstacles, or the first route when none is clear.
        /// </summary>
        public static IReadOnlyList<Point> GetPoints(Point source, Point destination, Size destinationSize, WorkflowConnectionMode mode, IReadOnlyList<Rect> obstacles)
        {
            double halfWidth = destinationSize.Width / 2;
            double halfHeight = destinationSize.Height / 2;
            Vector delta = destination - source;
            if (mode == WorkflowConnectionMode.Direct)
            {
                // The part of the line, counted back from the destination, that lies inside the target.
                double inside = Math.Min(1, Math.Min(Fraction(halfWidth, delta.X), Fraction(halfHeight, delta.Y)));
                return new[] { source, destination - delta * inside };
            }

            bool inColumn = Math.Abs(delta.X) <= halfWidth;
            bool inRow = Math.Abs(delta.Y) <= halfHeight;
            // The target's edges that face the source.
            double edgeX = destination.X - Math.Sign(delta.X) * halfWidth;
            double edgeY = destination.Y - Math.Sign(delta.Y) * halfHeight;

            var routes = new List<Point[]>();
            if (inColumn && !inRow)
                routes.Add(new[] { source, new Point(source.X, edgeY) });
            if (inRow && !inColumn)
                routes.Add(new[] { source, new Point(edgeX, source.Y) });
            if (!inRow && delta.X != 0)
                routes.Add(new[] { source, new Point(destination.X, source.Y), new Point(destination.X, edgeY) });
            if (!inColumn && delta.Y != 0)
                routes.Add(new[] { source, new Point(source.X, destination.Y), new Point(edgeX, destination.Y) });

            // Routes with two bends turn at the midpoint, beside the target, or beside an obstacle.
            var turns = new List<Point>
            {
                source + delta / 2,
                new Point(destination.X - halfWidth - Gap, destination.Y - halfHeight - Gap),
                new Point(destination.X + halfWidth + Gap, destination.Y + halfHeight + Gap)
            };
            foreach (Rect obstacle in obstacles)
            {
                turns.Add(new Point(obstacle.Left - Gap, obstacle.Top - Gap));
                turns.Add(new Point(obstacle.Right + Gap, obstacle.Bottom + Gap));
            }
            foreach (Point turn in turns)
            {
                if (Math.Abs(turn.X - destination.X) > halfWidth)
                    routes.Add(new[] { source, new Point(turn.X, source.Y), new Point(turn.X, destination.Y), new Point(destination.X - Math.Sign(destination.X - turn.X) * halfWidth, destination.Y) });
                if (Math.Abs(turn.Y - destination.Y) > halfHeight)
                    routes.Add(new[] { source, new Point(source.X, turn.Y), new Point(destination.X, turn.Y), new Point(destination.X, destination.Y - Math.Sign(destination.Y - turn.Y) * halfHeight) });
            }
            return routes.FirstOrDefault(route => !Crosses(route, obstacles)) ?? routes[0];
        }

        /// <summary>
        /// The fraction of delta that half of a size covers, infinite where delta is 0.
        /// </summary>
        static double Fraction(double half, double delta)
        {
            return delta == 0 ? double.PositiveInfinity : half / Math.Abs(delta);
        }

        /// <summary>
        /// Whether a segment of the route passes through the inside of an obstacle. The segments
        /// are horizontal or vertical, so their bounds tell.
        /// </summary>
        static bool Crosses(Point[] route, IReadOnlyList<Rect> obstacles)
        {
            for (int i = 1; i < route.Length; i++)
            {
                foreach (Rect obstacle in obstacles)
                {
                    if (Math.Min(route[i - 1].X, route[i].X) < obstacle.Right && Math.Max(route[i - 1].X, route[i].X) > obstacle.Left &&
                        Math.Min(route[i - 1].Y, route[i].Y) < obstacle.Bottom && Math.Max(route[i - 1].Y, route[i].Y) > obstacle.Top)
                        return true;
                }
            }
            return false;
        }
    }
}
