namespace ECMCommander.UI.Workflow
{
    /// <summary>
    /// Interaction logic for WorkflowNodeDetailsControl.xaml
    /// </summary>
    public partial class WorkflowNodeDetailsControl
    {
        /// <summary>
        /// Has no logic beyond loading its XAML.
        /// </summary>
        public WorkflowNodeDetailsControl()
        {
            // Required to initialize variables
            InitializeComponent();
           
        }

      
    }
}
