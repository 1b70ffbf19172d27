/*
 * Checks the routes that ArrowRoute.GetPoints returns for given source and destination centres.
 * Direct cases compare the end point with values worked out by hand. Orthogonal cases check point
 * counts, route shape through AssertOrthogonalIntoBorder, obstacle clearance, and the fallback
 * when every route is blocked. Each test builds its own points and obstacles; only TargetSize is
 * shared.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Sysworx.Runtime.Wrappers.ELOIndexServerBS.Objects;
using Xunit;

namespace ECMCommander.UI.Workflow.Tests
{
    /// <summary>
    /// The rules of an arrow's route, through ArrowRoute.GetPoints as Arrow calls it, with a
    /// 100x40 target.
    /// </summary>
    public class ArrowRouteTests
    {
        /// <summary>
        /// Its halves, 50 and 20, are what both GetPoints and AssertOrthogonalIntoBorder measure
        /// the border from.
        /// </summary>
        static readonly Size TargetSize = new Size(100, 40);

        /// <summary>
        /// For (0,0) to (200,100), the fractions 50/200 = 0.25 and 20/100 = 0.2 put the last 0.2 of
        /// the line inside, so the end is (160,80). The second row takes min(0.25, 1), giving
        /// (150,15). From (400,300), 0.1 wins, giving (220,120).
        /// </summary>
        [Theory]
        [InlineData(0, 0, 200, 100, 160, 80)]
        [InlineData(0, 0, 200, 20, 150, 15)]
        [InlineData(400, 300, 200, 100, 220, 120)]
        public void DirectIsOneSegmentToTheBorderOnTheLineBetweenTheCentres(double sourceX, double sourceY, double destinationX, double destinationY, double endX, double endY)
        {
            IReadOnlyList<Point> points = ArrowRoute.GetPoints(new Point(sourceX, sourceY), new Point(destinationX, destinationY), TargetSize, WorkflowConnectionMode.Direct, new Rect[0]);

            Assert.Equal(2, points.Count);
            Assert.Equal(new Point(sourceX, sourceY), points[0]);
            // The end comes from a division, so it is compared to six decimal places.
            Assert.Equal(endX, points[1].X, 6);
            Assert.Equal(endY, points[1].Y, 6);
        }

        /// <summary>
        /// Rows offset in both axes get one bend on the destination's column, such as (0,0),
        /// (200,0), (200,80). Rows sharing a row or a column get a single segment, to (250,100) and
        /// (200,80).
        /// </summary>
        [Theory]
        [InlineData(0, 0, 200, 100, 3)]
        [InlineData(400, 300, 200, 100, 3)]
        [InlineData(0, 100, 300, 100, 2)]
        [InlineData(200, -200, 200, 100, 2)]
        public void OrthogonalMeetsTheBorderAtARightAngleInOneSegmentForNodesInLine(double sourceX, double sourceY, double destinationX, double destinationY, int pointCount)
        {
            Point source = new Point(sourceX, sourceY);
            Point destination = new Point(destinationX, destinationY);

            IReadOnlyList<Point> points = ArrowRoute.GetPoints(source, destination, TargetSize, WorkflowConnectionMode.Orthogonal, new Rect[0]);

            Assert.Equal(pointCount, points.Count);
            AssertOrthogonalIntoBorder(points, source, destination);
        }

        /// <summary>
        /// In the second row no one-bend route exists, because delta.Y is 0. The routes along y =
        /// 100 cross the obstacle, so the first clear route turns above the target: (0,100),
        /// (0,70), (300,70), (300,80).
        /// </summary>
        [Theory]
        // Across the first segment of the first route, which turns at (200, 0).
        [InlineData(0, 0, 200, 100, 80, -20, 40, 40)]
        // Between two nodes in line, so that only a route with two bends is clear.
        [InlineData(0, 100, 300, 100, 100, 80, 40, 40)]
        public void OrthogonalTakesARouteThatCrossesNoObstacle(double sourceX, double sourceY, double destinationX, double destinationY, double left, double top, double width, double height)
        {
            Point source = new Point(sourceX, sourceY);
            Point destination = new Point(destinationX, destinationY);
            Rect obstacle = new Rect(left, top, width, height);

            IReadOnlyList<Point> points = ArrowRoute.GetPoints(source, destination, TargetSize, WorkflowConnectionMode.Orthogonal, new[] { obstacle });

            AssertOrthogonalIntoBorder(points, source, destination);
            for (int i = 1; i < points.Count; i++)
            {
                // Strict comparisons, as in ArrowRoute.Crosses: a segment that only touches an
                // obstacle's edge does not count.
                bool crosses = Math.Min(points[i - 1].X, points[i].X) < obstacle.Right && Math.Max(points[i - 1].X, points[i].X) > obstacle.Left &&
                    Math.Min(points[i - 1].Y, points[i].Y) < obstacle.Bottom && Math.Max(points[i - 1].Y, points[i].Y) > obstacle.Top;
                Assert.False(crosses, "segment " + i + " crosses the obstacle");
            }
        }

        [Fact]
        public void OrthogonalTakesTheFirstRouteWhenNoneIsClear()
        {
            Point source = new Point(0, 0);
            Point destination = new Point(200, 100);
            // One rectangle covers every candidate route, so GetPoints falls back to the first
            // one, which turns at (200,0).
            Rect[] everything = { new Rect(-1000, -1000, 2000, 2000) };

            IReadOnlyList<Point> points = ArrowRoute.GetPoints(source, destination, TargetSize, WorkflowConnectionMode.Orthogonal, everything);

            Assert.Equal(new[] { source, new Point(200, 0), new Point(200, 80) }, points);
        }

        /// <summary>
        /// The route starts at the source, has only horizontal and vertical segments, and its last
        /// segment comes from outside the target to meet its border at a right angle.
        /// </summary>
        static void AssertOrthogonalIntoBorder(IReadOnlyList<Point> points, Point source, Point destination)
        {
            double halfWidth = TargetSize.Width / 2;
            double halfHeight = TargetSize.Height / 2;
            Assert.Equal(source, points[0]);
            for (int i = 1; i < points.Count; i++)
            {
                // The XOR holds only when exactly one coordinate is unchanged, so a zero-length
                // segment fails as well as a slanted one.
                Assert.True(points[i].X == points[i - 1].X ^ points[i].Y == points[i - 1].Y, "segment " + i + " is neither horizontal nor vertical");
            }
            Point end = points[points.Count - 1];
            Point last = points[points.Count - 2];
            // A vertical last segment must meet the top or bottom edge. For example, the end
            // (200,80) is 20 from the centre at y 100, its x of 200 lies in 150..250, and the
            // segment starts at y 0, outside.
            if (last.X == end.X)
            {
                Assert.Equal(halfHeight, Math.Abs(end.Y - destination.Y), 6);
                Assert.InRange(end.X, destination.X - halfWidth, destination.X + halfWidth);
                Assert.True(Math.Abs(last.Y - destination.Y) > halfHeight, "the last segment starts inside the target");
            }
            else
            {
                Assert.Equal(halfWidth, Math.Abs(end.X - destination.X), 6);
                Assert.InRange(end.Y, destination.Y - halfHeight, destination.Y + halfHeight);
                Assert.True(Math.Abs(last.X - destination.X) > halfWidth, "the last segment starts inside the target");
            }
        }
    }
}
