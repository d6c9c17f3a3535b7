using System;
using System.Collections;
using System.Collections.Generic;

namespace PrinoVex.Email
{
    /// <summary>
    /// Holds the property context of one item.
    /// </summary>
    class DescriptorEntry
    {
        /// <summary>
        /// An item's property context: its decoded heap pages, their allocation maps, its property
        /// entries and its subnode values.
        /// </summary>
        internal struct Properties
        {
            internal long FileOffset;
            internal int nodeId;
            /// <summary>
            /// The decoded heap pages, byte arrays in page order.
            /// </summary>
            internal ArrayList heapPages;
            /// <summary>
            /// One RecordOffsets for each heap page that parsed.
            /// </summary>
            internal ArrayList heapPageMaps;
            internal ArrayList eProperties;
            /// <summary>
            /// Subnode values keyed by subnode id.
            /// </summary>
            internal Dictionary<int, RecordPropertyIndexData> SubNodes;
            internal ArrayList indexEntries;
            internal ArrayList blockList;
            internal int nEntries;
            internal int recordCount;
            internal int mapPageNo;
            internal int mapRecordNo;
            internal int HeapSig;
            internal int TableClientSig;
            internal int hNID;
            internal NormalBCHeader objNormalBCHeader;

            internal struct PropertyEntry
            {
                internal short IndexNo;
                internal short wPropId;
                internal short wPropType;
                internal int refValue;
                internal short BlockIndex;
                internal long DataBeginOffset;
                internal int Size;
                internal byte[] bigValue;
            }

            internal struct RecordPropertyIndexData
            {
                internal byte[] recordValue;
            }

            /// <summary>
            /// One heap page's allocation map.
            /// </summary>
            internal struct RecordOffsets
            {
                internal short ibData;
                internal short cAlloc;
                internal ArrayList Offsets;
            }

            internal struct NormalBCHeader
            {
                internal byte dwSig;
                internal byte cIndexSize;
                internal byte bIndexLevel;
                internal byte bFiller;
                internal int dwHidRoot;
            }
        }
    }
}
