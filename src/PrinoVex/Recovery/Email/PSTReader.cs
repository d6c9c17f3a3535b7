using System;
using System.Data;
using System.Collections.Generic;
using System.Collections;
using System.IO;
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
        private FileStream cg;
        /// <summary>
        /// Contains binaryreader
        /// </summary>
        private BinaryReader ch;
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
        private Dictionary<Int64, FileOffsetEntry> cj = null;
        /// <summary>
        /// Contains NBT
        /// </summary>
        private Dictionary<Int64, DescriptorNode> _dicNodeNBT = null;
        /// <summary>
        /// Contains Pidtagmapping with PropType of each tag
        /// </summary>
        private Dictionary<int, MapInfo> uYrw3FD47l = null;
        /// <summary>
        /// Contains the file length recorded by Open
        /// </summary>
        private long rc4wo6NF2H = 0;
        /// <summary>
        /// Contains the offsets of the node-table page markers
        /// </summary>
        private ArrayList FVLw9Q1h4k = null;
        /// <summary>
        /// Contains the offsets of the block-table page markers
        /// </summary>
        private ArrayList nTfwY38GpL = null;
        /// <summary>
        /// Contains the offsets of the heap markers
        /// </summary>
        private ArrayList NL8wOufWUd = null;
        /// <summary>
        /// Contains the offsets of the permuted heap markers
        /// </summary>
        private ArrayList PrWwEeAWrA = null;

        public static log4net.ILog m_objLogFile;

        private static byte[] baTable1;
        private static byte[] baTable2;
        private static byte[] baTable3;

        public event OnContactFound ContactsFound;
        public event OnExportOperation ExportOperation;
        /// <summary>
        /// Contains Contacts data
        /// </summary>  
        public DataTable Contacts
        {
            get { return _tblContacts; }
            set { _tblContacts = value; }
        }
        /// <summary>
        /// Contains Email data
        /// </summary>
        public DataTable Emails
        {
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
            // A new builder is always returned, even when the range is empty or iStart is past the
            // end of the array.
            sbtmp = new System.Text.StringBuilder();
            int i = iStart;
            // The loop stops at whichever comes first, iEnd or the end of the array, so an
            // oversized iEnd cannot run past the data; each byte becomes two uppercase hex digits.
            for (i = iStart; ((i < iEnd) && (i < baArr.Length)); i++)
            {
                sbtmp.Append(baArr[i].ToString("X2"));
            }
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
            iref = -1;
            inids = -1;
            try
            {
                // Only the high 16 bits go to iref; for example 0x00030040 gives iref 3.
                int iBlockIndex1 = (int)(iRefValue & 0xffff0000L);
                iBlockIndex1 = (int)(iBlockIndex1 >> 16);
                iref = iBlockIndex1;
                // The low 16 bits are the index within the block; inids stays -1 unless the low
                // four bits are all zero.
                int iindex = (int)(iRefValue & 0x0000ffff);
                if ((iRefValue & 0x0000000f) == 0)
                {
                    // With the low four bits clear, the index is shifted right by 4 and then
                    // halved, so 0x0040 becomes 4 and then 2.
                    iindex = (int)(iindex >> 4);
                    inids = iindex / 2;
                }
                return true;
            }
            catch (Exception ex)
            {
                // An exception here is logged as fatal and the call returns false; iref and inids
                // keep the values set before the failure.
                PSTReader.m_objLogFile.Fatal("readRefValue : Exception reading ref value(refValue)=" + iRefValue.ToString() + "; Exception : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Method of recovering contacts
        /// </summary>
        /// <returns>true : sucess , false : failure</returns>
        private bool Recover_Contacts()
        {

            DescriptorNode objNodeinfo;
            FileOffsetEntry objBTTable, objBTTable1;

            int iCnt = 0;
            int iPercent = 0;

            int iBlockpoint = 0;
            int iOffset = 0;
            Int64 ilocalBBTptr = 0;
            Int64 ilocalNBTptr = 0;
            try
            {
                // The node table has to be loaded before anything below can look nodes up; if it
                // fails, recovery stops and returns false.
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
                    // Progress starts at 35 percent once the setup above is done; the item loop
                    // then fills the range from 35 to 100.
                    this.ContactsFound(35, 0);
                }
                foreach (KeyValuePair<long, DescriptorNode> objNode in this._dicNodeNBT)
                {
                    try
                    {
                        objNodeinfo = objNode.Value;
                        iOffset = 0;
                        // Each node gives a data-tree block id and a subnode block id; each one is
                        // read only if it is positive, found in the block table, and its block
                        // ends inside the file.
                        ilocalBBTptr = objNodeinfo.DescID;
                        ilocalNBTptr = objNodeinfo.ListID;

                        DescriptorEntry.Properties objPSTDataInformation = new DescriptorEntry.Properties();

                        if (ilocalBBTptr > 0 && (this.cj).TryGetValue(ilocalBBTptr, out objBTTable) && objBTTable.DataBlockOffset + objBTTable.DataSize <= this.cg.Length)
                        {
                            // iOffset starts at 0 for every node and is set here; DataFill adds a
                            // row only when it comes back as 1 or 3, so a node whose data block is
                            // skipped adds no row.
                            recoverData(ref iOffset, ref iBlockpoint, ref objBTTable, ref objPSTDataInformation);
                        }                       
                        if (ilocalNBTptr > 0 && this.cj.TryGetValue(ilocalNBTptr, out objBTTable1) && objBTTable1.DataBlockOffset + objBTTable1.DataSize <= this.cg.Length)
                        {
                            // HeaderRecords is created only when the subnode block is valid; otherwise
                            // it is left as the new DescriptorEntry.Properties set it.
                            objPSTDataInformation.HeaderRecords = new System.Collections.Generic.Dictionary<int, DescriptorEntry.Properties.RecordPropertyIndexData>();
                            readBTreeBlock(ref iBlockpoint, ref objBTTable1, ref objPSTDataInformation);
                        }
                        
                        DataFill(ref objPSTDataInformation, iOffset);
                        // The raw bytes are released once the row is filled, so memory does not
                        // build up across nodes.
                        objPSTDataInformation.itemProperties = null;
                        if (this.ContactsFound != null)
                        {
                            iPercent += 1;
                            // iPercent counts processed nodes, so progress grows linearly up to
                            // 100; for example, 50 of 200 nodes gives 35 + 50*65/200 = 51.
                            iCnt = 35 + iPercent * 65 / _dicNodeNBT.Count;
                            this.ContactsFound(iCnt, _tblContacts.Rows.Count);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception on any single node ends the whole recovery with false; the
                        // steps after the loop, renaming and reordering columns, then never run.
                        PSTReader.m_objLogFile.Fatal("recoverContacts : Exception recovering item(offset)=" + objNodeinfo.FileOffset.ToString() + "; Exception : " + ex.Message);
                        return false;
                    }
                }
                // Renaming must run before AddOtherColumns, because the standard columns are found
                // by their readable names; running them the other way round would add blank
                // duplicates next to the hex-named columns.
                getColumnsCorect_PG();
                AddOtherColumns();
                if (this.ContactsFound != null)
                {
                    iCnt = 100;
                    this.ContactsFound(iCnt, _tblContacts.Rows.Count);
                }
                // This line reads _tblContacts.Rows.Count, so it assumes the table was set up
                // before this method was called.
                PSTReader.m_objLogFile.Info("recoverContacts : contact recovered successfully; Contacts found = " + _tblContacts.Rows.Count.ToString());

                return true;
            }
            catch (Exception ex)
            {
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
            int iUnKnown = 0;
            if (_tblContacts != null)
            {
                for (int col = 0; col < _tblContacts.Columns.Count; col++)
                {
                    DataColumn dc = _tblContacts.Columns[col];
                    int ipidtag = 0;

                    try
                    {
                        // Column names that are not hex, such as ones already renamed, parse to 0
                        // and are then handled like an unmapped id.
                        ipidtag = int.Parse(dc.ColumnName, System.Globalization.NumberStyles.AllowHexSpecifier);
                    }
                    catch (Exception)
                    {
                        ipidtag = 0;
                    }

                    MapInfo objMapinfo;
                    string sStr = string.Empty;
                    if (this.uYrw3FD47l.TryGetValue(ipidtag, out objMapinfo))
                    {
                        // An itemSize of -1 marks a named property that carries its own string name;
                        // any other value replaces the tag before the name lookup.
                        if (objMapinfo.itemSize != -1)
                        {
                            ipidtag = objMapinfo.itemSize;
                        }
                        else
                        {
                            sStr = objMapinfo.sItemResult;
                        }
                    }
                    if ((sStr == string.Empty) && (!GetPropertyName(ipidtag, ref sStr)))
                    {
                        iUnKnown += 1;
                        // The counter keeps placeholder names unique; for example, the second
                        // unknown id 0x8005 becomes "#PrinoVex_Recovered_Field_#2-8005".
                        sStr = "#PrinoVex_Recovered_Field_#" + iUnKnown + "-" + ipidtag.ToString("x");
                    }
                    // When the name is already used by another column, this column keeps its hex
                    // name, because DataTable column names must be unique.
                    if (_tblContacts.Columns.IndexOf(sStr) == -1)
                    {
                        dc.ColumnName = sStr;
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Method of adding and ordering the standard contact columns
        /// </summary>
        private void AddOtherColumns()
        {
            if (_tblContacts.Columns.IndexOf("Title") != -1)
            {
                _tblContacts.Columns["Title"].SetOrdinal(0);
            }
            else
            {
                _tblContacts.Columns.Add("Title");
                _tblContacts.Columns["Title"].SetOrdinal(0);
            }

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

            if (_tblContacts.Columns.IndexOf("Creation Date") != -1)
            {
                _tblContacts.Columns["Creation Date"].SetOrdinal(41);
            }
            else
            {
                _tblContacts.Columns.Add("Creation Date");
                _tblContacts.Columns["Creation Date"].SetOrdinal(41);
            }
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
        /// <param name="objParseNode1">source parsed property group</param>
        /// <param name="o">source type </param> 
        private void DataFill(ref DescriptorEntry.Properties objParseNode1, int o)
        {
            string sName = string.Empty;
            object oColumnValue = new object();
            DataRow dr = _tblContacts.NewRow();
            DescriptorEntry.Properties.PropertyEntry objParseNode;
            objParseNode = new DescriptorEntry.Properties.PropertyEntry();
            // Only items whose type value is 1 or 3 become rows; for any other value the row made
            // above is never added.
            if (o == 1 || o == 3)
            {
                dr = _tblContacts.NewRow();
                string sColName = string.Empty;
                foreach (DescriptorEntry.Properties.PropertyEntry obj in objParseNode1.eProperties)
                {
                    sName = string.Empty;

                    objParseNode = obj;
                    // Properties of type 258 are skipped and get no column.
                    if (objParseNode.valueCode != 258)
                    {
                        sColName = objParseNode.TypeCode.ToString("x");
                        if (_tblContacts.Columns.IndexOf(sColName) == -1)
                        {
                            _tblContacts.Columns.Add(sColName);
                        }

                        if (_tblContacts.Columns.IndexOf(sColName) != -1)
                        {
                            GetItemValue(ref objParseNode1, ref objParseNode, ref oColumnValue);
                            // The value is cast to string, so GetItemValue must hand back a
                            // string or null; any other type throws, and the caller then stops the
                            // whole recovery.
                            sName = (string)oColumnValue;
                            dr[sColName] = sName;
                        }
                    }
                }
                // The row is added even when every property was skipped, so such an item shows up
                // as an empty row.
                _tblContacts.Rows.Add(dr);
            }
        }
    }
}
