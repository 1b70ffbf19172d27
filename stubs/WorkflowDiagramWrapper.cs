// Stand-in for the server client's wrapper library (namespace Sysworx.Runtime.Wrappers.ELOIndexServerBS),
// which no registry serves. It keeps one diagram in memory, with only the members that the workflow
// library and its example call.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EloixClient.IndexServer;
using Sysworx.Runtime.Wrappers.ELOIndexServerBS.Objects;

namespace Sysworx.Runtime.Wrappers.ELOIndexServerBS
{
    /// <summary>
    /// A workflow diagram: its nodes, and the server's diagram that holds its links.
    /// </summary>
    public class ELOWorkflowDiagram
    {
        /// <summary>
        /// Creates a new empty diagram.
        /// </summary>
        public ELOWorkflowDiagram()
        {
            InnerDiagram = new WFDiagram();
            Nodes = new ELOWorkflowNodeCollection(InnerDiagram);
        }

        public ELOWorkflowNodeCollection Nodes { get; private set; }

        public WFDiagram InnerDiagram { get; private set; }

        public static implicit operator WFDiagram(ELOWorkflowDiagram diagram)
        {
            return diagram.InnerDiagram;
        }
    }

    /// <summary>
    /// The nodes of a diagram, and the calls that add nodes and add or remove links.
    /// </summary>
    public class ELOWorkflowNodeCollection : IEnumerable<ELOWorkflowNode>
    {
        WFDiagram m_diagram;
        List<ELOWorkflowNode> m_nodes = new List<ELOWorkflowNode>();

        internal ELOWorkflowNodeCollection(WFDiagram diagram)
        {
            m_diagram = diagram;
        }

        /// <summary>
        /// Adds a node with the given name and type and an Id that no other node has. The stand-in
        /// keeps none of the other arguments.
        /// </summary>
        public ELOWorkflowNode NewNode(string name, object arg2, object arg3, object arg4, object arg5, bool arg6, object arg7, object arg8, WorkflowNodeType nodeType, object arg10, object arg11, object arg12)
        {
            ELOWorkflowNode node = new ELOWorkflowNode(m_nodes.Count == 0 ? 1 : m_nodes.Max(n => n.Id) + 1);
            node.Name = name;
            node.TypeEnum = nodeType;
            m_nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Appends a link to the diagram's matrix, creating the matrix and its list when missing.
        /// </summary>
        public void NewAssoc(int fromId, int toId)
        {
            if (m_diagram.matrix == null)
                m_diagram.matrix = new WFNodeMatrix();
            if (m_diagram.matrix.assocs == null)
                m_diagram.matrix.assocs = new List<WFNodeAssoc>();
            m_diagram.matrix.assocs.Add(new WFNodeAssoc() { nodeFrom = fromId, nodeTo = toId });
        }

        /// <summary>
        /// Takes the link between the two nodes out of the diagram's matrix. The stand-in ignores
        /// the flag.
        /// </summary>
        public void RemoveAssoc(int fromId, int toId, bool flag)
        {
            if (m_diagram.matrix != null && m_diagram.matrix.assocs != null)
                m_diagram.matrix.assocs.RemoveAll(a => a.nodeFrom == fromId && a.nodeTo == toId);
        }

        public IEnumerator<ELOWorkflowNode> GetEnumerator()
        {
            return m_nodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A node of a diagram, at PosX/PosY on the canvas.
    /// </summary>
    public class ELOWorkflowNode
    {
        internal ELOWorkflowNode(int id)
        {
            Id = id;
        }

        public int Id { get; private set; }

        public string Name { get; set; }

        public int PosX { get; set; }

        public int PosY { get; set; }

        public WorkflowNodeType TypeEnum { get; set; }
    }
}
