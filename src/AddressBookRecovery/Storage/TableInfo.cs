/*
 * Holds plain data with no behaviour: one value type that carries a table's offsets, sizes, counts
 * and descriptor, and several collections, plus nested value types for the items those collections
 * hold. Nothing here fills these fields, so callers set them.
 */
using System;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using Microsoft.Win32;
using System.Collections.Generic;
using log4net;
using log4net.Core;
using log4net.Layout;
using log4net.Config;
using log4net.Appender;
using Redemption;

namespace AddressBookRecovery.Storage
{
    /// <summary>
    /// Because this is a struct, a copy duplicates the numeric fields, but every copy shares the
    /// same lists and dictionary. A change made through one copy's collections therefore shows in
    /// all copies.
    /// </summary>
    struct TableInfo
    {
        internal int Id;
        internal int Type;
        internal int Flags;
        /// <summary>
        /// A default instance has this set to false, every number at zero and every collection
        /// null, so each collection must be created before use.
        /// </summary>
        internal bool IsValid;

        internal long Offset;
        internal int Size;
        internal int RowCount;
        internal int ColumnCount;
        internal int RowSize;
        internal int HeaderSize;
        
        internal Descriptor TableDescriptor;

        /// <summary>
        /// ArrayList items are untyped objects, so nested structs stored here are boxed and must be
        /// cast back when read.
        /// </summary>
        internal ArrayList Columns;
        internal ArrayList Rows;
        internal ArrayList Properties;
        internal ArrayList Values;
        internal ArrayList Children;
        internal Dictionary<int, Entry> Entries;

        internal struct PropertyEntry
        {
            internal short Id;
            internal short Type;
            internal short Index;
            internal int DataOffset;
            internal short DataSize;
            internal long Position;
            internal int Length;
            internal object Value;
        };

        internal struct RowHeader
        {
            internal byte Signature;
            internal byte Version;
            internal short Flags;
            internal short ColumnCount;
            internal short RowSize;
            internal short Level;
            internal int FirstOffset;
            internal int LastOffset;
            internal short EntryCount;
            internal short EntrySize;
        }

        internal struct Entry
        {
            /// <summary>
            /// Each entry embeds a whole TableInfo by value, so it holds its own copy of the table
            /// fields while sharing the collection references.
            /// </summary>
            internal TableInfo Table;
            internal byte[] Data;
        }

        internal struct Descriptor
        {
            internal byte Kind;
            internal byte DataType;
            internal byte Init;
            internal byte ListChar;
            internal Int32 Value;
        }

        internal struct ColumnInfo
        {
            internal short Id;
            internal short Type;
            internal short Offset;
            internal byte Size;
            internal byte Index;
        }

        internal struct ColumnGroup
        {
            internal short Id;
            internal short Type;
            internal short Offset;
            internal short Count;
            internal ArrayList Items;
        }

        internal struct DataBlock
        {
            internal short Id;
            internal short Length;
            internal byte[] Data;
        };
    }
}
