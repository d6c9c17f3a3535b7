using System;
using System.Collections;

namespace PrinoVex.Email
{
    /// <summary>
    /// A B-tree leaf page found by its marker, with its trailer values and raw bytes.
    /// </summary>
    struct BlockLeafNodeBTHPageProperty
    {
        internal long lFileOffset;
        internal int intLevel;
        internal int intItemCount;
        internal int intChecksum;
        internal ArrayList collEntries;
        internal byte[] byData;
    }
}
