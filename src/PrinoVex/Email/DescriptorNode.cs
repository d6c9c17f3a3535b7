using System;
using System.Collections;

namespace PrinoVex.Email
{
    /// <summary>
    /// One node-table entry: the node id with the ids of its data block and its subnode block.
    /// </summary>
    struct DescriptorNode
    {
        /// <summary>
        /// Where the entry itself was read.
        /// </summary>
        internal long FileOffset;
        internal int Key;
        internal int ID;
        internal long DescID;
        internal long ListID;
        internal int ParentID;
        internal int Dummy;
        /// <summary>
        /// Later entries seen with the same key.
        /// </summary>
        internal ArrayList BlockedNodes;
    }
}
