using System;

namespace PrinoVex.Email
{
    /// <summary>
    /// One named-property map entry. itemSize holds the numeric name, or -1 when sItemResult holds
    /// the string name.
    /// </summary>
    struct MapInfo
    {
        internal int refIdCode;
        internal int refTypeCode;
        internal int MapIndex;
        internal string sItemResult;
        internal int itemSize;
    }
}
