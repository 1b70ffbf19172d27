using System;

namespace ECMCommander.UI.Workflow
{
    /// <summary>
    /// Gives details on the current focused <see cref="WorkflowNodeControl"/> within an <see cref="WorkflowRenderControl"/>
    /// </summary>
     public sealed class FocusedWorkflowNodeChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Either argument may be null. OldNode is null when nothing was focused before, and
        /// NewNode is null when focus is cleared.
        /// </summary>
        public FocusedWorkflowNodeChangedEventArgs(WorkflowNodeControl oldNode, WorkflowNodeControl newNode)
        {
            OldNode = oldNode;
            NewNode = newNode;
        }

        /// <summary>
        /// Gets the previous focused node
        /// </summary>
        public WorkflowNodeControl OldNode { get; private set; }
        
        /// <summary>
        /// Gets the current focused node
        /// </summary>
        public WorkflowNodeControl NewNode { get; private set; }
    }
}
