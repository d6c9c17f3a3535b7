using System;
using System.Collections;

namespace PrinoVex.Email
{
    /// <summary>
    /// One block-table entry: where a block with the given id lies in the file and how large it is.
    /// </summary>
    struct FileOffsetEntry
    {
        /// <summary>
        /// Where the entry itself was read.
        /// </summary>
        internal long FileOffset;
        internal long Key;
        internal long DataBlockOffset;
        internal int DataSize;
        internal short RefCount;
        internal int Dummy;
        /// <summary>
        /// Later entries seen with the same key.
        /// </summary>
        internal ArrayList BlockedNodes;
    }
}
