using System;

namespace PrinoVex.Email
{
    /// <summary>
    /// One subnode entry: its id and the ids of its data and subnode blocks.
    /// </summary>
    struct RecordPropertyIndexEntry
    {
        internal long offset;
        internal int nodeId;
        internal long descId;
        internal long listId;
    }
}
