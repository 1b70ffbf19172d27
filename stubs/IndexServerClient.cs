// Stand-in for the document server's client library (namespace EloixClient.IndexServer), which no
// registry serves. It holds only the members that the workflow library calls.
using System.Collections.Generic;

namespace EloixClient.IndexServer
{
    /// <summary>
    /// A workflow diagram as the server sends it.
    /// </summary>
    public class WFDiagram
    {
        public WFNodeMatrix matrix;
    }

    /// <summary>
    /// The links of a diagram.
    /// </summary>
    public class WFNodeMatrix
    {
        public List<WFNodeAssoc> assocs;
    }

    /// <summary>
    /// A link from the node with Id nodeFrom to the node with Id nodeTo.
    /// </summary>
    public class WFNodeAssoc
    {
        public int nodeFrom;
        public int nodeTo;
    }
}
