/*
 * Reads item properties out of the shared file buffer fsBuff and turns them into values the rest
 * of the reader uses. recoverData picks a block reader by block type; each reader loads pages
 * through decryptNodePage into one shared Properties object, builds per-page record offsets with
 * readPageMetaData, and ends in extractDataFromPropertyRecord, which parses the selected record's
 * 8-byte property entries and sets an item class from property 0x1A. readNameIdMap runs the same
 * path on one node, then turns its 0x0003 and 0x0004 binary properties into entries of the shared
 * _dicPidToPropID map. GetItemValue converts one parsed entry into a string or byte array by its
 * property type. The readers share the fsBuff/brBuff position, so each one seeks before it reads.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Data;
using PrinoVex.Email;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader
    {
        #region Methods

        #region readNameIdMap

        /// <summary>
        /// Builds the named-property map from one node: the descriptor at DescID gives the
        /// property list, and the optional subnode at ListID gives the subnode records. Returns
        /// true only when exactly one entry stream and one name stream were found and every mapping
        /// was added to _dicPidToPropID.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readNameIdMap(ref DescriptorNode nameIdNode)
        {
            DescriptorEntry.Properties cProps;
            FileOffsetEntry descEntry, nidEntry;
            DescriptorEntry.Properties.PropertyEntry eProperty;
            byte[] arrEntry = null;
            byte[] arrNames = null;
            Stream entryStream = null;
            BinaryReader entryReader = null;
            Stream nameStream = null;
            BinaryReader nameReader = null;
            int cntEntry = 0, cntNames = 0, itemClass = 0, blockType = 0, noOfMappings = 0;
            long descId = 0, listId = 0;
            // objValue is replaced on each GetItemValue call, so only the last 0x0003 or 0x0004
            // value read survives into arrEntry or arrNames.
            object objValue = new object();

            descId = nameIdNode.DescID;
            listId = nameIdNode.ListID;
            cProps = new DescriptorEntry.Properties();
            arrEntry = new Byte[0];
            arrNames = new Byte[0];
            // bAppendUni is cleared before any read, so it is already false on every early return below.
            bAppendUni = false;

            /* read properties */
            if (descId > 0 && _dicNodeBBT.TryGetValue(descId, out descEntry) &&
                descEntry.DataBlockOffset + descEntry.DataSize <= fsBuff.Length)
            {
                // recoverData fills cProps.eProperties through extractDataFromPropertyRecord, and
                // it leaves blockType set from getEncryptionType; that value is then passed to
                // readBTreeBlock as its encryption type.
                if (!recoverData(ref itemClass, ref blockType, ref descEntry, ref cProps))
                    return false;
            }
            else
                return false;

            // The subnode block is optional: a listId of 0 skips it, but it is read only when its
            // id resolves and its whole block lies inside fsBuff.
            if (listId > 0 && _dicNodeBBT.TryGetValue(listId, out nidEntry) &&
                nidEntry.DataBlockOffset + nidEntry.DataSize <= fsBuff.Length)
            {
                // SubNodes must exist before readBTreeBlock runs, because it adds one record
                // per index entry.
                cProps.SubNodes = new Dictionary<int, DescriptorEntry.Properties.RecordPropertyIndexData>();
                if (!readBTreeBlock(ref blockType, ref nidEntry, ref cProps))
                    return false;
            }
            else
            {
                // A non-zero listId that cannot be resolved, or whose block runs past the buffer,
                // rejects the whole node.
                if (listId != 0)
                    return false;
            }

            foreach (DescriptorEntry.Properties.PropertyEntry property in cProps.eProperties)
            {
                eProperty = property;
                // Property id 0x0003 holds the 8-byte mapping entries and 0x0004 holds the
                // length-prefixed name strings. Each is counted so that a node carrying either one
                // twice can be rejected below.
                if (eProperty.wPropId == 0x0003)
                {
                    this.GetItemValue(ref cProps, ref eProperty, ref objValue);
                    // This cast needs the property's type to be 0x102. Any other type
                    // makes GetItemValue return a string or null instead of a byte array.
                    arrEntry = (byte[])objValue;
                    cntEntry = cntEntry + 1;
                }
                if (eProperty.wPropId == 0x0004)
                {
                    this.GetItemValue(ref cProps, ref eProperty, ref objValue);
                    arrNames = (byte[])objValue;
                    cntNames = cntNames + 1;
                }
            }
            {
                // Both streams must have been found exactly once, the entry stream must be a whole
                // number of 8-byte entries longer than 8 bytes, and the name stream must hold more
                // than one byte. For example, a 24-byte entry stream gives 3 mappings.
                if (arrEntry != null && arrNames != null && arrEntry.Length > 8 &&
                    arrNames.Length > 1 && cntEntry == 1 && cntNames == 1 && arrEntry.Length % 8 == 0)
                {
                    noOfMappings = arrEntry.Length / 8;

                    entryStream = new MemoryStream(arrEntry);
                    entryReader = new BinaryReader(entryStream);
                    nameStream = new MemoryStream(arrNames);
                    nameReader = new BinaryReader(nameStream);

                    entryStream.Position = 0;
                    nameStream.Position = 0;

                    for (int cntr = 0; cntr < noOfMappings; cntr++)
                    {
                        MapInfo mapInfo = new MapInfo();

                        // Each 8-byte mapping entry is a 2-byte id or name offset, 2 skipped
                        // bytes, a 2-byte type word and a 2-byte index.
                        mapInfo.refIdCode = entryReader.ReadUInt16() & 0xffff;
                        entryStream.Position = entryStream.Position + 2;
                        mapInfo.refTypeCode = entryReader.ReadUInt16() & 0xffff;
                        // The stored index is shifted by 0x8000, so an index word of 0x0005
                        // becomes MapIndex 0x8005, the key used in _dicPidToPropID.
                        mapInfo.MapIndex = (entryReader.ReadUInt16() & 0xffff) + 32768;
                        // When bit 0 of the type word is set, refIdCode is a byte offset into the
                        // name stream. When it is clear, refIdCode is kept as a numeric value in
                        // iPid.
                        if ((mapInfo.refTypeCode & 0x0001) == 0x0001)
                        {
                            int datalen = 0;
                            // The 4-byte length prefix is read only when it starts inside the name
                            // stream; otherwise datalen stays 0 and no name is set.
                            if (mapInfo.refIdCode >= 0 && mapInfo.refIdCode + 4 < arrNames.Length)
                            {
                                nameStream.Position = mapInfo.refIdCode;
                                datalen = nameReader.ReadInt32();
                            }

                            // The name is taken only when its length is positive and the prefix
                            // plus the text fit in the stream. For example, offset 0x10 with
                            // length 12 needs 0x10 + 12 + 4 = 32 bytes. If this check fails,
                            // neither sName nor iPid is set here.
                            if (datalen > 0 && mapInfo.refIdCode >= 0 && mapInfo.refIdCode + datalen + 4 <= arrNames.Length)
                            {
                                mapInfo.sName = String.Empty;
                                mapInfo.iPid = -1;
                                // The text starts right after the 4-byte length and is decoded as
                                // UTF-16; a length of 12 bytes gives 6 characters.
                                mapInfo.sName = Encoding.Unicode.GetString(arrNames, mapInfo.refIdCode + 4, datalen);
                            }
                        }
                        else
                        {/* itemReference.wRefIdCode contains the variable type attribute */
                            // For a numeric mapping, the id word itself becomes iPid and sName is
                            // not set.
                            mapInfo.iPid = mapInfo.refIdCode;
                        }
                        // Dictionary.Add throws on a MapIndex that is already present. That
                        // includes keys left by an earlier call, and nothing in this method
                        // catches it.
                        _dicPidToPropID.Add(mapInfo.MapIndex, mapInfo);
                    }
                    // The CSV trace is written only when the fixed directory on drive C exists,
                    // and any exception while writing it is swallowed, so the trace never changes
                    // the return value.
                    try
                    {
                        if (System.IO.Directory.Exists("c:\\Prinovex-Debug-Point-AddressBook"))
                        {
                            System.IO.FileInfo fi = new System.IO.FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\Name-To-ID mapping.csv");
                            System.IO.StreamWriter sw = fi.CreateText();
                            sw.WriteLine("Name-To-ID mapping");
                            sw.WriteLine("Sr. No,ID,Map,Type,Data/Value");
                            int cnt = 0;
                            // The trace lists every entry in _dicPidToPropID, not only the ones
                            // added by this call.
                            foreach (KeyValuePair<int, MapInfo> itr in _dicPidToPropID)
                            {
                                // Named mappings print their name, and numeric ones print iPid in
                                // hex.
                                if (itr.Value.sName != null)
                                    sw.WriteLine("{0},{1},{2},{3},{4}", ++cnt, itr.Value.refIdCode.ToString("x"), itr.Value.MapIndex.ToString("x"), itr.Value.refTypeCode.ToString("x"), itr.Value.sName);
                                else
                                    sw.WriteLine("{0},{1},{2},{3},{4}", ++cnt, itr.Value.refIdCode.ToString("x"), itr.Value.MapIndex.ToString("x"), itr.Value.refTypeCode.ToString("x"), itr.Value.iPid.ToString("x"));
                            }
                            sw.Close();
                        }
                    }
                    catch (System.Exception)
                    { }
                    // True is returned here only after every mapping has been added.
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        #endregion

        #region initializeAllTables

        /// <summary>
        /// This method initializes the contact, mail, calendar, task and notes tables of this class.
        /// </summary>
        /// <returns>true: successful execution</returns>
        /// <returns>false: unsuccessful execution</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean initializeAllTables() {
            // retValue starts true and is only ever set to false, so the result is true only when
            // all five inits succeed.
            bool retValue = true;
            try {
                // Each init runs even when an earlier one fails, so all five tables are always
                // replaced with new instances.
                if (initContactTable() == false)
                { retValue = false; }

                if (initMailTable() == false)
                { retValue = false; }

                if (initCalenderTable() == false)
                { retValue = false; }

                if (initTaskTable() == false)
                { retValue = false; }

                if (initNotesTable() == false)
                { retValue = false; }

                m_objLogFile.Info("initializeAllTables : All tables initialized successfully");
                return retValue;
            } catch (Exception e) {
                m_objLogFile.Fatal("initializeAllTables : Exception Initializing All Tables; Exception : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// This method initializes the notes table.
        /// </summary>
        /// <returns>true: successful execution</returns>
        /// <returns>false: unsuccessful execution</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean initNotesTable() {
            try {
                // A new DataTable replaces the old one and drops its rows. iNotesMaxCols is read
                // before the column is added, so it and the logged value are 0.
                _tblNotes = new DataTable("Notes"); iNotesMaxCols = 0;
                _tblNotes.Columns.Clear(); _tblNotes.Rows.Clear();
                iNotesMaxCols = _tblNotes.Columns.Count;
                // "IPM Class" is the only column this method creates.
                _tblNotes.Columns.Add("IPM Class", System.Type.GetType("System.String"));
                m_objLogFile.Info("initNotesTable : note table initialized successfully; MaxNotesCols = " + iNotesMaxCols);
                return true;
            } catch (Exception e) {
                m_objLogFile.Fatal("initNotesTable : Exception initializing note table; Exception : " + e.Message);
                return false;
            }
        }
        /// <summary>
        /// This method initializes the task table.
        /// </summary>
        /// <returns>true: successful execution</returns>
        /// <returns>false: unsuccessful execution</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean initTaskTable() {
            try {
                // As with notes, iTaskMaxCols is taken from the new empty table before the "IPM
                // Class" column is added, so it is 0.
                _tblTasks = new DataTable("Task"); iTaskMaxCols = 0;
                _tblTasks.Columns.Clear(); _tblTasks.Rows.Clear();
                iTaskMaxCols = _tblTasks.Columns.Count;
                _tblTasks.Columns.Add("IPM Class", System.Type.GetType("System.String"));
                m_objLogFile.Info("initTaskTable : task table initialized successfully; MaxTaskCols = " + iTaskMaxCols);
                return true;
            } catch (Exception e) {
                m_objLogFile.Fatal("initTaskTable : Exception initializing task table; Exception : " + e.Message);
                return false;
            }
        }
        /// <summary>
        /// This method initializes the calendar table.
        /// </summary>
        /// <returns>true: successful execution</returns>
        /// <returns>false: unsuccessful execution</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean initCalenderTable() {
            try{
                // iCalendarMaxCols is read from the fresh table before its single "IPM Class"
                // column is added, giving 0.
                _tblCalendars = new DataTable("Calendar"); iCalendarMaxCols = 0;
                _tblCalendars.Columns.Clear(); _tblCalendars.Rows.Clear();
                iCalendarMaxCols = _tblCalendars.Columns.Count;
                _tblCalendars.Columns.Add("IPM Class", System.Type.GetType("System.String"));
                m_objLogFile.Info("initCalenderTable : calendar table initialized successfully; MaxCalendarCols = " + iCalendarMaxCols);
                return true;
            } catch (Exception e) {
                m_objLogFile.Fatal("initCalenderTable : Exception initializing calendar table; Exception : " + e.Message);
                return false;
            }
        }
        /// <summary>
        /// This method initializes the mail table.
        /// </summary>
        /// <returns>true: successful execution</returns>
        /// <returns>false: unsuccessful execution</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean initMailTable(){
            try {
                // iEmailMaxCols is read before the "IPM Class" column is added, so it holds 0.
                _tblEmails = new DataTable("Email"); iEmailMaxCols = 0;
                _tblEmails.Columns.Clear(); _tblEmails.Rows.Clear();
                iEmailMaxCols = _tblEmails.Columns.Count;
                _tblEmails.Columns.Add("IPM Class", System.Type.GetType("System.String"));
                m_objLogFile.Info("initMailTable : Mail table initialized successfully; MaxEmailCols = " + iEmailMaxCols);
                return true;
            } catch (Exception e) {
                m_objLogFile.Fatal("initMailTable : Exception initializing mail table; Exception : " + e.Message);
                return false;
            }
        }
        /// <summary>
        /// This method initializes the contact table.
        /// </summary>
        /// <returns>true: successful execution</returns>
        /// <returns>false: unsuccessful execution</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean initContactTable(){
            try {
                // The contact table gets no columns here, so it starts empty and iContactMaxCols
                // is 0.
                _tblContacts = new DataTable("Contact"); iContactMaxCols = 0;
                _tblContacts.Rows.Clear(); _tblContacts.Columns.Clear();
                iContactMaxCols = _tblContacts.Columns.Count;
                m_objLogFile.Info("initContactTable : contact table initialized successfully; MaxContactCols = " + iContactMaxCols);
                return true;
            } catch (Exception e) {
                m_objLogFile.Fatal("initContactTable : Exception initializing contact table; Exception : " + e.Message);
                return false;
            }
        }


        #endregion

        #region recoverData
        /// <summary>
        /// Runs the block reader chosen by the block type that getEncryptionType reports for entry:
        /// 0 is recoverNormal, 1 is readCompressibleBCBlock, 2 is readStrongBCBlock and 3 is
        /// readArrayBlock, while any other type returns false. It returns true only when the type
        /// lookup and the chosen reader both succeed. An exception from any of them is logged with
        /// the block offset and gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool recoverData(ref int itemClass, ref int blockType, ref FileOffsetEntry entry, ref DescriptorEntry.Properties cProps)
        {
            bool retValue = true;
            try
            {
                // If the type lookup fails, retValue becomes false but dispatch still runs on
                // whatever blockType holds, so a reader may fill cProps while the result stays
                // false.
                if (!getEncryptionType(ref blockType, ref entry))
                {
                    retValue = false;
                }
                if (blockType == 3)
                {
                    if (!readArrayBlock(ref itemClass, ref entry, ref cProps))
                    {
                        retValue = false;
                    }
                }
                else if (blockType == 0)
                {
                    if (!recoverNormal(ref itemClass, ref entry, ref cProps))
                    {
                        retValue = false;
                    }
                }
                else if (blockType == 1)
                {
                    if (!readCompressibleBCBlock(ref itemClass, ref entry, ref cProps))
                    {
                        retValue = false;
                    }
                }
                else if (blockType == 2)
                {
                    if (!readStrongBCBlock(ref itemClass, ref entry, ref cProps))
                    {
                        retValue = false;
                    }
                }
                else
                {
                    retValue = false;
                }
            }
            catch (System.Exception e)
            {
                m_objLogFile.Fatal("recoverContacts : Exception recovering item(offset)=" + entry.DataBlockOffset + "; Exception : " + e.Message);
                retValue = false;
            }
            return retValue;
        } 
        #endregion

        #region readNormalBCBlock

        /// <summary>
        /// Handles a block that is one page: it loads page 0 into a new heapPages list, reads that
        /// page's record offsets into a new heapPageMaps, and then parses the selected record. Any
        /// step that fails, or throws, gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool recoverNormal(ref int itemClass, ref FileOffsetEntry entry, ref DescriptorEntry.Properties cProps)
        {
            try
            {
                // heapPages is replaced rather than appended to, so pages from an earlier read of
                // the same cProps are dropped.
                cProps.heapPages = new ArrayList();
                if (decryptNodePage(0, entry, ref cProps) == false)
                    return false;

                cProps.recordCount = 0;
                cProps.heapPageMaps = new ArrayList();
                if (readPageMetaData(0, ref cProps) == false)
                    return false;

                // recordCount becomes 1 here for the single page, and
                // extractDataFromPropertyRecord then overwrites it with the record's entry count.
                cProps.recordCount += 1;

                if (extractDataFromPropertyRecord(ref itemClass, ref cProps) == false)
                    return false;
                return true;
            }
            catch (System.Exception exp)
            {
                m_objLogFile.Fatal("readNormalBCBlock : Exception recovering Normal BC Block(offset)=" + entry.DataBlockOffset + "; Exception : " + exp.Message);
                return false;
            }
        } 
        #endregion

        #region readBTreeBlock

        /// <summary>
        /// Parses a subnode index block into cProps.indexEntries and cProps.SubNodes. encryptionType
        /// is passed by ref, so a reset made here is also seen by the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readBTreeBlock(ref int encryptionType, ref FileOffsetEntry entry, ref DescriptorEntry.Properties cProps)
        {
            // The two bytes read here are discarded, and the stream is sought back so the header
            // is read from the block start.
            fsBuff.Seek(entry.DataBlockOffset, SeekOrigin.Begin);
            brBuff.ReadByte();
            brBuff.ReadByte();
            fsBuff.Seek(entry.DataBlockOffset, SeekOrigin.Begin);
            // Header layout: a 16-bit signature, a 16-bit count and a 32-bit padding field.
            int wPSig = brBuff.ReadUInt16() & 0xffff;
            int cLevel = brBuff.ReadUInt16() & 0xffff;
            int dwPadding = brBuff.ReadInt32();
            // The block is accepted only with signature 2, zero padding and a count from 1 to 339.
            // Otherwise false is returned with cProps unchanged.
            if (wPSig == 2 && dwPadding == 0 && cLevel > 0 && cLevel < 340)
            {
                fsBuff.Seek(entry.DataBlockOffset, SeekOrigin.Begin);
                brBuff.ReadInt16();
                // cEnt is read from the same word as cLevel, so the loop runs at most that same 1
                // to 339 times.
                int cEnt = brBuff.ReadInt16() & 0xffff;
                brBuff.ReadInt32();

                int cntLevel = 0;
                FileOffsetEntry wrdDataRec;
                wrdDataRec = new FileOffsetEntry();
                FileOffsetEntry wrdDescRec;
                wrdDescRec = new FileOffsetEntry();

                // indexEntries is replaced, so each call keeps only this block's entries.
                cProps.indexEntries = new ArrayList();
                ArrayList arl = cProps.indexEntries;
                bool blnData = false, blnDesc = false;

                // Entries begin right after the 8-byte header.
                long pos = entry.DataBlockOffset + 8;

                // Each entry is 24 bytes: a 4-byte id, 4 skipped bytes, an 8-byte data block id and
                // an 8-byte subnode block id. For example, entry 2 starts at block offset + 8 +
                // 48.
                for (cntLevel = 0; cntLevel < cEnt && pos + 24 <= fsBuff.Length; cntLevel++)
                {
                    fsBuff.Seek(pos, SeekOrigin.Begin);

                    RecordPropertyIndexEntry index = new RecordPropertyIndexEntry();
                    index.offset = fsBuff.Position;
                    index.nodeId = brBuff.ReadInt32();
                    brBuff.ReadInt32();
                    index.descId = brBuff.ReadInt64();
                    index.listId = brBuff.ReadInt64();

                    pos +=  24;
                    
                    // The data block id must be positive and present in _dicNodeBBT; otherwise the
                    // scan stops.
                    blnData = (index.descId > 0) ? _dicNodeBBT.TryGetValue(index.descId, out wrdDataRec) : false;
                    // A subnode block id of 0 is accepted. A data block id that does not resolve
                    // ends the scan, and the entries before it are kept.
                    blnDesc = (index.listId != 0) ? _dicNodeBBT.TryGetValue(index.listId, out wrdDescRec) : true;
                    if (!blnData || !blnDesc)
                    {
                        break;
                    }
                    arl.Add(index);
                    DescriptorEntry.Properties.RecordPropertyIndexData wPropValue = new DescriptorEntry.Properties.RecordPropertyIndexData();
                    // Only subnode ids whose low four bits are all set have their value loaded.
                    // Other subnodes are added with recordValue left at its default.
                    if ((index.nodeId & 0xf) == 0xf)
                    {
                        wPropValue.recordValue = null;
                        // An encryptionType of 3 or 4 is reset to 1 before the value is read.
                        if (encryptionType == 3 || encryptionType == 4)
                            encryptionType = 1;

                        int datItemType = 0;
                        // The data block's own type decides between the multi-page array reader
                        // and a single-page read. The success of getEncryptionType and of both
                        // readers is not checked here.
                        getEncryptionType(ref datItemType, ref wrdDataRec);
                        if (datItemType == 3)
                        {
                            readArrayBlock(encryptionType, wrdDataRec, ref cProps, ref wPropValue.recordValue);
                        }
                        else
                            decryptNodePage(encryptionType, wrdDataRec, ref cProps, ref wPropValue.recordValue);
                    }
                    // SubNodes.Add throws on a repeated subnode id.
                    cProps.SubNodes.Add(index.nodeId, wPropValue);
                }
                // True is returned even when the scan stopped early at an unresolved block id.
                return true;
            }
            return false;
        } 
        #endregion

        #region readArrayBlock
        /// <summary>
        /// Reads an array block that lists child page blocks. It resolves every child id, loads
        /// each child page into cProps.heapPages, builds record offsets for every loaded page, and
        /// then parses the selected property record. It returns true only when every child id
        /// resolved and each later step succeeded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readArrayBlock(ref int itemClass, ref FileOffsetEntry entry, ref DescriptorEntry.Properties cProps)
        {
            FileOffsetEntry childEntry, firstChild;
            ArrayList childBlocks = null;
            int cLevel = 0, cEnt = 0;
            long bidRef = 0;
            int childIndex = 0, childEncryptionType = 0;
            try {
                fsBuff.Seek(entry.DataBlockOffset, SeekOrigin.Begin);

                // Header layout: 2 skipped bytes, a 16-bit child count and a 32-bit value kept as
                // nEntries.
                brBuff.ReadInt16();
                cLevel = brBuff.ReadInt16() & 65535;
                cEnt = brBuff.ReadInt32();
                cProps.nEntries = cEnt;
                cProps.blockList = new ArrayList();
                childBlocks = cProps.blockList;

                // The child block ids follow the 8-byte header as 8-byte values, read in order
                // from the current stream position.
                for (childIndex = 0; childIndex < cLevel && fsBuff.Position + 8 <= fsBuff.Length; childIndex++)
                {
                    bidRef = 0;
                    childEntry = new FileOffsetEntry();
                    bidRef = brBuff.ReadInt64();
                    // The first id that is not positive, or not found in _dicNodeBBT, ends the
                    // scan.
                    if (bidRef <= 0 || !_dicNodeBBT.TryGetValue(bidRef, out childEntry))
                        break;                    
                    childBlocks.Add(childEntry);
                }
                // childBlocks is never null at this point, so any early stop in the scan makes the
                // counts differ and rejects the block.
                if (childBlocks != null && childBlocks.Count != cLevel)
                {
                    return false;
                }
                if ((childBlocks != null) && (childBlocks.Count >= 1))
                {
                    firstChild = (FileOffsetEntry)childBlocks[0];
                    // The first child's block type is used for every child page, and the result of
                    // this lookup is not checked.
                    getEncryptionType(ref childEncryptionType, ref firstChild); 
                }
                else
                {
                    return false;
                }
                // Only types 0, 1 and 2 can be loaded as pages here; a nested array type or an
                // unknown type returns false.
                if (childEncryptionType != 1 && childEncryptionType != 2 && childEncryptionType != 0)
                {
                    return false;
                }
                // An existing heapPages list is kept, so new child pages are appended after any
                // pages already loaded into cProps.
                if (cProps.heapPages == null)
                {
                    cProps.heapPages = new ArrayList();
                }
                // This check repeats the count test above, so it is always true when reached.
                if (cLevel == childBlocks.Count)
                {
                    foreach (FileOffsetEntry wref in childBlocks)
                    {
                        if (!decryptNodePage(childEncryptionType, wref, ref cProps))
                            return false;
                    }
                }

                if (childBlocks.Count == cLevel)
                {
                    cProps.recordCount = 0;
                    cProps.heapPageMaps = new ArrayList();
                    // One record-offset list is built for each page loaded above, in the same
                    // order, so page n's offsets sit at heapPageMaps[n].
                    for (int cntRec = 0; cntRec < cProps.heapPages.Count; cntRec++)
                    {
                        if (readPageMetaData(cntRec, ref cProps) == false)
                            return false;
                        cProps.recordCount += 1;
                    }

                    // The record to parse is chosen by cProps.mapPageNo and mapRecordNo, which
                    // this method does not set.
                    if (extractDataFromPropertyRecord(ref itemClass, ref cProps) == false)
                        return false;
                    return true;
                }
            }
            catch (System.Exception exp)
            {
                m_objLogFile.Fatal("readArrayBlock : Exception recovering Array bloack(offset)=" + entry.DataBlockOffset + "; Exception : " + exp.Message);
                return false;
            }
            return false;
        }
        
        #endregion

        #region extractDataFromPropertyRecord

        /// <summary>
        /// This method reads the property entries of the current map record and determines the item's IPM class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool extractDataFromPropertyRecord(ref int itemClass, ref DescriptorEntry.Properties cProps)
        {
            int entryCount = 0;
            int recordStart = 0;
            int recordEnd = 0;

            byte[] pageData = null;
            Stream pageStream = null;
            BinaryReader pageReader = null;
            System.IO.StreamWriter p_objClassTrace = null;

            try
            {
                // Both the page bytes and its offset list must exist for mapPageNo; otherwise
                // false is returned and eProperties is left unchanged.
                if (cProps.mapPageNo >= 0 && cProps.mapPageNo < cProps.heapPages.Count && cProps.mapPageNo < cProps.heapPageMaps.Count)
                {
                    if (cProps.mapRecordNo >= 0 && cProps.mapRecordNo < ((DescriptorEntry.Properties.RecordOffsets)cProps.heapPageMaps[cProps.mapPageNo]).Offsets.Count)
                    {
                        pageData = (byte[])cProps.heapPages[cProps.mapPageNo];
                        pageStream = new MemoryStream(pageData);
                        pageReader = new BinaryReader(pageStream);

                        entryCount = 0;
                        recordStart = 0;
                        recordEnd = 0;

                        // The reader is placed at the selected record's start offset within its
                        // page.
                        pageStream.Position = (int)((DescriptorEntry.Properties.RecordOffsets)cProps.heapPageMaps[cProps.mapPageNo]).Offsets[cProps.mapRecordNo];
                        recordStart = (int)((DescriptorEntry.Properties.RecordOffsets)cProps.heapPageMaps[cProps.mapPageNo]).Offsets[cProps.mapRecordNo];
                        // The end of the record is the next record's start offset. For the last
                        // record recordEnd stays 0, so the count is not positive and no entries are
                        // read.
                        if (cProps.mapRecordNo + 1 < ((DescriptorEntry.Properties.RecordOffsets)cProps.heapPageMaps[cProps.mapPageNo]).Offsets.Count)
                        {
                            recordEnd = (int)((DescriptorEntry.Properties.RecordOffsets)cProps.heapPageMaps[cProps.mapPageNo]).Offsets[cProps.mapRecordNo + 1];
                        }

                        // Each property entry is 8 bytes. For example, offsets 0x20 and 0x60 give
                        // (0x60 - 0x20) / 8 = 8 entries.
                        entryCount = (recordEnd - recordStart) / 8;
                        // recordCount is overwritten with the entry count of this one record.
                        cProps.recordCount = entryCount;

                        // eProperties is replaced, so it holds only this record's entries.
                        cProps.eProperties = new System.Collections.ArrayList();
                        // When the fixed directory exists, a per-node trace file named from nodeId
                        // in hex is created, and only its header row is written here.
                        if (System.IO.Directory.Exists("c:\\Prinovex-Debug-Point-AddressBook"))
                        {
                            string p_strFileName = "C:\\Prinovex-Debug-Point-AddressBook\\temp_MapRecord" + cProps.nodeId.ToString("x") + ".csv";
                            System.IO.FileInfo p_objFileInfoTrace = new System.IO.FileInfo(p_strFileName);
                            p_objClassTrace = p_objFileInfoTrace.CreateText();
                            if (p_objClassTrace != null)
                            {
                                p_objClassTrace.WriteLine("index,itemType, refType, itemSize");
                            }
                        }

                        // itemClass is reset, so a record without property 0x1A yields 0.
                        itemClass = 0;
                        for (int entryIndex = 0; entryIndex < entryCount; entryIndex++)
                        {
                            recordStart = 0;
                            recordEnd = 0;

                            DescriptorEntry.Properties.PropertyEntry popt = new DescriptorEntry.Properties.PropertyEntry();
                            // IndexNo keeps the entry's position in the record; ReadFloatValue
                            // uses it to find the entry's value again at record start + IndexNo *
                            // 8.
                            popt.IndexNo = (short)(entryIndex & 0xffff);
                            // The entry layout is a 2-byte property id, a 2-byte property type and 4
                            // bytes of inline value or reference.
                            popt.wPropId = pageReader.ReadInt16();
                            popt.wPropType = pageReader.ReadInt16();
                            popt.refValue = pageReader.ReadInt32();
                            cProps.eProperties.Add(popt);
                            // Property 0x1A is the message class. If it appears more than once,
                            // the last one decides itemClass.
                            if (popt.wPropId == 0x1A)
                            {
                                ClassifyIPMFolders(ref itemClass, ref cProps, ref popt);
                            }
                        }
                        if (p_objClassTrace != null)
                        {
                            p_objClassTrace.Close();
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
                return true;
            }
            catch (System.Exception e)
            {
                // The trace file is also closed when parsing throws, and the failure is logged
                // with the page and record numbers.
                if (p_objClassTrace != null)
                {
                    p_objClassTrace.Close();
                }
                m_objLogFile.Fatal("readMappingRecord : Exception reading Map record(MapPageNo,MapRecordNo)=(" + cProps.mapPageNo + "," + cProps.mapRecordNo + "); Exception : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// This method maps the IPM message class of an item to its item class code.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClassifyIPMFolders(ref int itemClass, ref DescriptorEntry.Properties cProps, ref DescriptorEntry.Properties.PropertyEntry popt)
        {
            object obj = new object();
            // itemClass is cleared first, so any failure below leaves 0.
            itemClass = 0;
            try
            {
                // The class string comes from GetItemValue, so it depends on the entry's property
                // type being a string type.
                GetItemValue(ref cProps, ref popt, ref obj);
                // The match is exact and case-sensitive: "IPM.Note.Custom" falls to the default of
                // 0. A null value also goes to the default, and a byte array throws on the cast,
                // which is swallowed with itemClass still 0.
                switch ((String)obj)
                {
                    case "IPM.Contact":
                        itemClass = 1;
                        break;
                    case "IPM.Appointment":
                        itemClass = 2;
                        break;
                    case "IPM.DistList":
                        itemClass = 3;
                        break;
                    case "IPM.Note":
                        itemClass = 4;
                        break;
                    case "IPM.StickyNote":
                        itemClass = 5;
                        break;
                    case "IPM.Task":
                        itemClass = 6;
                        break;
                    case "IPM.MessageManager":
                        itemClass = 7;
                        break;
                    case "IPM.Microsoft.MigrationStatus":
                        itemClass = 8;
                        break;
                    case "IPM.RuleOrganizer":
                        itemClass = 9;
                        break;
                    case "IPM.Rule.Message":
                        itemClass = 10;
                        break;
                    case "IPM.ExtendedRule.Message":
                        itemClass = 11;
                        break;
                    case "IPM.Configuration.RssRule":
                        itemClass = 12;
                        break;
                    default:
                        itemClass = 0;
                        break;
                }
            }
            catch (System.Exception) {
            }
        }

        #endregion

        #region getItemValue

        /// <summary>
        /// This method gets the value of the passed property from the properties stream passed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetItemValue(ref DescriptorEntry.Properties cProps, ref DescriptorEntry.Properties.PropertyEntry pOption, ref object valueObject)
        {
            String sValue = String.Empty;
            // valueObject is cleared first, so a property type not listed below yields null.
            valueObject = null;

            try
            {
                // Types 0x02, 0x03 and 0x0A are stored inline, and the 4-byte refValue is returned
                // as decimal text; for example, -1 gives "-1".
                if (pOption.wPropType == 0x02)
                {
                    valueObject = pOption.refValue.ToString();
                }
                else if (pOption.wPropType == 0x03)
                {
                    valueObject = pOption.refValue.ToString();
                }
                else if (pOption.wPropType == 0x04)
                {
                    ReadFloatValue(ref cProps, ref pOption, ref sValue);
                    valueObject = sValue;
                }
                else if (pOption.wPropType == 0x05)
                {
                    ReadDoubleValue(ref cProps, ref pOption, ref sValue);
                    valueObject = sValue;
                }
                else if (pOption.wPropType == 0x06)
                {
                    ReadUInt64Value(ref cProps, ref pOption, ref sValue);
                    valueObject = sValue;
                }
                else if (pOption.wPropType == 0x07)
                {
                    ReadDateValue(ref cProps, ref pOption, ref sValue);
                    valueObject = sValue;
                }
                else if (pOption.wPropType == 0x0A)
                {
                    valueObject = pOption.refValue.ToString();
                }
                else if (pOption.wPropType == 0x0B)
                {
                    // Only bit 0 counts for type 0x0B, so a refValue of 0x101 gives "1" and 0x100
                    // gives "0".
                    if ((pOption.refValue & 1) == 1)
                        sValue = "1";
                    else
                        sValue = "0";
                    valueObject = sValue;
                }
                else if (pOption.wPropType == 0x14)
                {
                    ReadInt64Value(ref cProps, ref pOption, ref sValue);
                    valueObject = sValue;
                }
                else if (pOption.wPropType == 0x1E)
                {
                    ReadAnsiStringValue(ref cProps, ref pOption, ref sValue);
                    valueObject = sValue;
                }
                else if (pOption.wPropType == 0x1F)
                {
                    ReadUnicodeStringValue(ref cProps, ref pOption, ref sValue);
                    valueObject = sValue;
                }
                else if (pOption.wPropType == 0x40)
                {
                    ReadTimeValue(ref cProps, ref pOption, ref sValue);
                    valueObject = sValue;
                }
                else if (pOption.wPropType == 0x48)
                {
                    ReadGuidValue(ref cProps, ref pOption, ref sValue);
                    valueObject = sValue;
                }
                else if (pOption.wPropType == 0x102)
                {
                    // Type 0x102 is the only case that yields a byte array; every other handled
                    // type yields a string.
                    byte[] binaryValue = new byte[0];
                    ReadBinaryValue(ref cProps, ref pOption, ref binaryValue);
                    valueObject = binaryValue;
                }
            }
            catch (System.Exception e)
            {
                // On failure the value becomes String.Empty rather than null, and the log records
                // the page, offset and refValue.
                string sDebugInfo = "Page No = " + pOption.BlockIndex;
                sDebugInfo = sDebugInfo + ", Begin Offset = " + pOption.DataBeginOffset;
                sDebugInfo = sDebugInfo + ", RefValue = " + pOption.refValue.ToString("x");
                m_objLogFile.Fatal("getItemValue : Exception reading item value; param(" + sDebugInfo + "); Exception : " + e.Message);
                valueObject = String.Empty;
            }
        }
        /// <summary>
        /// Reads a float from the 4-byte value slot of the entry at IndexNo in the selected record,
        /// that is, at record start + IndexNo * 8 + 4. It returns "0" when the page, record or
        /// position is out of range.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ReadFloatValue(ref DescriptorEntry.Properties cProps, ref DescriptorEntry.Properties.PropertyEntry pOption, ref String sValue)
        {
            float temp_val_flt = 0;
            if (cProps.mapPageNo >= 0 && cProps.mapPageNo < cProps.heapPages.Count && cProps.mapPageNo < cProps.heapPageMaps.Count &&
                 cProps.mapRecordNo >= 0 && cProps.mapRecordNo < ((DescriptorEntry.Properties.RecordOffsets)cProps.heapPageMaps[cProps.mapPageNo]).Offsets.Count)
            {
                // dataBegin is the selected record's start offset within its page.
                int dataBegin = (int)((DescriptorEntry.Properties.RecordOffsets)cProps.heapPageMaps[cProps.mapPageNo]).Offsets[cProps.mapRecordNo];
                // For example, a record at 0x20 and IndexNo 3 put the entry at 0x38 and the float
                // at 0x3C. The strict test needs 0x38 + 8 < page length.
                if ((dataBegin + pOption.IndexNo * 8) >= 0 &&
                    (dataBegin + pOption.IndexNo * 8) + 8 < ((Byte[])cProps.heapPages[cProps.mapPageNo]).Length)
                {
                    temp_val_flt = BitConverter.ToSingle(((Byte[])cProps.heapPages[cProps.mapPageNo]),
                        dataBegin + pOption.IndexNo * 8 + 4);
                }
            }
            // float.ToString formats with the current culture, so the decimal separator depends on
            // the machine's settings.
            sValue = temp_val_flt.ToString();
        }


        /// <summary>
        /// Reads a double from page BlockIndex at DataBeginOffset, but only when ResolvePropertyLocation
        /// left bigValue null. Otherwise, or when the position is out of range, the result is "0".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadDoubleValue(ref DescriptorEntry.Properties cProps, ref DescriptorEntry.Properties.PropertyEntry pOption, ref String sValue)
        {
            double lvalue = 0;

            sValue = String.Empty;
            // The page index and offset checked below come from pOption after this call, so they
            // must be read only once it has run.
            ResolvePropertyLocation(ref cProps, ref pOption);
            // The strict bound means a double ending exactly at the page end is not read. For
            // example, a 16-byte page with offset 8 gives "0".
            if (pOption.bigValue == null && pOption.BlockIndex >= 0 && pOption.BlockIndex < cProps.heapPages.Count &&
                pOption.DataBeginOffset >= 0 && pOption.DataBeginOffset + 8 < ((byte[])cProps.heapPages[pOption.BlockIndex]).Length)
            {
                lvalue = System.BitConverter.ToDouble((byte[])cProps.heapPages[pOption.BlockIndex], (int)pOption.DataBeginOffset);
            }

            // double.ToString formats with the current culture.
            sValue = lvalue.ToString();
        }
        #endregion

        #endregion
    }
}
