using System;

namespace PrinoVex.Email
{
    /// <summary>
    /// One named-property map entry. iPid holds the numeric name, or -1 when sName holds
    /// the string name.
    /// </summary>
    struct MapInfo
    {
        internal int refIdCode;
        internal int refTypeCode;
        internal int MapIndex;
        internal string sName;
        internal int iPid;
    }
}
