/*
 * Displays an ELO workflow diagram on a canvas as node controls joined by arrows, and lets the
 * user select, drag, link and unlink nodes unless ReadOnly is set. SetWorkflowDiagram (or the
 * WFDiagram setter) stores the diagram and rebuilds the view through populateControl: node
 * controls first, keyed by node Id, then one arrow per association, with each arrow's endpoints
 * bound to its nodes' AnchorPoint. A left press focuses a node and records a drag anchor,
 * MouseMove drags the node and writes its position back, and a Shift release links the previously
 * focused node to the current one. Clicking an arrow selects it, and Delete removes its
 * association. All focus changes go through SetFocusedNodeControl, which raises
 * FocusedNodeChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Sysworx.Runtime.Wrappers.ELOIndexServerBS.Objects;
using Sysworx.Runtime.Wrappers.ELOIndexServerBS;
using System.Windows.Input;
using EloixClient.IndexServer;

using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using System.ComponentModel;

namespace ECMCommander.UI.Workflow
{
    /// <summary>
    /// WorkflowRenderControl is the user interface control used for render ELOWorkFlow Diagram
    /// </summary>
    
    public partial class WorkflowRenderControl : UserControl
    {
        /// <summary>
        /// The drag anchor captured on mouse-down holds the node's Canvas left/top and the pointer
        /// position in canvas coordinates, so MouseMove can keep the pointer's offset inside the
        /// node.
        /// </summary>
        double m_originalLeft;
        double m_originalTop;
        System.Windows.Point m_startPoint;

        /// <summary>
        /// One-shot timer: populateControl starts it with a 50 ms interval, and the first tick
        /// stops it.
        /// </summary>
        DispatcherTimer m_dispatcherTimer = new DispatcherTimer();

         /// <summary>
         /// Reapplies each node's Canvas position from its PosX/PosY, read through the node stored
         /// in Tag, then asks the canvas to re-measure. Unlike BuildWFNodeControl, this adds no
         /// 1-pixel offset.
         /// </summary>
         void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            
            m_dispatcherTimer.Stop();
            
            foreach (WorkflowNodeControl nc in m_nodeControls.Values)
            {
                ELOWorkflowNode node = (ELOWorkflowNode)nc.Tag;
               
                 Canvas.SetLeft(nc, node.PosX);
                 Canvas.SetTop(nc, node.PosY);
               
            }
             canvDisplay.InvalidateMeasure();
        }


        ELOWorkflowDiagram m_diagram = null;

        /// <summary>
        /// Read from the global default once, when the control is constructed; later changes to the
        /// global setting do not reach an existing control.
        /// </summary>
        WorkflowConnectionMode m_connectionRoutingMode = WorkflowGlobalSettings.DefaultConnectionMode;

        /// <summary>
        /// The focused node changes only through SetFocusedNodeControl, so that FocusedNodeChanged
        /// is raised. The previous node is set when focus moves between two nodes, and it becomes
        /// the source end of a Shift-click link.
        /// </summary>
        WorkflowNodeControl m_focusedNodeControl = null;
        WorkflowNodeControl m_previousFocusedNodeControl = null;

        /// <summary>
        /// Set by clicking an arrow and consumed by the Delete key; pressing a node or rebuilding
        /// the view clears it.
        /// </summary>
        Arrow m_focusedArrow = null;

        /// <summary>
        /// m_isDown is set by a left press on a focused node. m_isDragging turns on once the
        /// pointer has moved past the system drag distance. Both are cleared on button release, in
        /// ReadOnly mode and on rebuild.
        /// </summary>
        bool m_isDown = false;
        bool m_isDragging = false;

        /// <summary>
        /// Blocks adding nodes, dragging, Shift-click linking and Delete; selecting nodes and
        /// arrows still works.
        /// </summary>
        bool m_readOnly = false;

        /// <summary>
        /// m_nodeControls is keyed by node Id. edges is keyed by the association object.
        /// m_arrowList feeds routing-mode changes and arrow highlighting.
        /// </summary>
        Dictionary<int, WorkflowNodeControl> m_nodeControls = new Dictionary<int, WorkflowNodeControl>();
        Dictionary<WFNodeAssoc, Arrow> edges = new Dictionary<WFNodeAssoc, Arrow>();
        List<Arrow> m_arrowList = new List<Arrow>();

        /// <summary>
        /// Raised only when the focused node actually changes, with both the old and the new node;
        /// either one may be null.
        /// </summary>
        public event EventHandler<FocusedWorkflowNodeChangedEventArgs> FocusedNodeChanged;

        /// <summary>
        /// Mouse moves and key releases are handled on the whole control, so a drag continues while
        /// the pointer is over other parts of the control.
        /// </summary>
        public WorkflowRenderControl()
        {
            InitializeComponent();
            this.MouseMove += new MouseEventHandler(WorkflowRenderControl_MouseMove);
            this.KeyUp += WorkflowRenderControl_KeyUp;
            m_dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
        }



        [Browsable(false)]
        public WorkflowNodeControl FocusedNodeControl
        {
            get { return m_focusedNodeControl; }
        }

        /// <summary>
        /// A plain flag read by each event handler; changing it does not rebuild or restyle
        /// anything.
        /// </summary>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ReadOnly
        {
            get { return m_readOnly; }
            set { m_readOnly = value; }
        }

        ///<summary>
        /// Gets or sets the method the control uses to route connections between nodes.
        ///</summary> 
        [Browsable(true)]
        [DefaultValue(WorkflowConnectionMode.Orthogonal)]
        public WorkflowConnectionMode ConnectionRoutingMode
        {
            get
            {
                return m_connectionRoutingMode;
            }
            // Setting the current mode again does nothing. Otherwise every arrow in m_arrowList
            // gets the new mode and is redrawn; arrows built later take the mode in
            // BuildWFAssocArrow.
            set
            {
                if (m_connectionRoutingMode == value)
                    return;

                m_connectionRoutingMode = value;

                foreach (var curArrow in m_arrowList)
                {
                    curArrow.RoutingMode = value;
                    curArrow.InvalidateVisual();
                }
            }
        }

        [Browsable(false)]
        public WorkflowNodeControl PreviousFocusedNodeControl
        {
            get { return m_previousFocusedNodeControl; }
        }

        /// <summary>
        /// Build a Node control
        /// </summary>
        /// <param name="node">The workflow node to affect to the Node control</param>
        /// <returns></returns>
        protected WorkflowNodeControl BuildWFNodeControl(ELOWorkflowNode node)
        {
            // The control is placed one pixel right of and below the node's stored PosX/PosY. The
            // node is kept both as DataContext for the XAML and as Tag, which the drag, timer and
            // linking code cast back to ELOWorkflowNode.
            WorkflowNodeControl nodeControl = new WorkflowNodeControl();
            Canvas.SetLeft(nodeControl, node.PosX + 1);
            Canvas.SetTop(nodeControl, node.PosY + 1);
            nodeControl.DataContext = node;
            nodeControl.MouseLeftButtonUp += new MouseButtonEventHandler(nc_MouseLeftButtonUp);
            nodeControl.MouseLeftButtonDown += new MouseButtonEventHandler(nc_MouseLeftButtonDown);
            nodeControl.Background = this.Background;
            nodeControl.Tag = node;
            canvDisplay.Children.Add(nodeControl);
            // Keyed by node Id so that associations can find both of their ends, and so that the
            // timer and the obstacle query can reach every node.
            m_nodeControls.Add(node.Id, nodeControl);
            return nodeControl;
        }

        /// <summary>
        /// Build an Arrow control
        /// </summary>
        /// <param name="ctlFrom">Source Node control</param>
        /// <param name="ctlTo">Destination node control</param>
        /// <param name="assoc">Association object for the arrow</param>
        protected void BuildWFAssocArrow(WorkflowNodeControl ctlFrom, WorkflowNodeControl ctlTo, WFNodeAssoc assoc)
        {
            try
            {
                Arrow arrow = new Arrow();
                // A duplicate or null assoc throws here and is swallowed below, before the arrow
                // is listed or drawn.
                edges.Add(assoc, arrow);
                arrow.Stroke = Brushes.Black;
                arrow.StrokeThickness = 1;
                arrow.HeadHeight = 5;
                arrow.HeadWidth = 10;
                // Each arrow gets the current routing mode and both of its node controls.
                // ObstacleProvider lets the arrow request the other nodes' rectangles when it
                // routes.
                arrow.RoutingMode = this.ConnectionRoutingMode;
                arrow.SourceNode = ctlFrom;
                arrow.DestinationNode = ctlTo;
                arrow.ObstacleProvider = GetObstacleRects;
                arrow.MouseLeftButtonUp += new MouseButtonEventHandler(Arrow_MouseLeftButtonUp);
                arrow.KeyUp += Arrow_KeyUp;
                arrow.Assoc = assoc;
                m_arrowList.Add(arrow);

                // The arrow's endpoints follow each node's AnchorPoint, and the destination node's
                // actual size is bound as well, so moving or resizing a node updates the arrow
                // without any code here.
                var sourceBinding = new Binding()
                {
                    Source = ctlFrom,
                    Path = new PropertyPath(WorkflowNodeControl.AnchorPointProperty)
                };
                var targetBinding = new Binding()
                {
                    Source = ctlTo,
                    Path = new PropertyPath(WorkflowNodeControl.AnchorPointProperty)
                };

                var targetWidthBinding = new Binding()
                {
                    Source = ctlTo,
                    Path = new PropertyPath(WorkflowNodeControl.ActualWidthProperty)
                };

                var targetHeightBinding = new Binding()
                {
                    Source = ctlTo,
                    Path = new PropertyPath(WorkflowNodeControl.ActualHeightProperty)
                };

                BindingOperations.SetBinding(arrow, Arrow.SourceProperty, sourceBinding);
                BindingOperations.SetBinding(arrow, Arrow.DestinationProperty, targetBinding);
                BindingOperations.SetBinding(arrow, Arrow.DestinationWidthProperty, targetWidthBinding);
                BindingOperations.SetBinding(arrow, Arrow.DestinationHeightProperty, targetHeightBinding);

                // A Z-index of -1 draws arrows beneath the node controls, which keep the default
                // of 0 in the same canvas.
                Panel.SetZIndex(arrow, -1);
                canvDisplay.Children.Add(arrow);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Add a <see cref="ELOWorkflowNode"/> object from the given <see cref="WorkflowNodeType"/>
        /// </summary>
        /// <param name="nodeType">The desired node type, from <see cref="WorkflowNodeType"/></param>
        public void AddWorkflowNode(WorkflowNodeType nodeType)
        {
            // A diagram must be set first, because the node is created in m_diagram.Nodes. The
            // control is built at whatever PosX/PosY the new node carries.
            if (ReadOnly)
                return;

            // create a new node control and add it to the control

            ELOWorkflowNode node = this.m_diagram.Nodes.NewNode("New workflow node", null, null, null, null, true, null, null, nodeType, null, null, null);
            node.TypeEnum = nodeType;
            BuildWFNodeControl(node);
         }

        #region Events


        /// <summary>
        /// Only Delete is handled, and only while ReadOnly is off. The focused arrow's association
        /// is removed from the diagram first, then the arrow leaves m_arrowList, edges and the
        /// canvas, and the arrow selection is cleared.
        /// </summary>
        void WorkflowRenderControl_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                if (ReadOnly)
                    return;

                if (m_focusedArrow != null)
                {
                    Arrow arrow = m_focusedArrow;
                    WFNodeAssoc assoc = arrow.Assoc;

                    m_diagram.Nodes.RemoveAssoc(assoc.nodeFrom, assoc.nodeTo, true);

                    m_arrowList.Remove(arrow);
                    edges.Remove(assoc);
                    canvDisplay.Children.Remove(arrow);

                    m_focusedArrow = null;

                }
                else if (m_focusedNodeControl != null)
                {
                }
            }
        }

        void WorkflowRenderControl_MouseMove(object sender, MouseEventArgs e)
        {
            // ReadOnly cancels any drag in progress on the next move.
            if (ReadOnly)
            {
                m_isDown = false;
                m_isDragging = false;
                return;
            }

            if (m_isDown)
            {
                // Dragging begins once the pointer is farther than the system minimum drag
                // distance from the press point on either axis, measured in canvas coordinates.
                if ((!m_isDragging &&
                    ((Math.Abs(e.GetPosition(this.canvDisplay).X - m_startPoint.X) > SystemParameters.MinimumHorizontalDragDistance) ||
                    (Math.Abs(e.GetPosition(this.canvDisplay).Y - m_startPoint.Y) > SystemParameters.MinimumVerticalDragDistance))))
                    m_isDragging = true;


                if (m_isDragging)
                {
                    System.Windows.Point p = Mouse.GetPosition(this.canvDisplay);
                    double x, y;

                    // Example: a press at (100,50) on a node at left 80, top 40, followed by a
                    // move to (130,70), sets top 70-(50-40)=60 and left 130-(100-80)=110. The
                    // pointer stays 20,10 into the node.
                    Canvas.SetTop(m_focusedNodeControl, y = p.Y - (m_startPoint.Y - m_originalTop));
                    Canvas.SetLeft(m_focusedNodeControl, x = p.X - (m_startPoint.X - m_originalLeft));
                    canvDisplay.InvalidateMeasure();
                    ELOWorkflowNode node = (ELOWorkflowNode)m_focusedNodeControl.Tag;
                    // The position is written back to the node truncated to int, so the timer and
                    // later rebuilds place the node here.
                    node.PosX = (int)x;
                    node.PosY = (int)y;
                }
            }
        }

        /// <summary>
        /// Populates the specified control for displaying the <see cref="WorkflowRenderControl"/>
        /// </summary>
        private void populateControl()
        {
            // Rebuilds everything from m_diagram. It first clears the canvas, the arrow list, the
            // focus (raising FocusedNodeChanged if a node was focused), the arrow selection and
            // the drag state.
            canvDisplay.Children.Clear();

            m_arrowList.Clear();

            SetFocusedNodeControl(null);
            m_previousFocusedNodeControl = null;
            m_focusedArrow = null;
            m_isDown = false;
            m_isDragging = false;

            try
            {
                if (m_diagram != null)
                {
                    // The diagram is viewed as its index-server WFDiagram to reach the association
                    // matrix. Either matrix or its assocs may be null, and then no arrows are
                    // built.
                    EloixClient.IndexServer.WFDiagram wfDiag = m_diagram;
                    // Fresh dictionaries replace the old ones, so controls from an earlier diagram
                    // are no longer referenced here.
                    m_nodeControls = new Dictionary<int, WorkflowNodeControl>();
                    edges = new Dictionary<EloixClient.IndexServer.WFNodeAssoc, Arrow>();

                    // nodes

                    foreach (ELOWorkflowNode node in m_diagram.Nodes)
                    {
                        BuildWFNodeControl(node);
                    }

                    // Nodes must exist before arrows, because each association looks up both ends
                    // in m_nodeControls. An association with an unknown Id is skipped, and the rest
                    // is built.
                    if (wfDiag.matrix != null)
                    {
                        if (wfDiag.matrix.assocs != null)
                        {
                            foreach (EloixClient.IndexServer.WFNodeAssoc curAssoc in wfDiag.matrix.assocs)
                            {
                                WorkflowNodeControl sourceCtlNode;
                                WorkflowNodeControl targetCtlNode;
                                if (!m_nodeControls.TryGetValue(curAssoc.nodeFrom, out sourceCtlNode) || !m_nodeControls.TryGetValue(curAssoc.nodeTo, out targetCtlNode))
                                    continue;

                                BuildWFAssocArrow(sourceCtlNode, targetCtlNode, curAssoc);

                            }
                        }
                    }



                    // After everything is built, the one-shot timer reapplies the node positions
                    // 50 ms later.
                    m_dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
                    m_dispatcherTimer.Start();

                }
                else
                {
                    // With no diagram the canvas stays empty and the node map is emptied.
                    if (m_nodeControls != null) m_nodeControls.Clear();
                    
                }



            }
            catch (Exception)
            {
            }
        }

        void Arrow_KeyUp(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Restyles every listed arrow: the clicked one red and 2 pixels thick, all others black
        /// and 1 pixel thick. Node focus is then dropped, which restores the node's background and
        /// raises FocusedNodeChanged if a node was focused.
        /// </summary>
        void Arrow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Arrow arrow = (Arrow)sender;
            foreach (Arrow curArrow in m_arrowList)
            {
                if (!curArrow.Equals(arrow))
                {
                    curArrow.Stroke = Brushes.Black;
                    curArrow.StrokeThickness = 1;
                    
                }
                else
                {
                    curArrow.StrokeThickness = 2;
                    curArrow.Stroke = Brushes.Red;
                 }

            }

            m_focusedArrow = arrow;


            if (m_focusedNodeControl != null)
                m_focusedNodeControl.Background = this.Background;
            SetFocusedNodeControl(null);

        }

        /// <summary>
        /// A press on a different node, or with no node focused, turns that node orange, moves the
        /// old focus into m_previousFocusedNodeControl and focuses the pressed node. A press on the
        /// already focused node changes nothing. Example: click A, then B, and B is focused with A
        /// as previous.
        /// </summary>
        void nc_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WorkflowNodeControl nc = (WorkflowNodeControl)sender;
            bool toReset = true;
            if (m_focusedNodeControl != null)
            {
                if (!m_focusedNodeControl.Equals(nc))
                {
                    m_focusedNodeControl.Background = this.Background;
                 }
                else
                {
                    toReset = false;
                }

            }

            if (toReset)
            {
                nc.Background = new SolidColorBrush(Colors.Orange);
                if (m_focusedNodeControl != null)
                {
                    m_previousFocusedNodeControl = m_focusedNodeControl;
                 }
                SetFocusedNodeControl(nc);
            }

            // The drag anchor is recorded whenever a node is focused. In ReadOnly mode m_isDown is
            // forced off, so selection still works but no drag starts.
            if (m_focusedNodeControl != null)
            {

                m_startPoint = e.GetPosition(this.canvDisplay);

                m_originalLeft = Canvas.GetLeft(m_focusedNodeControl);
                m_originalTop = Canvas.GetTop(m_focusedNodeControl);

                m_isDown = true;
            }
            else
            {
                m_isDown = false;
            }

            if (ReadOnly)
            {
                m_isDown = false;
            }
            // Pressing a node clears the arrow selection, so Delete no longer targets an arrow.
            m_focusedArrow = null;
        }

        /// <summary>
        /// Shift held at release links the previously focused node to the focused one. Mouse-down
        /// runs first, so Shift-clicking B after A focuses B, makes A the previous node, and here
        /// creates the association from A to B.
        /// </summary>
        void nc_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!ReadOnly && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
            {
                if (m_focusedNodeControl != null && m_previousFocusedNodeControl != null)
                {
                    if (!m_focusedNodeControl.Equals(m_previousFocusedNodeControl))
                    {

                        ELOWorkflowNode wfNodeFrom = (ELOWorkflowNode)m_previousFocusedNodeControl.Tag;
                        ELOWorkflowNode wfNodeTo = (ELOWorkflowNode)m_focusedNodeControl.Tag;

                        m_diagram.Nodes.NewAssoc(wfNodeFrom.Id, wfNodeTo.Id);
                        // The new association is looked up in the inner diagram's matrix by its
                        // two node Ids, and the first match is drawn.
                        WFNodeAssoc assoc = m_diagram.InnerDiagram.matrix.assocs.FirstOrDefault(i => i.nodeFrom == wfNodeFrom.Id && i.nodeTo == wfNodeTo.Id);


                        BuildWFAssocArrow(m_previousFocusedNodeControl, m_focusedNodeControl, assoc);
                        // Clearing the previous node stops another Shift release on the same node
                        // from linking again; clicking a further node makes the current one the
                        // new source.
                        m_previousFocusedNodeControl = null;

                    }
                }
            }
            // A release always ends pressing and dragging, so moves do nothing until the next
            // press.
            m_isDown = false;
            m_isDragging = false;
        }
#endregion

        /// <summary>
        /// Parses the given <paramref name="diag"/> <see cref="ELOWorkflowDiagram"/> object to the <see cref="WorkflowRenderControl"/>
        /// for rendering purpose.
        /// </summary>
        /// <param name="diag">The diagram to parse to <see cref="WorkflowRenderControl"/></param>
        public void SetWorkflowDiagram(ELOWorkflowDiagram diag)
        {
            // Rebuilds the view every time, even when the same diagram is set again; a null
            // diagram leaves an empty canvas.
            m_diagram = diag;

            populateControl();
        }

        /// <summary>
        /// Get a rectangle list of current WorkflowNodeControl
        /// </summary>
        /// <param name="arrow">The source arrow control</param>
        /// <returns>A list of Rect filled with the WorkflowNodeControl rectangle</returns>
        IReadOnlyList<Rect> GetObstacleRects(Arrow arrow)
        {
            // Collects canvas-space rectangles for every node except the arrow's own two ends.
            // Width and height fall back to RenderSize when the actual size is 0. Nodes with no
            // Canvas position (NaN), or still at zero size, are left out.
            var obstacles = new List<Rect>();
            foreach (var curNodeControl in m_nodeControls.Values)
            {
                if (curNodeControl == arrow.SourceNode ||
                  curNodeControl == arrow.DestinationNode)
                    continue;

                double width = curNodeControl.ActualWidth > 0 ? curNodeControl.ActualWidth : curNodeControl.RenderSize.Width;
                double height = curNodeControl.ActualHeight > 0 ? curNodeControl.ActualHeight : curNodeControl.RenderSize.Height;

                double left = Canvas.GetLeft(curNodeControl);
                double top = Canvas.GetTop(curNodeControl);

                if (double.IsNaN(left) || double.IsNaN(top) || width <= 0 || height <= 0)
                    continue;

                obstacles.Add(new Rect(left, top, width, height));
            }

            return obstacles;
        }

        #region Properties
         

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ELOWorkflowDiagram WFDiagram
        {
            get { return m_diagram; }
            // Setting this property goes through SetWorkflowDiagram and so rebuilds the view.
            set { SetWorkflowDiagram(value); }
        }

        void SetFocusedNodeControl(WorkflowNodeControl focusedNode)
        {
            // do not notify the user control if the value doesn't change
            if (m_focusedNodeControl == focusedNode)
                return;

            // get the reference to the previous focused node (to pass as event argument)
            WorkflowNodeControl oldFocusedNode = m_focusedNodeControl;

            // update the internal reference
            m_focusedNodeControl = focusedNode;

            // notify the UserControl the desired Workflow node just got the focus
            if (FocusedNodeChanged != null)
            {
                // Handlers run after m_focusedNodeControl has been updated, so FocusedNodeControl
                // already returns the new node.
                FocusedNodeChanged(this, new FocusedWorkflowNodeChangedEventArgs(oldFocusedNode, focusedNode));
            }
        }

        #endregion
    }
}
