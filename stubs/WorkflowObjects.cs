// Stand-in for the enums of the server client's wrapper library (namespace
// Sysworx.Runtime.Wrappers.ELOIndexServerBS.Objects), which no registry serves.
namespace Sysworx.Runtime.Wrappers.ELOIndexServerBS.Objects
{
    /// <summary>
    /// The kinds of workflow node.
    /// </summary>
    public enum WorkflowNodeType
    {
        Begin,
        End,
        Person,
        Decision
    }

    /// <summary>
    /// How the links between nodes are drawn: straight, or in horizontal and vertical segments.
    /// </summary>
    public enum WorkflowConnectionMode
    {
        Direct,
        Orthogonal
    }
}
