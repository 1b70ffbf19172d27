/*
 * Draws one straight black line between two points as a self-sizing Grid, with a small black
 * square marking the line's midpoint. Source and Destination are dependency properties. Changing
 * either one runs OnEndPointChanged, which pairs the changed value with the other end's current
 * value and passes both to ResetPoints. ResetPoints moves the line's single segment and re-centers
 * the square on the midpoint of the path. The line's start also follows Source through a binding
 * set up in the constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Data;


namespace ECMCommander.UI.Workflow
{
    public sealed class GraphEdge : Grid
    {
        public static readonly DependencyProperty ArrowAngleProperty = DependencyProperty.Register("ArrowAngle", typeof(double), typeof(GraphEdge), new FrameworkPropertyMetadata(45.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty ArrowLengthProperty = DependencyProperty.Register("ArrowLength", typeof(double), typeof(GraphEdge), new FrameworkPropertyMetadata(12.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty IsArrowClosedProperty = DependencyProperty.Register("IsArrowClosed", typeof(bool), typeof(GraphEdge), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Both endpoints share one change callback, and their metadata asks for no layout
        /// invalidation; the redraw comes from ResetPoints updating the geometry.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Point), typeof(GraphEdge), new FrameworkPropertyMetadata(new Point(), OnEndPointChanged));
        public static readonly DependencyProperty DestinationProperty = DependencyProperty.Register("Destination", typeof(Point), typeof(GraphEdge), new FrameworkPropertyMetadata(new Point(), OnEndPointChanged));

        public double ArrowAngle
        {
            get { return (double)GetValue(ArrowAngleProperty); }
            set { SetValue(ArrowAngleProperty, value); }
        }

        public double ArrowLength
        {
            get { return (double)GetValue(ArrowLengthProperty); }
            set { SetValue(ArrowLengthProperty, value); }
        }

        public bool IsArrowClosed
        {
            get { return (bool)GetValue(IsArrowClosedProperty); }
            set { SetValue(IsArrowClosedProperty, value); }
        }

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

        /// <summary>
        /// These are plain references with no effect on drawing here; they only record which node
        /// controls the edge joins.
        /// </summary>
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
        /// The changed property's value is taken from e.NewValue and the other endpoint is read
        /// from the edge. Example: setting Destination to (100,40) while Source is (0,0) calls
        /// ResetPoints((0,0),(100,40)).
        /// </summary>
        static void OnEndPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphEdge edge = (GraphEdge)d;
            Point point1 = new Point();
            Point point2 = new Point();


            if (e.Property.Equals(GraphEdge.DestinationProperty))
            {
                point2 = (Point)e.NewValue;
                point1 = edge.Source;
            }
            else
            {
                point2 = edge.Destination;
                point1 = (Point)e.NewValue;
            }
            edge.ResetPoints(point1, point2);
        }

        LineSegment m_segment1 = null;
        LineSegment m_segment2 = null;
        PathGeometry m_geometry = null;
        PathGeometry m_geometryArrow = null;

        Shape m_marker = null;

        /// <summary>
        /// Builds an open figure whose StartPoint is bound to Source and whose only segment is
        /// m_segment2, so ResetPoints moves the far end by updating that segment's Point. MinWidth
        /// and MinHeight give the Path a layout size of at least 1x1 even when both ends coincide.
        /// </summary>
        public GraphEdge()
        {


            m_segment2 = new LineSegment(new Point(), true);

            PathFigure myPathFigure = new PathFigure(new Point(), new LineSegment[] { m_segment2 }, false);
            m_geometry = new PathGeometry(new PathFigure[] { myPathFigure });
            Binding mySourceBinding = new Binding() { Source = this, Path = new PropertyPath(SourceProperty) };

            BindingOperations.SetBinding(myPathFigure, PathFigure.StartPointProperty, mySourceBinding);

            Path myPath = new Path()
            {
                Data = m_geometry,
                StrokeThickness = 1,
                Stroke = Brushes.Black,
                MinWidth = 1,
                MinHeight = 1
            };

            Children.Add(myPath);
        }

        PathFigure CalculateArrow(PathFigure pathfig, Point pt1, Point pt2)
        {
            Matrix myMatrix = new Matrix();

            Vector delta = pt1 - pt2;
            delta.Normalize();

            delta *= ArrowLength;
            PolyLineSegment lineSegment = pathfig.Segments[0] as PolyLineSegment;

            lineSegment.Points.Clear();

            myMatrix.Rotate(ArrowAngle / 2);
            pathfig.StartPoint = pt2 + (delta * myMatrix);
            lineSegment.Points.Add(pt2);

            myMatrix.Rotate(-ArrowAngle);
            lineSegment.Points.Add(pt2 + (delta * myMatrix));

            pathfig.IsFilled = IsArrowClosed;

            return pathfig;
        }

        public void ResetPoints()
        {
            ResetPoints(Source, Destination);
        }

        public void ResetPoints(Point pStart, Point pEnd)
        {
            // The start point follows Source through its binding, but that binding updates only
            // after this change callback, so it is set here too before the midpoint is taken.
            this.m_geometry.Figures[0].SetCurrentValue(PathFigure.StartPointProperty, pStart);
            this.m_segment2.Point = pEnd;


            // If finding or placing the midpoint throws, the exception is swallowed. The marker
            // then keeps its last position, while the line keeps the new endpoints already set
            // above.
            try
            {
                Point p;
                Point pt;
                // The midpoint is measured along the path's length: a start of (0,0) and an end of
                // (100,40) give (50,20).
                m_geometry.GetPointAtFractionLength(0.5, out p, out pt);
                // The marker is created on the first successful reset and added to Children once;
                // later calls only move it.
                if (m_marker == null)
                {
                    m_marker = new Rectangle()
                    {
                        Width = 5,
                        Height = 5,
                        Fill = new SolidColorBrush(Colors.Black)
                    };
                    // Top-left alignment makes Margin act as an offset from the Grid's corner, so
                    // the square can be placed at an absolute point.
                    m_marker.HorizontalAlignment = HorizontalAlignment.Left;
                    m_marker.VerticalAlignment = VerticalAlignment.Top;
                    Children.Add(m_marker);
                }
                // Subtracting half of the 5-pixel size centers the square: a midpoint of (50,20)
                // gives a margin of (47.5,17.5,0,0).
                m_marker.Margin = new Thickness(p.X - 2.5, p.Y - 2.5, 0, 0);

            }
            catch (Exception)
            {
            }
        }
    }
}
