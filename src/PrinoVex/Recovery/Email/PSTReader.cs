/*
 * Rebuilds contact records from a mail store whose node table (_dicNodeNBT) and block table
 * (_dicNodeBBT) are already loaded, and puts them in the _tblContacts DataTable. Recover_Contacts
 * walks every node and reads its data block and subnode block through recoverData and
 * readBTreeBlock, but only when the block id is in the block table and the block lies inside the
 * open file stream. DataFill then turns each item's parsed properties into one row, with one
 * string column per property id named in hex. When all nodes are done, getColumnsCorect_PG renames
 * those hex columns through _dicPidToPropID and GetPropertyName, and AddOtherColumns adds the
 * fixed contact columns and puts them first. Progress goes out through ContactsFound, from 35 to
 * 100, with the current row count. The other private methods are small helpers: thin wrappers over
 * the scanning and table-setup steps, a node-count check, a hex dump and a split of a packed
 * reference value.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using PrinoVex.Email;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader
    {
        /// <summary>
        /// Contains the maximum no of columns in the Contact   
        /// </summary>
        private int iContactMaxCols = 0;
        /// <summary>
        /// Contains the maximum no of columns in the Email
        /// </summary>
        private int iEmailMaxCols = 0;
        /// <summary>
        /// Contains the maximum no of columns in the Calendar
        /// </summary>
        private int iCalendarMaxCols = 0;
        /// <summary>
        /// Contains the maximum no of columns in the Tasks
        /// </summary>
        private int iTaskMaxCols = 0;
        /// <summary>
        /// Contains the maximum no of columns in the Notes
        /// </summary>
        private int iNotesMaxCols = 0;
        /// <summary>
        /// Contains sAppendUni value 
        /// </summary>
        private bool bAppendUni = false;
        /// <summary>
        /// Contains offset buffer of every item
        /// </summary>
        private long iBuffOffset = 0;
        /// <summary>
        /// Contains store path
        /// </summary>
        private string sStorepoath = "";
        /// <summary>
        /// Contains filestream buffer
        /// </summary>
        private FileStream fsBuff;
        /// <summary>
        /// Contains binaryreader
        /// </summary>
        private BinaryReader brBuff;
        /// <summary>
        /// Contains arraylist of Attachment block pointers
        /// </summary>
        private ArrayList nodesAttach = new ArrayList();
        /// <summary>
        /// Contains arraylist of desc block pointers
        /// </summary>
        private ArrayList nodesDesc = new ArrayList();
        /// <summary>
        /// Contains arraylist of attachments
        /// </summary>
        private ArrayList nodesAttachType = new ArrayList();
        /// <summary>
        /// Contains arraylist of desc blocks
        /// </summary>
        private ArrayList nodesHasAttach = new ArrayList();
        /// <summary>
        /// Contains collection of contacts records
        /// </summary>
        private DataTable _tblContacts = null;
        /// <summary>
        /// Contains collection of emails records
        /// </summary>
        private DataTable _tblEmails = null;
        /// <summary>
        /// Contains collection of calendar events records
        /// </summary>
        private DataTable _tblCalendars = null;
        /// <summary>
        /// Contains collection of tasks records
        /// </summary>
        private DataTable _tblTasks = null;
        /// <summary>
        /// Contains collection of notes records
        /// </summary>
        private DataTable _tblNotes = null;
        /// <summary>
        /// Contains BBT
        /// </summary>
        private Dictionary<Int64, FileOffsetEntry> _dicNodeBBT = null;
        /// <summary>
        /// Contains NBT
        /// </summary>
        private Dictionary<Int64, DescriptorNode> _dicNodeNBT = null;
        /// <summary>
        /// Contains Pidtagmapping with PropType of each tag
        /// </summary>
        private Dictionary<int, MapInfo> _dicPidToPropID = null;
        /// <summary>
        /// Contains the file length recorded by Open
        /// </summary>
        private long lFileLength = 0;
        /// <summary>
        /// Contains the offsets of the node-table page markers
        /// </summary>
        private ArrayList nodePageMarkers = null;
        /// <summary>
        /// Contains the offsets of the block-table page markers
        /// </summary>
        private ArrayList indexPageMarkers = null;
        /// <summary>
        /// Contains the offsets of the heap markers
        /// </summary>
        private ArrayList heapMarkers = null;
        /// <summary>
        /// Contains the offsets of the permuted heap markers
        /// </summary>
        private ArrayList compressibleHeapMarkers = null;

        /// <summary>
        /// A single static logger is shared by every PSTReader instance; the recovery methods send
        /// their failures to it as Fatal entries and their counts as Info entries.
        /// </summary>
        public static log4net.ILog m_objLogFile = log4net.LogManager.GetLogger(typeof(PSTReader));

        /// <summary>
        /// A static 256-entry byte table, sixteen rows of sixteen, so any byte value can index it;
        /// every instance shares it.
        /// </summary>
        private static byte[] baTable1 = new byte[]
        {
            0x41, 0x36, 0x13, 0x62, 0xA8, 0x21, 0x6E, 0xBB, 0xF4, 0x16, 0xCC, 0x04, 0x7F, 0x64, 0xE8, 0x5D,
            0x1E, 0xF2, 0xCB, 0x2A, 0x74, 0xC5, 0x5E, 0x35, 0xD2, 0x95, 0x47, 0x9E, 0x96, 0x2D, 0x9A, 0x88,
            0x4C, 0x7D, 0x84, 0x3F, 0xDB, 0xAC, 0x31, 0xB6, 0x48, 0x5F, 0xF6, 0xC4, 0xD8, 0x39, 0x8B, 0xE7,
            0x23, 0x3B, 0x38, 0x8E, 0xC8, 0xC1, 0xDF, 0x25, 0xB1, 0x20, 0xA5, 0x46, 0x60, 0x4E, 0x9C, 0xFB,
            0xAA, 0xD3, 0x56, 0x51, 0x45, 0x7C, 0x55, 0x00, 0x07, 0xC9, 0x2B, 0x9D, 0x85, 0x9B, 0x09, 0xA0,
            0x8F, 0xAD, 0xB3, 0x0F, 0x63, 0xAB, 0x89, 0x4B, 0xD7, 0xA7, 0x15, 0x5A, 0x71, 0x66, 0x42, 0xBF,
            0x26, 0x4A, 0x6B, 0x98, 0xFA, 0xEA, 0x77, 0x53, 0xB2, 0x70, 0x05, 0x2C, 0xFD, 0x59, 0x3A, 0x86,
            0x7E, 0xCE, 0x06, 0xEB, 0x82, 0x78, 0x57, 0xC7, 0x8D, 0x43, 0xAF, 0xB4, 0x1C, 0xD4, 0x5B, 0xCD,
            0xE2, 0xE9, 0x27, 0x4F, 0xC3, 0x08, 0x72, 0x80, 0xCF, 0xB0, 0xEF, 0xF5, 0x28, 0x6D, 0xBE, 0x30,
            0x4D, 0x34, 0x92, 0xD5, 0x0E, 0x3C, 0x22, 0x32, 0xE5, 0xE4, 0xF9, 0x9F, 0xC2, 0xD1, 0x0A, 0x81,
            0x12, 0xE1, 0xEE, 0x91, 0x83, 0x76, 0xE3, 0x97, 0xE6, 0x61, 0x8A, 0x17, 0x79, 0xA4, 0xB7, 0xDC,
            0x90, 0x7A, 0x5C, 0x8C, 0x02, 0xA6, 0xCA, 0x69, 0xDE, 0x50, 0x1A, 0x11, 0x93, 0xB9, 0x52, 0x87,
            0x58, 0xFC, 0xED, 0x1D, 0x37, 0x49, 0x1B, 0x6A, 0xE0, 0x29, 0x33, 0x99, 0xBD, 0x6C, 0xD9, 0x94,
            0xF3, 0x40, 0x54, 0x6F, 0xF0, 0xC6, 0x73, 0xB8, 0xD6, 0x3E, 0x65, 0x18, 0x44, 0x1F, 0xDD, 0x67,
            0x10, 0xF1, 0x0C, 0x19, 0xEC, 0xAE, 0x03, 0xA1, 0x14, 0x7B, 0xA9, 0x0B, 0xFF, 0xF8, 0xA3, 0xC0,
            0xA2, 0x01, 0xF7, 0x2E, 0xBC, 0x24, 0x68, 0x75, 0x0D, 0xFE, 0xBA, 0x2F, 0xB5, 0xD0, 0xDA, 0x3D
        };
        /// <summary>
        /// A second static 256-entry byte table with the same shape, so any byte value can index
        /// it.
        /// </summary>
        private static byte[] baTable2 = new byte[]
        {
            0x14, 0x53, 0x0F, 0x56, 0xB3, 0xC8, 0x7A, 0x9C, 0xEB, 0x65, 0x48, 0x17, 0x16, 0x15, 0x9F, 0x02,
            0xCC, 0x54, 0x7C, 0x83, 0x00, 0x0D, 0x0C, 0x0B, 0xA2, 0x62, 0xA8, 0x76, 0xDB, 0xD9, 0xED, 0xC7,
            0xC5, 0xA4, 0xDC, 0xAC, 0x85, 0x74, 0xD6, 0xD0, 0xA7, 0x9B, 0xAE, 0x9A, 0x96, 0x71, 0x66, 0xC3,
            0x63, 0x99, 0xB8, 0xDD, 0x73, 0x92, 0x8E, 0x84, 0x7D, 0xA5, 0x5E, 0xD1, 0x5D, 0x93, 0xB1, 0x57,
            0x51, 0x50, 0x80, 0x89, 0x52, 0x94, 0x4F, 0x4E, 0x0A, 0x6B, 0xBC, 0x8D, 0x7F, 0x6E, 0x47, 0x46,
            0x41, 0x40, 0x44, 0x01, 0x11, 0xCB, 0x03, 0x3F, 0xF7, 0xF4, 0xE1, 0xA9, 0x8F, 0x3C, 0x3A, 0xF9,
            0xFB, 0xF0, 0x19, 0x30, 0x82, 0x09, 0x2E, 0xC9, 0x9D, 0xA0, 0x86, 0x49, 0xEE, 0x6F, 0x4D, 0x6D,
            0xC4, 0x2D, 0x81, 0x34, 0x25, 0x87, 0x1B, 0x88, 0xAA, 0xFC, 0x06, 0xA1, 0x12, 0x38, 0xFD, 0x4C,
            0x42, 0x72, 0x64, 0x13, 0x37, 0x24, 0x6A, 0x75, 0x77, 0x43, 0xFF, 0xE6, 0xB4, 0x4B, 0x36, 0x5C,
            0xE4, 0xD8, 0x35, 0x3D, 0x45, 0xB9, 0x2C, 0xEC, 0xB7, 0x31, 0x2B, 0x29, 0x07, 0x68, 0xA3, 0x0E,
            0x69, 0x7B, 0x18, 0x9E, 0x21, 0x39, 0xBE, 0x28, 0x1A, 0x5B, 0x78, 0xF5, 0x23, 0xCA, 0x2A, 0xB0,
            0xAF, 0x3E, 0xFE, 0x04, 0x8C, 0xE7, 0xE5, 0x98, 0x32, 0x95, 0xD3, 0xF6, 0x4A, 0xE8, 0xA6, 0xEA,
            0xE9, 0xF3, 0xD5, 0x2F, 0x70, 0x20, 0xF2, 0x1F, 0x05, 0x67, 0xAD, 0x55, 0x10, 0xCE, 0xCD, 0xE3,
            0x27, 0x3B, 0xDA, 0xBA, 0xD7, 0xC2, 0x26, 0xD4, 0x91, 0x1D, 0xD2, 0x1C, 0x22, 0x33, 0xF8, 0xFA,
            0xF1, 0x5A, 0xEF, 0xCF, 0x90, 0xB6, 0x8B, 0xB5, 0xBD, 0xC0, 0xBF, 0x08, 0x97, 0x1E, 0x6C, 0xE2,
            0x61, 0xE0, 0xC6, 0xC1, 0x59, 0xAB, 0xBB, 0x58, 0xDE, 0x5F, 0xDF, 0x60, 0x79, 0x7E, 0xB2, 0x8A
        };
        /// <summary>
        /// A third static 256-entry byte table, also indexable by any byte value and shared by all
        /// instances.
        /// </summary>
        private static byte[] baTable3 = new byte[]
        {
            0x47, 0xF1, 0xB4, 0xE6, 0x0B, 0x6A, 0x72, 0x48, 0x85, 0x4E, 0x9E, 0xEB, 0xE2, 0xF8, 0x94, 0x53,
            0xE0, 0xBB, 0xA0, 0x02, 0xE8, 0x5A, 0x09, 0xAB, 0xDB, 0xE3, 0xBA, 0xC6, 0x7C, 0xC3, 0x10, 0xDD,
            0x39, 0x05, 0x96, 0x30, 0xF5, 0x37, 0x60, 0x82, 0x8C, 0xC9, 0x13, 0x4A, 0x6B, 0x1D, 0xF3, 0xFB,
            0x8F, 0x26, 0x97, 0xCA, 0x91, 0x17, 0x01, 0xC4, 0x32, 0x2D, 0x6E, 0x31, 0x95, 0xFF, 0xD9, 0x23,
            0xD1, 0x00, 0x5E, 0x79, 0xDC, 0x44, 0x3B, 0x1A, 0x28, 0xC5, 0x61, 0x57, 0x20, 0x90, 0x3D, 0x83,
            0xB9, 0x43, 0xBE, 0x67, 0xD2, 0x46, 0x42, 0x76, 0xC0, 0x6D, 0x5B, 0x7E, 0xB2, 0x0F, 0x16, 0x29,
            0x3C, 0xA9, 0x03, 0x54, 0x0D, 0xDA, 0x5D, 0xDF, 0xF6, 0xB7, 0xC7, 0x62, 0xCD, 0x8D, 0x06, 0xD3,
            0x69, 0x5C, 0x86, 0xD6, 0x14, 0xF7, 0xA5, 0x66, 0x75, 0xAC, 0xB1, 0xE9, 0x45, 0x21, 0x70, 0x0C,
            0x87, 0x9F, 0x74, 0xA4, 0x22, 0x4C, 0x6F, 0xBF, 0x1F, 0x56, 0xAA, 0x2E, 0xB3, 0x78, 0x33, 0x50,
            0xB0, 0xA3, 0x92, 0xBC, 0xCF, 0x19, 0x1C, 0xA7, 0x63, 0xCB, 0x1E, 0x4D, 0x3E, 0x4B, 0x1B, 0x9B,
            0x4F, 0xE7, 0xF0, 0xEE, 0xAD, 0x3A, 0xB5, 0x59, 0x04, 0xEA, 0x40, 0x55, 0x25, 0x51, 0xE5, 0x7A,
            0x89, 0x38, 0x68, 0x52, 0x7B, 0xFC, 0x27, 0xAE, 0xD7, 0xBD, 0xFA, 0x07, 0xF4, 0xCC, 0x8E, 0x5F,
            0xEF, 0x35, 0x9C, 0x84, 0x2B, 0x15, 0xD5, 0x77, 0x34, 0x49, 0xB6, 0x12, 0x0A, 0x7F, 0x71, 0x88,
            0xFD, 0x9D, 0x18, 0x41, 0x7D, 0x93, 0xD8, 0x58, 0x2C, 0xCE, 0xFE, 0x24, 0xAF, 0xDE, 0xB8, 0x36,
            0xC8, 0xA1, 0x80, 0xA6, 0x99, 0x98, 0xA8, 0x2F, 0x0E, 0x81, 0x65, 0x73, 0xE4, 0xC2, 0xA2, 0x8A,
            0xD4, 0xE1, 0x11, 0xD0, 0x08, 0x8B, 0x2A, 0xF2, 0xED, 0x9A, 0x64, 0x3F, 0xC1, 0x6C, 0xF9, 0xEC
        };

        /// <summary>
        /// Raised with a progress percentage and the current contact row count, and only when a
        /// handler is attached; Recover_Contacts raises it first at 35, once after each node, and
        /// last at 100.
        /// </summary>
        public event OnContactFound ContactsFound;
        public event OnExportOperation ExportOperation;
        /// <summary>
        /// Contains Contacts data
        /// </summary>  
        public DataTable Contacts
        {
            // Returns the table that DataFill, getColumnsCorect_PG and AddOtherColumns all work on
            // directly through the backing field.
            get { return _tblContacts; }
            // Swapping the table during a recovery sends the later rows and column changes into
            // the new table; a null table makes DataFill throw, and Recover_Contacts then returns
            // false.
            set { _tblContacts = value; }
        }
        /// <summary>
        /// Contains Email data
        /// </summary>
        public DataTable Emails
        {
            // A plain get and set over the backing field with no checks; the calendar, task and
            // notes tables below follow the same pattern.
            get { return _tblEmails; }
            set { _tblEmails = value; }
        }
        /// <summary>
        /// Contains Calendar events data
        /// </summary>
        public DataTable Calendars
        {
            get { return _tblCalendars; }
            set { _tblCalendars = value; }
        }
        /// <summary>
        /// Contains Tasks data
        /// </summary>
        public DataTable Tasks
        {
            get { return _tblTasks; }
            set { _tblTasks = value; }
        }
        /// <summary>
        /// Contains Notes data
        /// </summary>
        public DataTable Notes
        {
            get { return _tblNotes; }
            set { _tblNotes = value; }
        }
        /// <summary>
        /// Contains number of columns in Contact
        /// </summary>
        public int MaxContactCols
        {
            // A plain accessor over the stored count; the contact recovery code here neither reads
            // nor updates it.
            get { return iContactMaxCols; }
            set { iContactMaxCols = value; }
        }
        /// <summary>
        /// Contains number of columns in Email
        /// </summary>
        public int MaxEmailCols
        {
            get { return iEmailMaxCols; }
            set { iEmailMaxCols = value; }
        }
        /// <summary>
        /// Contains no of columns in Calendar
        /// </summary>
        public int MaxCalendarCols
        {
            get { return iCalendarMaxCols; }
            set { iCalendarMaxCols = value; }
        }
        /// <summary>
        /// Contains number of columns in Tasks
        /// </summary>
        public int MaxTaskCols
        {
            get { return iTaskMaxCols; }
            set { iTaskMaxCols = value; }
        }
        /// <summary>
        /// Contains number of columns in Notes
        /// </summary>
        public int MaxNotesCols
        {
            get { return iNotesMaxCols; }
            set { iNotesMaxCols = value; }
        }

        /// <summary>
        /// Method of converting Bytes of array to Hex
        /// </summary>
        /// <param name="baArr">source byte array</param>
        /// <param name="iStart">start position</param>
        /// <param name="iEnd">end position</param>
        /// <param name="sbtmp">output string</param>
        /// <returns>true : sucess , false : failure</returns>
        private bool ConvertBytesToHex(byte[] baArr, int iStart, int iEnd, out System.Text.StringBuilder sbtmp)
        {
            // A fresh builder is made on every call, so the out value never carries text from an
            // earlier call.
            sbtmp = new System.Text.StringBuilder();
            int i = iStart;
            // The loop stops at iEnd or at the end of the array, whichever comes first, so an iEnd
            // past the array is trimmed rather than throwing; for example, bytes {0x0A, 0xFF} with
            // iStart 0 and iEnd 10 give "0AFF". When iStart >= iEnd nothing is read and the result
            // is empty, but a negative iStart throws on the first index.
            for (i = iStart; ((i < iEnd) && (i < baArr.Length)); i++)
            {
                sbtmp.Append(baArr[i].ToString("X2"));
            }
            // Every path that does not throw returns true, so callers cannot use the return value
            // to tell whether any bytes were written.
            return true;
        }
        /// <summary>
        /// Method of Getting block and offset value from ref value
        /// </summary>
        /// <param name="iRefValue">source ref value</param>
        /// <param name="iref">out refvalue</param>
        /// <param name="inids">out nids</param>
        /// <returns>true : sucess , false : failure</returns>
        private bool GetvaluesFromRef(int iRefValue, ref int iref, ref int inids)
        {
            // Both outputs are set to -1 first, so a caller sees -1 for any part that was not
            // decoded.
            iref = -1;
            inids = -1;
            try
            {
                // The high 16 bits become iref. The cast to int comes before the arithmetic shift,
                // so a value with its top bit set gives a negative iref; for example, 0x80000000
                // gives -32768.
                iref = (int)(iRefValue & 0xffff0000L) >> 16;
                // The low 16 bits are kept as the index before the nibble test below.
                int iindex = iRefValue & 0x0000ffff;
                // inids is decoded only when the low four bits are zero; for any other value it
                // stays -1.
                if ((iRefValue & 0x0000000f) == 0)
                {
                    // Dropping the low nibble and halving gives inids; for example, 0x00200040
                    // gives iref 0x20 and index 0x40, then 0x40 >> 4 = 4 and inids = 2.
                    iindex = iindex >> 4;
                    inids = iindex / 2;
                }
                return true;
            }
            catch (Exception ex)
            {
                // On failure the raw value is logged and false is returned, with both outputs left
                // at -1.
                PSTReader.m_objLogFile.Fatal("readRefValue : Exception reading ref value(refValue)=" + iRefValue.ToString() + "; Exception : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Method of scanning the file for page markers
        /// </summary>
        /// <returns>true : sucess , false : failure</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readPST()
        {
            // The two calls short-circuit, so findObjectsMarker runs only when isReaderValid
            // returns true.
            return isReaderValid() && findObjectsMarker();
        }

        /// <summary>
        /// Method of validating the markers found and rebuilding the block and node tables from them
        /// </summary>
        /// <returns>true : sucess , false : failure</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool findMissingMessages()
        {
            // NoInlining keeps this wrapper as its own call frame; the result is simply what
            // validateObjectMarker returns.
            return validateObjectMarker();
        }

        /// <summary>
        /// Method of writing the recovered block and node tables to the debug folder
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void processRecoveredNodes()
        {
            // Delegates only to writeDebugNodeLists and reports no result.
            writeDebugNodeLists();
        }

        /// <summary>
        /// Method of initializing the tables that the recovered items fill
        /// </summary>
        /// <returns>true : sucess , false : failure</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readMessages()
        {
            // Returns initializeAllTables's result unchanged; like the other wrappers, it is
            // marked NoInlining so it keeps its own frame.
            return initializeAllTables();
        }

        /// <summary>
        /// Method of checking that the node table holds nodes
        /// </summary>
        /// <returns>true : sucess , false : failure</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GetNBT()
        {
            // A null node table throws here rather than returning false; inside Recover_Contacts
            // that exception is caught by the outer handler, which also returns false.
            if (_dicNodeNBT.Count == 0)
            {
                // An empty node table stops contact recovery before any progress event is raised.
                PSTReader.m_objLogFile.Fatal("GetNBT : No node found in file " + sStorepoath);
                return false;
            }
            PSTReader.m_objLogFile.Info("GetNBT : Nodes found = " + _dicNodeNBT.Count.ToString());
            return true;
        }

        /// <summary>
        /// Method of recovering contacts
        /// </summary>
        /// <returns>true : sucess , false : failure</returns>
        private bool Recover_Contacts()
        {

            // objNodeinfo first holds node 0x61 and then each node of the loop, so the per-node
            // log below reports the offset of the node that failed.
            DescriptorNode objNodeinfo;
            // There are two separate block entries because the data block and the subnode block of
            // a node are looked up in the block table on their own.
            FileOffsetEntry objBTTable, objBTTable1;

            int iProgress = 0;
            int iNodesDone = 0;

            // iBlockType is passed by ref to both readers and is never reset in the loop, so each
            // call starts from the value the previous call left.
            int iBlockType = 0;
            int iItemClass = 0;
            // Both ids come from the node on each pass; an id of zero or below means that block is
            // not read.
            Int64 lDataBlockId = 0;
            Int64 lSubNodeBlockId = 0;
            try
            {
                // The node table must hold nodes before the name map or any item is read.
                if (!GetNBT())
                {
                    return false;
                }
                // bAppendUni is decided once, from node 0x61, before any item is read; if the node
                // is missing or readNameIdMap fails it is false.
                if (this._dicNodeNBT.TryGetValue(0x61L, out objNodeinfo))
                {
                    if (this.readNameIdMap(ref objNodeinfo))
                    {
                        this.bAppendUni = true;
                    }
                    else
                    {
                        this.bAppendUni = false;
                    }
                }
                else
                {
                    this.bAppendUni = false;
                }
                if (this.ContactsFound != null)
                {
                    // The starting value of 35 with 0 rows sets the floor that the per-node
                    // progress formula builds on.
                    this.ContactsFound(35, 0);
                }
                // The loop enumerates _dicNodeNBT directly, so the readers must not add or remove
                // node entries during it; .NET throws InvalidOperationException if they do, and
                // the loop would end with false.
                foreach (KeyValuePair<long, DescriptorNode> objNode in this._dicNodeNBT)
                {
                    try
                    {
                        objNodeinfo = objNode.Value;
                        iItemClass = 0;
                        lDataBlockId = objNodeinfo.DescID;
                        lSubNodeBlockId = objNodeinfo.ListID;

                        // A new property group for each node keeps one item's properties from
                        // reaching the next item's row.
                        DescriptorEntry.Properties objPSTDataInformation = new DescriptorEntry.Properties();

                        // The checks run in order: the id must be positive, TryGetValue must find
                        // the block and fill objBTTable, and the block must end within the file.
                        // For example, offset 1000 with size 200 in a 1150-byte file gives 1200 >
                        // 1150, so the block is skipped.
                        if (lDataBlockId > 0 && this._dicNodeBBT.TryGetValue(lDataBlockId, out objBTTable) && objBTTable.DataBlockOffset + objBTTable.DataSize <= this.fsBuff.Length)
                        {
                            // iItemClass starts at 0 for every node and is set here; DataFill adds a
                            // row only when it comes back as 1 or 3, so a node whose data block is
                            // skipped adds no row.
                            recoverData(ref iItemClass, ref iBlockType, ref objBTTable, ref objPSTDataInformation);
                        }                       
                        // Same bounds rule as for the data block; the subnode entry is checked
                        // against the file length before anything is read from it.
                        if (lSubNodeBlockId > 0 && this._dicNodeBBT.TryGetValue(lSubNodeBlockId, out objBTTable1) && objBTTable1.DataBlockOffset + objBTTable1.DataSize <= this.fsBuff.Length)
                        {
                            // SubNodes is created only when the subnode block is valid; otherwise
                            // it is left as the new DescriptorEntry.Properties set it.
                            objPSTDataInformation.SubNodes = new System.Collections.Generic.Dictionary<int, DescriptorEntry.Properties.RecordPropertyIndexData>();
                            // The subnode reader gets the same iBlockType that recoverData may
                            // have just changed, and adds its results to the same property group.
                            readBTreeBlock(ref iBlockType, ref objBTTable1, ref objPSTDataInformation);
                        }
                        
                        // DataFill is called for every node, even when neither block was read; the
                        // item class decides whether a row is written.
                        DataFill(ref objPSTDataInformation, iItemClass);
                        // The item's heap pages are released once its row has been built, so they
                        // are not held while the next node is read.
                        objPSTDataInformation.heapPages = null;
                        if (this.ContactsFound != null)
                        {
                            // The counter grows only while a handler is attached, because it
                            // exists only to compute progress.
                            iNodesDone += 1;
                            // iNodesDone counts processed nodes, so progress grows linearly up to
                            // 100; for example, 50 of 200 nodes gives 35 + 50*65/200 = 51.
                            iProgress = 35 + iNodesDone * 65 / _dicNodeNBT.Count;
                            // The multiplication runs before the integer division, so progress
                            // reaches exactly 100 on the last node.
                            this.ContactsFound(iProgress, _tblContacts.Rows.Count);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on any node ends the whole recovery with false; the rows added
                        // up to that point stay in the table, but the columns are not renamed or
                        // reordered.
                        PSTReader.m_objLogFile.Fatal("recoverContacts : Exception recovering item(offset)=" + objNodeinfo.FileOffset.ToString() + "; Exception : " + ex.Message);
                        return false;
                    }
                }
                // Renaming must come before AddOtherColumns, which finds columns by display name;
                // a hex column renamed to one of those names is moved into place rather than added
                // a second time. The returned flag is ignored.
                getColumnsCorect_PG();
                AddOtherColumns();
                if (this.ContactsFound != null)
                {
                    // The last event always reports 100 with the final row count, whatever value
                    // the loop ended on.
                    iProgress = 100;
                    this.ContactsFound(iProgress, _tblContacts.Rows.Count);
                }
                PSTReader.m_objLogFile.Info("recoverContacts : contact recovered successfully; Contacts found = " + _tblContacts.Rows.Count.ToString());

                return true;
            }
            catch (Exception ex)
            {
                // This handler covers the steps outside the per-node handler: a null node table,
                // reading the name map, and the column renaming and ordering.
                PSTReader.m_objLogFile.Fatal("recoverContacts : Exception recovering contacts; Exception : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Method of Correcting the columns 
        /// </summary>
        /// <returns>true : sucess , false : failure</returns>
        private bool getColumnsCorect_PG()
        {
            // A shared counter numbers the placeholder names in order across all columns of one
            // call.
            int iUnKnown = 0;
            if (_tblContacts != null)
            {
                // Columns are visited by index and only renamed, never added or removed, so the
                // count stays fixed during the loop.
                for (int col = 0; col < _tblContacts.Columns.Count; col++)
                {
                    DataColumn dc = _tblContacts.Columns[col];
                    int ipidtag = 0;

                    try
                    {
                        // Column names written by DataFill are bare lowercase hex with no prefix;
                        // for example, "3a06" parses to 0x3A06.
                        ipidtag = int.Parse(dc.ColumnName, System.Globalization.NumberStyles.AllowHexSpecifier);
                    }
                    catch (Exception)
                    {
                        // A name that is not hex, such as an already readable one, parses to 0 and
                        // goes through the same lookup with id 0.
                        ipidtag = 0;
                    }

                    MapInfo objMapinfo;
                    string sStr = string.Empty;
                    // A null _dicPidToPropID throws here outside the try block, and
                    // Recover_Contacts's outer handler then returns false.
                    if (this._dicPidToPropID.TryGetValue(ipidtag, out objMapinfo))
                    {
                        // A mapped entry either points to another property id, whose name is
                        // looked up next, or gives a ready name when iPid is -1. For example,
                        // column "8005" mapped to iPid 0x3A06 has its name taken from
                        // GetPropertyName(0x3A06).
                        if (objMapinfo.iPid != -1)
                        {
                            ipidtag = objMapinfo.iPid;
                        }
                        else
                        {
                            sStr = objMapinfo.sName;
                        }
                    }
                    // GetPropertyName runs only when the map gave no name; a map name that is an
                    // empty string is treated the same as no name.
                    if ((sStr == string.Empty) && (!GetPropertyName(ipidtag, ref sStr)))
                    {
                        iUnKnown += 1;
                        // The counter keeps placeholder names unique; for example, the second
                        // unknown id 0x8005 becomes "#PrinoVex_Recovered_Field_#2-8005".
                        sStr = "#PrinoVex_Recovered_Field_#" + iUnKnown + "-" + ipidtag.ToString("x");
                    }
                    // If another column already has the chosen name, this column keeps its hex
                    // name, so two properties never share one column name.
                    if (_tblContacts.Columns.IndexOf(sStr) == -1)
                    {
                        dc.ColumnName = sStr;
                    }
                }
                return true;
            }
            else
            {
                // Returns false only when there is no contact table.
                return false;
            }
        }
        /// <summary>
        /// Method of adding and ordering the standard contact columns
        /// </summary>
        private void AddOtherColumns()
        {
            // Each block below adds the named column if it is missing and then moves it to a fixed
            // position. Because the positions are set in rising order from 0, the column count is
            // always greater than the target ordinal when SetOrdinal runs.
            if (_tblContacts.Columns.IndexOf("Title") != -1)
            {
                _tblContacts.Columns["Title"].SetOrdinal(0);
            }
            else
            {
                // A column added here gets the default string type and holds no value in the rows
                // already in the table.
                _tblContacts.Columns.Add("Title");
                _tblContacts.Columns["Title"].SetOrdinal(0);
            }

            // SetOrdinal moves one column and shifts the others; the columns before it were placed
            // earlier and keep their order, so the list builds up in order from the front.
            if (_tblContacts.Columns.IndexOf("First Name") != -1)
            {
                _tblContacts.Columns["First Name"].SetOrdinal(1);
            }
            else
            {
                _tblContacts.Columns.Add("First Name");
                _tblContacts.Columns["First Name"].SetOrdinal(1);
            }

            if (_tblContacts.Columns.IndexOf("Nickname") != -1)
            {
                _tblContacts.Columns["Nickname"].SetOrdinal(2);
            }
            else
            {
                _tblContacts.Columns.Add("Nickname");
                _tblContacts.Columns["Nickname"].SetOrdinal(2);
            }

            if (_tblContacts.Columns.IndexOf("Job Title") != -1)
            {
                _tblContacts.Columns["Job Title"].SetOrdinal(3);
            }
            else
            {
                _tblContacts.Columns.Add("Job Title");
                _tblContacts.Columns["Job Title"].SetOrdinal(3);
            }

            if (_tblContacts.Columns.IndexOf("Profession") != -1)
            {
                _tblContacts.Columns["Profession"].SetOrdinal(4);
            }
            else
            {
                _tblContacts.Columns.Add("Profession");
                _tblContacts.Columns["Profession"].SetOrdinal(4);
            }

            if (_tblContacts.Columns.IndexOf("Company Name") != -1)
            {
                _tblContacts.Columns["Company Name"].SetOrdinal(5);
            }
            else
            {
                _tblContacts.Columns.Add("Company Name");
                _tblContacts.Columns["Company Name"].SetOrdinal(5);
            }

            if (_tblContacts.Columns.IndexOf("Department") != -1)
            {
                _tblContacts.Columns["Department"].SetOrdinal(6);
            }
            else
            {
                _tblContacts.Columns.Add("Department");
                _tblContacts.Columns["Department"].SetOrdinal(6);
            }

            if (_tblContacts.Columns.IndexOf("Manager Name") != -1)
            {
                _tblContacts.Columns["Manager Name"].SetOrdinal(7);
            }
            else
            {
                _tblContacts.Columns.Add("Manager Name");
                _tblContacts.Columns["Manager Name"].SetOrdinal(7);
            }

            if (_tblContacts.Columns.IndexOf("Assistant Name") != -1)
            {
                _tblContacts.Columns["Assistant Name"].SetOrdinal(8);
            }
            else
            {
                _tblContacts.Columns.Add("Assistant Name");
                _tblContacts.Columns["Assistant Name"].SetOrdinal(8);
            }

            if (_tblContacts.Columns.IndexOf("Business Postal Code") != -1)
            {
                _tblContacts.Columns["Business Postal Code"].SetOrdinal(9);
            }
            else
            {
                _tblContacts.Columns.Add("Business Postal Code");
                _tblContacts.Columns["Business Postal Code"].SetOrdinal(9);
            }

            if (_tblContacts.Columns.IndexOf("Home Postal Code") != -1)
            {
                _tblContacts.Columns["Home Postal Code"].SetOrdinal(10);
            }
            else
            {
                _tblContacts.Columns.Add("Home Postal Code");
                _tblContacts.Columns["Home Postal Code"].SetOrdinal(10);
            }

            if (_tblContacts.Columns.IndexOf("Other Postal Code") != -1)
            {
                _tblContacts.Columns["Other Postal Code"].SetOrdinal(11);
            }
            else
            {
                _tblContacts.Columns.Add("Other Postal Code");
                _tblContacts.Columns["Other Postal Code"].SetOrdinal(11);
            }

            // The phone and fax names go in positions 12 to 29, in the order they are listed.
            if (_tblContacts.Columns.IndexOf("Business Telephone") != -1)
            {
                _tblContacts.Columns["Business Telephone"].SetOrdinal(12);
            }
            else
            {
                _tblContacts.Columns.Add("Business Telephone");
                _tblContacts.Columns["Business Telephone"].SetOrdinal(12);
            }

            if (_tblContacts.Columns.IndexOf("Business Phone2") != -1)
            {
                _tblContacts.Columns["Business Phone2"].SetOrdinal(13);
            }
            else
            {
                _tblContacts.Columns.Add("Business Phone2");
                _tblContacts.Columns["Business Phone2"].SetOrdinal(13);
            }

            if (_tblContacts.Columns.IndexOf("Assistant Phone") != -1)
            {
                _tblContacts.Columns["Assistant Phone"].SetOrdinal(14);
            }
            else
            {
                _tblContacts.Columns.Add("Assistant Phone");
                _tblContacts.Columns["Assistant Phone"].SetOrdinal(14);
            }

            if (_tblContacts.Columns.IndexOf("Company Main Phone") != -1)
            {
                _tblContacts.Columns["Company Main Phone"].SetOrdinal(15);
            }
            else
            {
                _tblContacts.Columns.Add("Company Main Phone");
                _tblContacts.Columns["Company Main Phone"].SetOrdinal(15);
            }

            if (_tblContacts.Columns.IndexOf("Home Telephone") != -1)
            {
                _tblContacts.Columns["Home Telephone"].SetOrdinal(16);
            }
            else
            {
                _tblContacts.Columns.Add("Home Telephone");
                _tblContacts.Columns["Home Telephone"].SetOrdinal(16);
            }

            if (_tblContacts.Columns.IndexOf("Home Phone2") != -1)
            {
                _tblContacts.Columns["Home Phone2"].SetOrdinal(17);
            }
            else
            {
                _tblContacts.Columns.Add("Home Phone2");
                _tblContacts.Columns["Home Phone2"].SetOrdinal(17);
            }

            if (_tblContacts.Columns.IndexOf("Mobile Phone") != -1)
            {
                _tblContacts.Columns["Mobile Phone"].SetOrdinal(18);
            }
            else
            {
                _tblContacts.Columns.Add("Mobile Phone");
                _tblContacts.Columns["Mobile Phone"].SetOrdinal(18);
            }

            if (_tblContacts.Columns.IndexOf("Car Phone") != -1)
            {
                _tblContacts.Columns["Car Phone"].SetOrdinal(19);
            }
            else
            {
                _tblContacts.Columns.Add("Car Phone");
                _tblContacts.Columns["Car Phone"].SetOrdinal(19);
            }

            if (_tblContacts.Columns.IndexOf("Radio Phone") != -1)
            {
                _tblContacts.Columns["Radio Phone"].SetOrdinal(20);
            }
            else
            {
                _tblContacts.Columns.Add("Radio Phone");
                _tblContacts.Columns["Radio Phone"].SetOrdinal(20);
            }

            if (_tblContacts.Columns.IndexOf("Pager Phone") != -1)
            {
                _tblContacts.Columns["Pager Phone"].SetOrdinal(21);
            }
            else
            {
                _tblContacts.Columns.Add("Pager Phone");
                _tblContacts.Columns["Pager Phone"].SetOrdinal(21);
            }

            if (_tblContacts.Columns.IndexOf("Callback Telephone") != -1)
            {
                _tblContacts.Columns["Callback Telephone"].SetOrdinal(22);
            }
            else
            {
                _tblContacts.Columns.Add("Callback Telephone");
                _tblContacts.Columns["Callback Telephone"].SetOrdinal(22);
            }

            if (_tblContacts.Columns.IndexOf("Telex Number") != -1)
            {
                _tblContacts.Columns["Telex Number"].SetOrdinal(23);
            }
            else
            {
                _tblContacts.Columns.Add("Telex Number");
                _tblContacts.Columns["Telex Number"].SetOrdinal(23);
            }

            if (_tblContacts.Columns.IndexOf("TTY/TDD Phone") != -1)
            {
                _tblContacts.Columns["TTY/TDD Phone"].SetOrdinal(24);
            }
            else
            {
                _tblContacts.Columns.Add("TTY/TDD Phone");
                _tblContacts.Columns["TTY/TDD Phone"].SetOrdinal(24);
            }

            if (_tblContacts.Columns.IndexOf("ISDN Number") != -1)
            {
                _tblContacts.Columns["ISDN Number"].SetOrdinal(25);
            }
            else
            {
                _tblContacts.Columns.Add("ISDN Number");
                _tblContacts.Columns["ISDN Number"].SetOrdinal(25);
            }

            if (_tblContacts.Columns.IndexOf("Other Phone") != -1)
            {
                _tblContacts.Columns["Other Phone"].SetOrdinal(26);
            }
            else
            {
                _tblContacts.Columns.Add("Other Phone");
                _tblContacts.Columns["Other Phone"].SetOrdinal(26);
            }

            if (_tblContacts.Columns.IndexOf("Primary Telephone") != -1)
            {
                _tblContacts.Columns["Primary Telephone"].SetOrdinal(27);
            }
            else
            {
                _tblContacts.Columns.Add("Primary Telephone");
                _tblContacts.Columns["Primary Telephone"].SetOrdinal(27);
            }

            if (_tblContacts.Columns.IndexOf("Business Fax") != -1)
            {
                _tblContacts.Columns["Business Fax"].SetOrdinal(28);
            }
            else
            {
                _tblContacts.Columns.Add("Business Fax");
                _tblContacts.Columns["Business Fax"].SetOrdinal(28);
            }

            if (_tblContacts.Columns.IndexOf("Home Fax") != -1)
            {
                _tblContacts.Columns["Home Fax"].SetOrdinal(29);
            }
            else
            {
                _tblContacts.Columns.Add("Home Fax");
                _tblContacts.Columns["Home Fax"].SetOrdinal(29);
            }

            // Only the first email address has a fixed slot at position 30; any other address
            // columns stay after the 46 fixed ones.
            if (_tblContacts.Columns.IndexOf("Email Address 1 Address") != -1)
            {
                _tblContacts.Columns["Email Address 1 Address"].SetOrdinal(30);
            }
            else
            {
                _tblContacts.Columns.Add("Email Address 1 Address");
                _tblContacts.Columns["Email Address 1 Address"].SetOrdinal(30);
            }

            if (_tblContacts.Columns.IndexOf("Ftp Site") != -1)
            {
                _tblContacts.Columns["Ftp Site"].SetOrdinal(31);
            }
            else
            {
                _tblContacts.Columns.Add("Ftp Site");
                _tblContacts.Columns["Ftp Site"].SetOrdinal(31);
            }

            if (_tblContacts.Columns.IndexOf("Business Home Page") != -1)
            {
                _tblContacts.Columns["Business Home Page"].SetOrdinal(32);
            }
            else
            {
                _tblContacts.Columns.Add("Business Home Page");
                _tblContacts.Columns["Business Home Page"].SetOrdinal(32);
            }

            if (_tblContacts.Columns.IndexOf("Personal Home Page") != -1)
            {
                _tblContacts.Columns["Personal Home Page"].SetOrdinal(33);
            }
            else
            {
                _tblContacts.Columns.Add("Personal Home Page");
                _tblContacts.Columns["Personal Home Page"].SetOrdinal(33);
            }

            // Folder Name takes position 34 even when no item supplied it, so that column is
            // always present after recovery.
            if (_tblContacts.Columns.IndexOf("Folder Name") != -1)
            {
                _tblContacts.Columns["Folder Name"].SetOrdinal(34);
            }
            else
            {
                _tblContacts.Columns.Add("Folder Name");
                _tblContacts.Columns["Folder Name"].SetOrdinal(34);
            }

            if (_tblContacts.Columns.IndexOf("Sender Structure Name") != -1)
            {
                _tblContacts.Columns["Sender Structure Name"].SetOrdinal(35);
            }
            else
            {
                _tblContacts.Columns.Add("Sender Structure Name");
                _tblContacts.Columns["Sender Structure Name"].SetOrdinal(35);
            }

            if (_tblContacts.Columns.IndexOf("Sender Access Method") != -1)
            {
                _tblContacts.Columns["Sender Access Method"].SetOrdinal(36);
            }
            else
            {
                _tblContacts.Columns.Add("Sender Access Method");
                _tblContacts.Columns["Sender Access Method"].SetOrdinal(36);
            }

            if (_tblContacts.Columns.IndexOf("Sender Address") != -1)
            {
                _tblContacts.Columns["Sender Address"].SetOrdinal(37);
            }
            else
            {
                _tblContacts.Columns.Add("Sender Address");
                _tblContacts.Columns["Sender Address"].SetOrdinal(37);
            }

            if (_tblContacts.Columns.IndexOf("Second Sender Structure Name") != -1)
            {
                _tblContacts.Columns["Second Sender Structure Name"].SetOrdinal(38);
            }
            else
            {
                _tblContacts.Columns.Add("Second Sender Structure Name");
                _tblContacts.Columns["Second Sender Structure Name"].SetOrdinal(38);
            }

            if (_tblContacts.Columns.IndexOf("Second Sender Access Method") != -1)
            {
                _tblContacts.Columns["Second Sender Access Method"].SetOrdinal(39);
            }
            else
            {
                _tblContacts.Columns.Add("Second Sender Access Method");
                _tblContacts.Columns["Second Sender Access Method"].SetOrdinal(39);
            }

            if (_tblContacts.Columns.IndexOf("Second Sender Address") != -1)
            {
                _tblContacts.Columns["Second Sender Address"].SetOrdinal(40);
            }
            else
            {
                _tblContacts.Columns.Add("Second Sender Address");
                _tblContacts.Columns["Second Sender Address"].SetOrdinal(40);
            }

            // The date columns are plain string columns like the rest, because DataFill writes
            // every value as text.
            if (_tblContacts.Columns.IndexOf("Creation Date") != -1)
            {
                _tblContacts.Columns["Creation Date"].SetOrdinal(41);
            }
            else
            {
                _tblContacts.Columns.Add("Creation Date");
                _tblContacts.Columns["Creation Date"].SetOrdinal(41);
            }
            // Modification Date goes in position 42, straight after Creation Date.
            if (_tblContacts.Columns.IndexOf("Modification Date") != -1)
            {
                _tblContacts.Columns["Modification Date"].SetOrdinal(42);
            }
            else
            {
                _tblContacts.Columns.Add("Modification Date");
                _tblContacts.Columns["Modification Date"].SetOrdinal(42);
            }

            if (_tblContacts.Columns.IndexOf("Contact Account Name") != -1)
            {
                _tblContacts.Columns["Contact Account Name"].SetOrdinal(43);
            }
            else
            {
                _tblContacts.Columns.Add("Contact Account Name");
                _tblContacts.Columns["Contact Account Name"].SetOrdinal(43);
            }

            if (_tblContacts.Columns.IndexOf("Anniversary") != -1)
            {
                _tblContacts.Columns["Anniversary"].SetOrdinal(44);
            }
            else
            {
                _tblContacts.Columns.Add("Anniversary");
                _tblContacts.Columns["Anniversary"].SetOrdinal(44);
            }

            // Birthday is last at position 45. All recovered and placeholder columns follow from
            // position 46 on, in the relative order they had before.
            if (_tblContacts.Columns.IndexOf("Birthday") != -1)
            {
                _tblContacts.Columns["Birthday"].SetOrdinal(45);
            }
            else
            {
                _tblContacts.Columns.Add("Birthday");
                _tblContacts.Columns["Birthday"].SetOrdinal(45);
            }
        }

        /// <summary>
        /// Method of Filling the datarow
        /// </summary>
        /// <param name="objItemProperties">source parsed property group</param>
        /// <param name="itemClass">item class</param> 
        private void DataFill(ref DescriptorEntry.Properties objItemProperties, int itemClass)
        {
            string sName = string.Empty;
            // The same object is passed by ref for every property, so each column gets whatever
            // GetItemValue left in it on that call.
            object oColumnValue = new object();
            // A missing contact table throws here for every node, and the caller then stops with
            // false.
            DataRow dr = _tblContacts.NewRow();
            DescriptorEntry.Properties.PropertyEntry objParseNode;
            objParseNode = new DescriptorEntry.Properties.PropertyEntry();
            // Only items of class 1 or 3 become rows; for any other value the row made
            // above is never added.
            if (itemClass == 1 || itemClass == 3)
            {
                // The row is created again before it is filled, and the row made above is never
                // added.
                dr = _tblContacts.NewRow();
                string sColName = string.Empty;
                foreach (DescriptorEntry.Properties.PropertyEntry obj in objItemProperties.eProperties)
                {
                    sName = string.Empty;

                    objParseNode = obj;
                    // Properties whose type is 258 get no column and no value.
                    if (objParseNode.wPropType != 258)
                    {
                        // The column name is the property id in lowercase hex with no leading
                        // zeros; for example, 0x3A06 becomes "3a06", the form getColumnsCorect_PG
                        // parses back.
                        sColName = objParseNode.wPropId.ToString("x");
                        if (_tblContacts.Columns.IndexOf(sColName) == -1)
                        {
                            // New property ids add columns while rows already exist; the earlier
                            // rows simply have no value in them.
                            _tblContacts.Columns.Add(sColName);
                        }

                        if (_tblContacts.Columns.IndexOf(sColName) != -1)
                        {
                            GetItemValue(ref objItemProperties, ref objParseNode, ref oColumnValue);
                            // The value is cast to string, so GetItemValue must hand back a
                            // string or null; any other type throws, and the caller then stops the
                            // whole recovery.
                            sName = (string)oColumnValue;
                            // If one item holds the same property id twice, the later value
                            // overwrites the earlier one in this row.
                            dr[sColName] = sName;
                        }
                    }
                }
                // Each qualifying item adds exactly one row, even if every one of its properties
                // was skipped.
                _tblContacts.Rows.Add(dr);
            }
        }
    }
}
