/*
 * Draws the link between two workflow nodes as a WPF Shape. A change to any dependency property
 * re-measures and re-renders the shape, so WPF reads DefiningGeometry again. That getter asks
 * ArrowRoute.GetPoints for the route, passing the rectangles from ObstacleProvider, and strokes
 * the points into a frozen StreamGeometry. SourceNode, DestinationNode and Assoc are only stored
 * here; this class never reads them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using EloixClient.IndexServer;
using Sysworx.Runtime.Wrappers.ELOIndexServerBS.Objects;

namespace ECMCommander.UI.Workflow
{
    /// <summary>
    /// The link between two nodes: a route from Source, the centre of the source node, to the
    /// border of the target node's rectangle (DestinationWidth x DestinationHeight centred on
    /// Destination), with a head at its end. <see cref="ArrowRoute"/> computes the route.
    /// </summary>
    public class Arrow : Shape
    {
        /// <summary>
        /// Each change of these properties redraws the arrow.
        /// </summary>
        const FrameworkPropertyMetadataOptions Redraws = FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender;

        /// <summary>
        /// The largest radius of a rounded bend.
        /// </summary>
        const double CornerRadius = 8;

        /// <summary>
        /// Source and Destination default to (0,0) and the target size to 0 by 0. With a zero size,
        /// a Direct route ends at Destination itself, because GetPoints then counts none of the
        /// line as inside the target.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Point), typeof(Arrow), new FrameworkPropertyMetadata(new Point(), Redraws));
        public static readonly DependencyProperty DestinationProperty = DependencyProperty.Register("Destination", typeof(Point), typeof(Arrow), new FrameworkPropertyMetadata(new Point(), Redraws));
        public static readonly DependencyProperty DestinationWidthProperty = DependencyProperty.Register("DestinationWidth", typeof(double), typeof(Arrow), new FrameworkPropertyMetadata(0.0, Redraws));
        public static readonly DependencyProperty DestinationHeightProperty = DependencyProperty.Register("DestinationHeight", typeof(double), typeof(Arrow), new FrameworkPropertyMetadata(0.0, Redraws));
        /// <summary>
        /// The head defaults to 10 across and 5 deep, and RoutingMode below defaults to Orthogonal.
        /// </summary>
        public static readonly DependencyProperty HeadWidthProperty = DependencyProperty.Register("HeadWidth", typeof(double), typeof(Arrow), new FrameworkPropertyMetadata(10.0, Redraws));
        public static readonly DependencyProperty HeadHeightProperty = DependencyProperty.Register("HeadHeight", typeof(double), typeof(Arrow), new FrameworkPropertyMetadata(5.0, Redraws));
        public static readonly DependencyProperty RoutingModeProperty = DependencyProperty.Register("RoutingMode", typeof(WorkflowConnectionMode), typeof(Arrow), new FrameworkPropertyMetadata(WorkflowConnectionMode.Orthogonal, Redraws));

        public Point Source
        {
            get { return (Point)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public Point Destination
        {
            get { return (Point)GetValue(DestinationProperty); }
            set { SetValue(DestinationProperty, value); }
        }

        public double DestinationWidth
        {
            get { return (double)GetValue(DestinationWidthProperty); }
            set { SetValue(DestinationWidthProperty, value); }
        }

        public double DestinationHeight
        {
            get { return (double)GetValue(DestinationHeightProperty); }
            set { SetValue(DestinationHeightProperty, value); }
        }

        public double HeadWidth
        {
            get { return (double)GetValue(HeadWidthProperty); }
            set { SetValue(HeadWidthProperty, value); }
        }

        public double HeadHeight
        {
            get { return (double)GetValue(HeadHeightProperty); }
            set { SetValue(HeadHeightProperty, value); }
        }

        public WorkflowConnectionMode RoutingMode
        {
            get { return (WorkflowConnectionMode)GetValue(RoutingModeProperty); }
            set { SetValue(RoutingModeProperty, value); }
        }

        public WorkflowNodeControl SourceNode
        {
            get;
            set;
        }

        public WorkflowNodeControl DestinationNode
        {
            get;
            set;
        }

        /// <summary>
        /// Gives the rectangles that an Orthogonal route goes around.
        /// </summary>
        public Func<Arrow, IReadOnlyList<Rect>> ObstacleProvider
        {
            get;
            set;
        }

        public WFNodeAssoc Assoc
        {
            get;
            set;
        }

        /// <summary>
        /// The route's segments, with rounded bends when WorkflowGlobalSettings.CurvedLines is set,
        /// and two head strokes, HeadHeight long along the last segment and HeadWidth apart.
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                // ObstacleProvider is called again on every read of the geometry, and no provider
                // means no obstacles. GetPoints returns at least two points in each mode, so
                // points[0] and points[Count - 2] exist.
                IReadOnlyList<Point> points = ArrowRoute.GetPoints(Source, Destination, new Size(DestinationWidth, DestinationHeight), RoutingMode, ObstacleProvider != null ? ObstacleProvider(this) : new Rect[0]);
                StreamGeometry geometry = new StreamGeometry();
                using (StreamGeometryContext context = geometry.Open())
                {
                    // An open, unfilled figure, so only the stroke of the route is drawn.
                    context.BeginFigure(points[0], false, false);
                    for (int i = 1; i < points.Count - 1; i++)
                    {
                        Vector before = points[i - 1] - points[i];
                        Vector after = points[i + 1] - points[i];
                        // The radius is capped at half the shorter neighbouring segment, so two
                        // bends never share the same length: with segments 30 and 12 long it is
                        // min(8, 6) = 6. A zero-length segment gives 0, which also keeps the
                        // divisions below from dividing by zero.
                        double radius = WorkflowGlobalSettings.CurvedLines ? Math.Min(CornerRadius, Math.Min(before.Length, after.Length) / 2) : 0;
                        if (radius > 0)
                        {
                            // The line stops radius short of the bend, and a quadratic curve with
                            // the bend as its control point ends radius along the next segment, in
                            // place of the corner.
                            context.LineTo(points[i] + before * (radius / before.Length), true, false);
                            context.QuadraticBezierTo(points[i], points[i] + after * (radius / after.Length), true, false);
                        }
                        else
                        {
                            context.LineTo(points[i], true, false);
                        }
                    }
                    Point end = points[points.Count - 1];
                    context.LineTo(end, true, false);

                    // back points from the tip toward the previous point. When the last two points
                    // coincide it has no direction, so the head is left out and no zero vector is
                    // normalized.
                    Vector back = points[points.Count - 2] - end;
                    if (back.Length > 0)
                    {
                        back.Normalize();
                        // For example, a last segment running right into (100,50) gives back =
                        // (-1,0). With the defaults, side = (0,-5) and headBase = (95,50), so the
                        // strokes run (95,45) to (100,50) to (95,55).
                        Vector side = new Vector(-back.Y, back.X) * (HeadWidth / 2);
                        Point headBase = end + back * HeadHeight;
                        // A second open figure, so the head strokes are not joined to the route.
                        context.BeginFigure(headBase + side, false, false);
                        context.LineTo(end, true, false);
                        context.LineTo(headBase - side, true, false);
                    }
                }
                // Freezing makes the finished geometry unmodifiable, so WPF needs no change
                // tracking for it; the using block has already closed the context.
                geometry.Freeze();
                return geometry;
            }
        }
    }
}
