/*
 * Process-wide static defaults for workflow drawing: curved lines on, and orthogonal routing for
 * new render controls.
 */
using Sysworx.Runtime.Wrappers.ELOIndexServerBS.Objects;

namespace ECMCommander.UI.Workflow
{
    public class WorkflowGlobalSettings
    {
        public static bool CurvedLines { get; set; } = true;

        public static WorkflowConnectionMode DefaultConnectionMode { get; set; } = WorkflowConnectionMode.Orthogonal;
    }
}
