/*
 * Hosts the visual for one workflow node and keeps AnchorPoint at the node's center, in the
 * coordinates of its CanvasAutoSize parent. The point is recomputed after every layout pass, and
 * arrows bind their endpoints to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Sysworx.Runtime.Wrappers.ELOIndexServerBS.Objects;
using EloixClient.IndexServer;
using Sysworx.Runtime.Wrappers.ELOIndexServerBS;

namespace ECMCommander.UI.Workflow
{
    /// <summary>
    /// Interaction logic for WorkflowNodeControl.xaml
    /// </summary>
    public partial class WorkflowNodeControl : UserControl
    {
        public WorkflowNodeControl()
        {
            // Required to initialize variables
            InitializeComponent();
            this.LayoutUpdated += WorkflowNodeControl_LayoutUpdated;
        }

        /// <summary>
        /// The center is half the rendered size in local space, transformed into the parent's
        /// space. For example, a 100x40 node at canvas (200,80) with no transforms gives (250,100).
        /// If the parent is not a CanvasAutoSize, AnchorPoint keeps its old value.
        /// </summary>
        void WorkflowNodeControl_LayoutUpdated(object sender, EventArgs e)
        {
            Size hostSize = this.RenderSize;
            var hostPosition = new Point(hostSize.Width / 2, hostSize.Height / 2);
            CanvasAutoSize canvasDiagram = Parent as CanvasAutoSize;
            if (canvasDiagram != null)
            {
                this.AnchorPoint = this.TransformToVisual(canvasDiagram).Transform(hostPosition);
            }
        }

        public Point AnchorPoint
        {
            get { return (Point)GetValue(AnchorPointProperty); }
            set { SetValue(AnchorPointProperty, value); }
        }

        // Using a DependencyProperty as the backing store for AnchorPoint.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty AnchorPointProperty =
            DependencyProperty.Register("AnchorPoint", typeof(Point), typeof(WorkflowNodeControl), new FrameworkPropertyMetadata(new Point()));


    }
}
