using System.Windows;
using System.Windows.Input;
using ECMCommander.UI.Workflow;
using Sysworx.Runtime.Wrappers.ELOIndexServerBS;
using Sysworx.Runtime.Wrappers.ELOIndexServerBS.Objects;

namespace WorkflowExample
{
    /// <summary>
    /// Shows a small diagram in a WorkflowRenderControl, with the control's public calls on the
    /// buttons above it. Shift-click a second node to link it; Delete removes a clicked arrow.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            ELOWorkflowDiagram diagram = new ELOWorkflowDiagram();
            ELOWorkflowNode begin = AddNode(diagram, "Begin", WorkflowNodeType.Begin, 40, 40);
            ELOWorkflowNode review = AddNode(diagram, "Review", WorkflowNodeType.Person, 240, 140);
            ELOWorkflowNode decision = AddNode(diagram, "Approved?", WorkflowNodeType.Decision, 40, 260);
            ELOWorkflowNode end = AddNode(diagram, "End", WorkflowNodeType.End, 340, 340);
            diagram.Nodes.NewAssoc(begin.Id, review.Id);
            diagram.Nodes.NewAssoc(review.Id, decision.Id);
            diagram.Nodes.NewAssoc(decision.Id, end.Id);
            renderControl.SetWorkflowDiagram(diagram);
        }

        static ELOWorkflowNode AddNode(ELOWorkflowDiagram diagram, string name, WorkflowNodeType type, int x, int y)
        {
            ELOWorkflowNode node = diagram.Nodes.NewNode(name, null, null, null, null, true, null, null, type, null, null, null);
            node.PosX = x;
            node.PosY = y;
            return node;
        }

        void AddNode_Click(object sender, RoutedEventArgs e)
        {
            renderControl.AddWorkflowNode(WorkflowNodeType.Person);
        }

        void RoutingMode_Click(object sender, RoutedEventArgs e)
        {
            renderControl.ConnectionRoutingMode = renderControl.ConnectionRoutingMode == WorkflowConnectionMode.Direct ? WorkflowConnectionMode.Orthogonal : WorkflowConnectionMode.Direct;
        }

        void ReadOnly_Click(object sender, RoutedEventArgs e)
        {
            renderControl.ReadOnly = readOnlyBox.IsChecked == true;
        }

        void RenderControl_FocusedNodeChanged(object sender, FocusedWorkflowNodeChangedEventArgs e)
        {
            focusedNodeText.Text = e.NewNode != null ? ((ELOWorkflowNode)e.NewNode.Tag).Name : "";
        }

        /// <summary>
        /// Takes keyboard focus on a click, so that Delete reaches the control after an arrow is
        /// selected.
        /// </summary>
        void RenderControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            renderControl.Focus();
        }
    }
}
