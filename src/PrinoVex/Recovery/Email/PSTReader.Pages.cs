/*
 * Parses the paged storage of a recovered mail file: it works out how each block is encoded,
 * decodes page bytes, and checks heap pages and descriptor leaf pages against structural rules.
 * Most methods read through the shared fsBuff stream and brBuff reader and seek them themselves,
 * so a call leaves the file position somewhere new and callers should not rely on it afterwards.
 * getEncryptionType picks the type code that decryptNodePage and readArrayBlock accept. Decoded
 * pages are appended to a Properties object's heapPages, and readPageMetaData later parses them by
 * index. The validate methods prune candidate offset lists in place and fill _dicNodeNBT, while
 * readArrayBlock resolves child ids through _dicNodeBBT; failures are logged and reported as false
 * rather than thrown.
 */
using System;
using System.IO;
using System.Resources;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

using log4net;
using PrinoVex.Email;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader
    {
        #region Functions
        /// <summary>
        /// Parses heap page p_Index of p_Properties.heapPages by checking the header and allocation
        /// table. For a page whose second word is 0xBCEC it also records the heap fields and reads
        /// the root header that hNID points to. The parsed offset table is appended to
        /// heapPageMaps. A bounds or shape failure returns false, but a 0xBCEC page whose root
        /// header then fails may already have set HeapSig, TableClientSig, hNID and the header
        /// fields.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool readPageMetaData(int p_Index, ref DescriptorEntry.Properties p_Properties)
        {
            int HeapSig, TableClientSig, intLastOffset = 0, intOffset, intHid, intBlockIndex = 0, intHeapIndex = 0;
            byte[] arr;
            Stream p_PageStream;
            BinaryReader p_PageReader;
            try
            {
                if (p_Index < 0 || p_Index >= p_Properties.heapPages.Count)
                {
                    return false;
                }
                // A null slot makes the MemoryStream constructor throw ArgumentNullException,
                // which the catch turns into a logged false.
                arr = (byte[])p_Properties.heapPages[p_Index];
                p_PageStream = new MemoryStream(arr);
                p_PageReader = new BinaryReader(p_PageStream);
                // Eight bytes is the least that holds the two header words and the Int32 read at
                // offset 4.
                if (arr != null && arr.Length < 8)
                {
                    return false;
                }
                DescriptorEntry.Properties.RecordOffsets pageinfoHeapPage = new DescriptorEntry.Properties.RecordOffsets();

                p_PageStream.Seek(0, SeekOrigin.Begin);
                p_PageReader.ReadByte();
                p_PageReader.ReadByte();

                // Header as read: the UInt16 at 0 is the table offset ibData (also kept as
                // HeapSig), the UInt16 at 2 is TableClientSig, and the Int32 at 4 is the heap id.
                p_PageStream.Seek(0, SeekOrigin.Begin);
                // Casting to short turns values of 0x8000 and up negative, so they fail the range
                // test below.
                pageinfoHeapPage.ibData = (short)(p_PageReader.ReadUInt16() & 0xffff);
                HeapSig = pageinfoHeapPage.ibData;
                TableClientSig = p_PageReader.ReadUInt16() & 0xffff;
                intHid = p_PageReader.ReadInt32();


                // ibData must leave room for the two-byte count read there; with a 100-byte page,
                // ibData can be at most 96.
                if (pageinfoHeapPage.ibData >= 0 && pageinfoHeapPage.ibData < arr.Length - 1 - 2)
                {
                    p_PageStream.Seek(pageinfoHeapPage.ibData, SeekOrigin.Begin);
                    pageinfoHeapPage.cAlloc = (short)(p_PageReader.ReadInt16() & 0xffff);
                }
                else
                {
                    // Heap page is invalid
                    return false;
                } 

                // Parse Heap Header.

                pageinfoHeapPage.Offsets = new ArrayList();
                // The table's offset words start four bytes after ibData; Offsets holds 0 at index
                // 0, and the words read next fill indexes 1 onward.
                if (pageinfoHeapPage.ibData + 4 < arr.Length)
                {
                    p_PageStream.Seek((pageinfoHeapPage.ibData + 4), SeekOrigin.Begin);
                    pageinfoHeapPage.Offsets.Add(0);
                }
                else
                {
                    return false;
                }

                // Reads cAlloc + 1 words (intCheck runs from 1 to cAlloc + 1) and stops early at
                // the end of the page. The first word is always kept, because the && chain binds
                // before || intCheck == 1. Each later word is kept only if it is positive, no
                // larger than ibData and not below the previous kept word.
                for (int intCheck = 1; intCheck < (pageinfoHeapPage.cAlloc + 2) && p_PageStream.Position + 2 <= p_PageStream.Length; intCheck++)
                {
                    intOffset = p_PageReader.ReadInt16() & 0xffff;
                    if (intCheck == 1)
                    {
                        intLastOffset = intOffset;
                    }
                    if (intOffset > 0 && intOffset <= pageinfoHeapPage.ibData && intLastOffset <= intOffset || intCheck == 1)
                    {
                        intLastOffset = intOffset;
                        pageinfoHeapPage.Offsets.Add(intOffset);
                    }
                }
                // Any rejected word leaves the list short. Example: ibData 0x100 and cAlloc 3 give
                // four reads, and Offsets must reach five entries: 0 plus four non-decreasing
                // offsets.
                if (pageinfoHeapPage.Offsets.Count != pageinfoHeapPage.cAlloc + 2)
                {
                    return false;
                }
                // The last kept offset must equal ibData or ibData - 1; with ibData 0x100 it must
                // be 0x100 or 0xFF.
                if (pageinfoHeapPage.ibData != (int)pageinfoHeapPage.Offsets[pageinfoHeapPage.Offsets.Count - 1] && pageinfoHeapPage.ibData != ((int)pageinfoHeapPage.Offsets[pageinfoHeapPage.Offsets.Count - 1] + 1))
                {
                    return false;
                }
                // See if the heap is ready for extraction.
                if (TableClientSig == 0xBCEC)
                {
                    // Only pages with TableClientSig 0xBCEC copy header fields into p_Properties;
                    // other pages stop after the table checks and are still added to heapPageMaps.
                    p_Properties.HeapSig = HeapSig;
                    p_Properties.TableClientSig = TableClientSig;
                    p_Properties.hNID = intHid;

                    // Normal Contact's BC Header.
                    GetvaluesFromRef(p_Properties.hNID, ref intBlockIndex, ref intHeapIndex);
                    // GetvaluesFromRef fills intBlockIndex and intHeapIndex from hNID. The block
                    // index is only range-checked against heapPages, while the header itself is
                    // always read from this page at Offsets[intHeapIndex].
                    if (intBlockIndex >= 0 && intBlockIndex < p_Properties.heapPages.Count && intHeapIndex >= 0 && intHeapIndex < pageinfoHeapPage.Offsets.Count)
                    {
                        // The root header is eight bytes: four single bytes, then the Int32
                        // dwHidRoot.
                        p_PageStream.Position = (int)pageinfoHeapPage.Offsets[intHeapIndex];
                        p_Properties.objNormalBCHeader.dwSig = p_PageReader.ReadByte();
                        p_Properties.objNormalBCHeader.cIndexSize = p_PageReader.ReadByte();
                        p_Properties.objNormalBCHeader.bIndexLevel = p_PageReader.ReadByte();
                        p_Properties.objNormalBCHeader.bFiller = p_PageReader.ReadByte();
                        p_Properties.objNormalBCHeader.dwHidRoot = p_PageReader.ReadInt32();
                    }

                    // The Contact's Normal BC header must exist.
                    if (p_Properties.objNormalBCHeader.dwSig != 0xB5)
                    {
                        return false;
                    }
                    // dwHidRoot is split the same way, and its two parts are stored as mapPageNo
                    // and mapRecordNo.
                    GetvaluesFromRef(p_Properties.objNormalBCHeader.dwHidRoot, ref intBlockIndex, ref intHeapIndex);
                    p_Properties.mapPageNo = intBlockIndex;
                    p_Properties.mapRecordNo = intHeapIndex;
                }
                // The page info is added only on success. heapPageMaps therefore holds
                // entries only for pages that parsed.
                p_Properties.heapPageMaps.Add(pageinfoHeapPage);
                return true;
            }

            catch (Exception p_Exception)
            {
                // Logs the page index together with the Properties FileOffset so a failing page
                // can be traced to its place in the file.
                m_objLogFile.Fatal("readPageMetaData : Exception reading page Metadata(PageIndex,Contact'sFileOffset)=(" + p_Index.ToString() + "," + p_Properties.FileOffset.ToString() + "); Exception : " + p_Exception.Message);
                return false;
            }
        }


        /// <summary>
        /// Reads p_Node.DataSize bytes at p_Node.DataBlockOffset and decodes them by type: 0 is
        /// read raw, 1 uses table substitution, and 2 uses position-keyed decoding. The result is
        /// appended to p_sData.heapPages, where readPageMetaData indexes it. Types 3 and 4 from
        /// getEncryptionType, or any other value, return false and add nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool decryptNodePage(int p_intEncryptionType, FileOffsetEntry p_Node, ref DescriptorEntry.Properties p_sData)
        {
            byte[] byheader = null;
            Stream p_PageStream = null;
            BinaryReader p_PageReader = null;
            // decrypt page if need be and get page meta data.
            try
            {
                // The seek happens before the type check, so even a rejected type moves fsBuff.
                fsBuff.Seek(p_Node.DataBlockOffset, SeekOrigin.Begin);

                if (p_intEncryptionType != 0 && p_intEncryptionType != 1 && p_intEncryptionType != 2)
                {
                    return false;
                }

                if (p_intEncryptionType == 0)
                {
                    // A short read near the end of the file is stored as an empty page rather than
                    // skipped, so the node still takes a heapPages slot; readPageMetaData later
                    // rejects it for being under eight bytes.
                    byheader = brBuff.ReadBytes(p_Node.DataSize);
                    if (byheader == null || byheader.Length != p_Node.DataSize)
                    {
                        byheader = new byte[0];
                    }
                    p_sData.heapPages.Add(byheader);
                }
                else if (p_intEncryptionType == 1)
                {
                    // The decoders read from brBuff's current position, which is why the seek
                    // comes first. They refuse sizes outside 1 to 8176, and in that case nothing
                    // is appended.
                    if (!compressibleDecryption(p_Node.DataSize, out byheader, out p_PageStream, out p_PageReader))
                    {
                        return false;
                    }
                    if (byheader == null || byheader.Length != p_Node.DataSize)
                    {
                        byheader = new byte[0];
                    }
                    p_sData.heapPages.Add(byheader);
                }
                else if (p_intEncryptionType == 2)
                {
                    if (!strongDecryption(p_Node.DataSize, out byheader, out p_PageStream, out p_PageReader))
                    {
                        return false;
                    }
                    if (byheader == null || byheader.Length != p_Node.DataSize)
                    {
                        byheader = new byte[0];
                    }
                    p_sData.heapPages.Add(byheader);
                }
                return true;
            }
            catch (Exception p_Exception)
            {
                m_objLogFile.Fatal("decryptNodePage : Exception reading page and decrypting it(offset)=" + p_Node.DataBlockOffset.ToString() + "; Exception : " + p_Exception.Message);
                return false;
            }
        }




        /// <summary>
        /// Reads a block that lists child block ids, resolves each id through _dicNodeBBT, decodes
        /// every child with the returning decryptNodePage overload and joins their bytes into
        /// p_BlockData. All ids are read before any child is decoded, because decoding seeks fsBuff
        /// away from the id list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool readArrayBlock(int p_intEncryptionType, FileOffsetEntry p_Node, ref DescriptorEntry.Properties p_sData, ref byte[] p_BlockData)
        {
            FileOffsetEntry objChildNode;
            ArrayList blockNodeOffsets = null;

            int intHdrVersion = 0, intTotalEntries = 0, intCurrentEntryIndex = 0, intIndex = 0;

            long lBlockId = 0;
            // decrypt page if need be and get page meta data.

            try
            {
                // Header as read: an Int16 version, a UInt16 entry count, then an Int32; the
                // eight-byte ids follow directly after.
                fsBuff.Seek(p_Node.DataBlockOffset, SeekOrigin.Begin);

                // xBlock,Block Signiture,CRC,BID ignored
                intHdrVersion = brBuff.ReadInt16();
                intTotalEntries = brBuff.ReadInt16() & 0xffff;
                intCurrentEntryIndex = brBuff.ReadInt32();

                // blockList is replaced by an empty list, and nothing in this method adds to it.
                p_sData.blockList = new ArrayList();

                if (blockNodeOffsets == null)
                {
                    blockNodeOffsets = new ArrayList();
                }

                intIndex = 0;

                // Each entry is an 8-byte id looked up in the index dictionary.
                for (; intIndex < intTotalEntries && fsBuff.Position + 8 <= fsBuff.Length; intIndex++)
                {
                    lBlockId = 0;
                    objChildNode = new FileOffsetEntry();
                    lBlockId = brBuff.ReadInt64();

                    // An id of 0 or less, or an id missing from the dictionary, ends the scan; the
                    // count check below then rejects the block.
                    if (lBlockId > 0 &&
                        _dicNodeBBT.TryGetValue(lBlockId, out objChildNode))
                    {
                        blockNodeOffsets.Add(objChildNode);
                    }
                    else
                    {
                        break;
                    }
                }

                // Example: a header count of 3 with the second id missing leaves one entry, so the
                // method returns false before decoding anything.
                if (blockNodeOffsets != null && blockNodeOffsets.Count != intTotalEntries)
                {
                    return false;
                }
                if (p_intEncryptionType != 1 && p_intEncryptionType != 2 && p_intEncryptionType != 0)
                {
                    return false;
                }

                if (intTotalEntries == blockNodeOffsets.Count)
                {
                    ArrayList byArrayList = new ArrayList();
                    int iTotal = 0;
                    byte[] byData = new byte[0];

                    // A child that fails to decode is dropped without error, so p_BlockData can be
                    // shorter than the children's total size; a child with a short read adds an
                    // empty array.
                    foreach (FileOffsetEntry n in blockNodeOffsets)
                    {
                        if (decryptNodePage(p_intEncryptionType, n, ref p_sData, ref byData))
                        {
                            byArrayList.Add(byData);
                            iTotal += byData.Length;
                        }
                    }
                    // Sizes are summed first so p_BlockData is allocated once. Three children of
                    // 8176, 8176 and 100 bytes give 16452 bytes, copied back to back in list
                    // order. A header count of 0 gives an empty array and true.
                    p_BlockData = new byte[iTotal];
                    int iIndex = 0;
                    for (int i = 0; i < byArrayList.Count; i++)
                    {
                        Array.Copy((byte[])byArrayList[i], 0, p_BlockData, iIndex, ((byte[])byArrayList[i]).Length);
                        iIndex += ((byte[])byArrayList[i]).Length;
                    }
                    return true;
                }
            }
            catch (Exception p_Exception)
            {
                m_objLogFile.Fatal("readArrayBlock : Exception recovering Array bloack(offset)=" + p_Node.DataBlockOffset.ToString() + "; Exception : " + p_Exception.Message);
                return false;
            }
            return false;
        }


        /// <summary>
        /// Does the same read and decode as the overload above but hands the bytes back in p_Data
        /// instead of appending them; p_sData is not used. p_Data is null when false is returned,
        /// and it is an empty array when the read came up short.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool decryptNodePage(int p_intEncryptionType, FileOffsetEntry p_Node, ref DescriptorEntry.Properties p_sData, ref byte[] p_Data)
        {
            Stream p_PageStream = null;
            BinaryReader p_PageReader = null;
            p_Data = null;
            // decrypt page if need be and get page meta data.
            try
            {
                fsBuff.Seek(p_Node.DataBlockOffset, SeekOrigin.Begin);

                if (p_intEncryptionType != 0 && p_intEncryptionType != 1 && p_intEncryptionType != 2)
                {
                    return false;
                }

                if (p_intEncryptionType == 0)
                {
                    p_Data = brBuff.ReadBytes(p_Node.DataSize);
                    if (p_Data == null || p_Data.Length != p_Node.DataSize)
                    {
                        p_Data = new byte[0];
                    }
                }
                else if (p_intEncryptionType == 1)
                {
                    if (!compressibleDecryption(p_Node.DataSize, out p_Data, out p_PageStream, out p_PageReader))
                    {
                        return false;
                    }
                    if (p_Data == null || p_Data.Length != p_Node.DataSize)
                    {
                        p_Data = new byte[0];
                    }
                }
                else if (p_intEncryptionType == 2)
                {
                    if (!strongDecryption(p_Node.DataSize, out p_Data, out p_PageStream, out p_PageReader))
                    {
                        return false;
                    }
                    if (p_Data == null || p_Data.Length != p_Node.DataSize)
                    {
                        p_Data = new byte[0];
                    }
                }
                return true;
            }
            catch (Exception p_Exception)
            {
                m_objLogFile.Fatal("decryptNodePage : Exception reading page and decrypting it(offset)=" + p_Node.DataBlockOffset.ToString() + "; Exception : " + p_Exception.Message);
                return false;
            }
        }



        /// <summary>
        /// Works out the block type at p_Node.DataBlockOffset from its first eight bytes: the first
        /// UInt16, the second UInt16 and then an Int32. It returns true whenever those bytes could
        /// be read and false only if reading threw, for example at the end of the file.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool getEncryptionType(ref int p_intEncryptionType, ref FileOffsetEntry p_Node)
        {
            int intFirstWord, intTotalSize, intSecondWord;
            try
            {
                fsBuff.Seek(p_Node.DataBlockOffset, SeekOrigin.Begin);

                // These two byte reads are thrown away; the seek below rewinds to the start of the
                // block.
                brBuff.ReadByte();
                brBuff.ReadByte();

                fsBuff.Seek(p_Node.DataBlockOffset, SeekOrigin.Begin);

                intFirstWord = brBuff.ReadUInt16() & 0xffff;
                intSecondWord = brBuff.ReadUInt16() & 0xffff;
                intTotalSize = brBuff.ReadInt32();

                // Type 3 is tested first and needs all four conditions, for example first word
                // 0x101, second word 0x10 and Int32 0x4000. Its second-word range stays below
                // 0x3FD, so it never overlaps the three values tested next. Types 3 and 4 fall
                // outside the 0 to 2 range that decryptNodePage and readArrayBlock accept.
                if (intFirstWord == 0x101 && intTotalSize > 0x1ff0 && intTotalSize < 0x7F6030 && intSecondWord > 0 && intSecondWord < 0x3fd)
                {
                    p_intEncryptionType = 3;
                }
                else if (intSecondWord == 0xbcec)
                {
                    p_intEncryptionType = 0; // normal
                }
                else if (intSecondWord == 0x93FF)
                {
                    p_intEncryptionType = 1; // compressible decryption
                }
                else if (intSecondWord == 0xFFFF)
                {
                    p_intEncryptionType = 2; // strong decryption.
                }
                else
                {
                    p_intEncryptionType = 4;
                }
                return true;
            }
            catch (Exception p_Exception)
            {
                m_objLogFile.Fatal("getEncryptionType : Exception reading encryption type; Exception : " + p_Exception.Message);
                return false;
            }
        }

        #region Debug
        /// <summary>
        /// Dumps _dicNodeBBT and _dicNodeNBT as two CSV files, but only when a fixed debug folder
        /// exists. Each dictionary entry produces a line with just its key, a row with its own
        /// fields, then one row per BlockedNodes entry under the same key. Each file has its own
        /// try, so a failure on the first does not stop the second, and exceptions are swallowed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void writeDebugNodeLists()
        {
            if (Directory.Exists(@"c:\Prinovex-Debug-Point-AddressBook"))
            {
                try
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Unique Index Nodes.csv");
                    System.IO.StreamWriter sw = fi.CreateText();
                    sw.WriteLine("btree_Index_leaf_node");
                    sw.WriteLine("Unique Node No,offset,size");
                    foreach (KeyValuePair<long, FileOffsetEntry> k in _dicNodeBBT)
                    {
                        sw.WriteLine("{0}", k.Key);
                        sw.WriteLine("{0},{1},{2}", k.Key, k.Value.DataBlockOffset, k.Value.DataSize);
                        if (k.Value.BlockedNodes != null)
                        {
                            foreach (FileOffsetEntry n in k.Value.BlockedNodes)
                            {
                                sw.WriteLine("{0},{1},{2}", k.Key, n.DataBlockOffset, n.DataSize);

                            }
                        }
                    }
                    sw.Close();
                }
                catch (Exception)
                {
                }
                try
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Unique desc Nodes.csv");
                    System.IO.StreamWriter sw = fi.CreateText();
                    sw.WriteLine("btree_desc_leaf_node");
                    sw.WriteLine("Unique Node No,desc_id,list_id,parent_id");
                    foreach (KeyValuePair<long, DescriptorNode> k in _dicNodeNBT)
                    {
                        sw.WriteLine("{0}", k.Key);
                        sw.WriteLine("{0},{1},{2},{3}", k.Key, k.Value.DescID, k.Value.ListID, k.Value.ParentID);
                        if (k.Value.BlockedNodes != null)
                        {
                            foreach (DescriptorNode n in k.Value.BlockedNodes)
                            {
                                sw.WriteLine("{0},{1},{2},{3}", k.Key, n.DescID, n.ListID, n.ParentID);
                            }
                        }
                    }
                    sw.Close();
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns true without checking anything.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool isReaderValid()
        {
            return true;
        }

        /// <summary>
        /// decrypt page given page and size.
        /// </summary>
        /// <param name="np_intPageSize"></param>
        /// <param name="obArray"></param>
        /// <param name="p_objStream"></param>
        /// <param name="p_objReader"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool compressibleDecryption(int np_intPageSize, out byte[] obArray, out Stream p_objStream, out BinaryReader p_objReader)
        {
            // Reads np_intPageSize bytes from brBuff's current position, so the caller must seek
            // first, and maps every byte through baTable3. Sizes outside 1 to 8176 return false
            // with every output null. If fewer bytes remain in the file, ReadBytes returns a
            // shorter array; indexing past its end throws, and the catch returns false. The
            // returned stream and reader wrap the decoded array itself, starting at position 0.
            try
            {
                if (np_intPageSize > 0 && np_intPageSize <= 8176)
                {
                    obArray = brBuff.ReadBytes(np_intPageSize);
                }
                else
                {
                    obArray = null;
                    p_objStream = null;
                    p_objReader = null;
                    return false;
                }
                for (int intIndex = 0; intIndex < np_intPageSize; intIndex += 512)
                {
                    for (int ii = 0; ii < 512 && intIndex + ii < np_intPageSize; ii++)
                    {
                        // Each byte is replaced independently through one table, and the 512-byte
                        // outer step only splits the walk into chunks.
                        obArray[intIndex + ii] = baTable3[obArray[intIndex + ii]];
                    }
                }
                p_objStream = new MemoryStream(obArray);
                p_objReader = new BinaryReader(p_objStream);
                return true;
            }
            catch (Exception p_Exception)
            {
                m_objLogFile.Fatal("compressibleDecryption : Exception decrypting compressible decrypion; Exception : " + p_Exception.Message);
                obArray = null;
                p_objStream = null;
                p_objReader = null;
                return false;
            }
        }

        /// <summary>
        /// decrypt page given page and size.
        /// </summary>
        /// <param name="np_intPageSize"></param>
        /// <param name="obArray"></param>
        /// <param name="p_objStream"></param>
        /// <param name="p_objReader"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool strongDecryption(int np_intPageSize, out byte[] obArray, out Stream p_objStream, out BinaryReader p_objReader)
        {
            // Reads np_intPageSize bytes from the current position and decodes each byte with a
            // key equal to its index in the page. Each byte passes through baTable1, baTable2 and
            // baTable3, with the key's bytes added and subtracted around the lookups. Size limits,
            // short-read handling and outputs are the same as in compressibleDecryption.
            try
            {
                int intIndex = 0;
                UInt16 wKey = 0;
                byte bKeyHigh = 0, bKeyLow = 0, bToDecrypt = 0;

                wKey = 0;
                // The 8176 cap keeps wKey at most 8175 (0x1FEF), so it never wraps and bKeyHigh
                // stays between 0 and 0x1F.
                if (np_intPageSize > 0 && np_intPageSize <= 8176)
                {
                    obArray = brBuff.ReadBytes(np_intPageSize);
                }
                else
                {
                    obArray = null;
                    p_objStream = null;
                    p_objReader = null;
                    return false;
                }
                for (intIndex = 0; intIndex < np_intPageSize; intIndex++)
                {
                    // The key is the byte's position in the page: low byte and high byte are split
                    // out. At index 300 (0x012C) the low key byte is 0x2C and the high key byte is
                    // 0x01.
                    bKeyLow = (byte)(wKey & 0x00FF);
                    bKeyHigh = (byte)((wKey & 0xFF00) >> 8);

                    bToDecrypt = obArray[intIndex];

                    // Byte += and -= wrap modulo 256 in C#'s default unchecked context, so 0xF0
                    // plus 0x20 becomes 0x10 before the lookup.
                    bToDecrypt += bKeyLow;
                    bToDecrypt = baTable1[bToDecrypt];

                    bToDecrypt += bKeyHigh;
                    bToDecrypt = baTable2[bToDecrypt];

                    // The subtractions take the key bytes back off in reverse order: high byte
                    // first, then low byte.
                    bToDecrypt -= bKeyHigh;
                    bToDecrypt = baTable3[bToDecrypt];

                    bToDecrypt -= bKeyLow;
                    obArray[intIndex] = bToDecrypt;


                    wKey++;
                }
                p_objStream = new MemoryStream(obArray);
                p_objReader = new BinaryReader(p_objStream);
                return true;
            }
            catch (Exception p_Exception)
            {
                m_objLogFile.Fatal("strongDecryption : Exception decrypting Strong decrypion; Exception : " + p_Exception.Message);
                obArray = null;
                p_objStream = null;
                p_objReader = null;
                return false;
            }
        }




        /// <summary>
        /// Prunes compressibleHeapMarkers, a list of file offsets stored as boxed longs. It keeps
        /// candidates whose decoded window looks like a heap header followed by an allocation
        /// table. It returns false only if something outside the per-marker try throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool validateCompressibleBC()
        {
            // check the structures and heap information to validate the marker
            // we just need a preliminary pass.
            int userRootHid = 0, tableOffset = 0, allocCount = 0, tableWord = 0, tableSize = 0, start = 0, checkWordOffset = 0;
            int intActualBlockCount = 0, afterCount = 0;
            bool outOfRange = false;
            byte[] byarray = null;
            Stream objStreamData = null;
            BinaryReader objBinaryDataReader = null;
            long pktSize;
            try
            {
                // The count is taken before pruning so the log can report how many markers were
                // rejected.
                intActualBlockCount = compressibleHeapMarkers.Count;
                start = compressibleHeapMarkers.Count - 1;
                // The walk goes backwards so RemoveAt never shifts entries not yet visited.
                for (int intCheck = start; intCheck >= 0; intCheck--)
                {

                    try
                    {
                        // A marker needs two bytes before it, because the window is read from
                        // marker - 2.
                        if ((long)compressibleHeapMarkers[intCheck] - 2 < 0)
                        {
                            compressibleHeapMarkers.RemoveAt(intCheck);
                            continue;
                        }

                        byarray = null;
                        objStreamData = null;
                        objBinaryDataReader = null;

                        fsBuff.Position = (long)compressibleHeapMarkers[intCheck] - 2;
                        // The size is measured from the marker, not from the read start two bytes
                        // earlier. A marker 100 bytes before the end of the file gives pktSize
                        // 100, and a marker at or past the end gives 0 or less, which
                        // compressibleDecryption refuses.
                        pktSize = (((long)compressibleHeapMarkers[intCheck] + 8176) > fsBuff.Length) ? (fsBuff.Length - (long)compressibleHeapMarkers[intCheck]) : 8176;
                        if (!compressibleDecryption((int)pktSize, out byarray, out objStreamData, out objBinaryDataReader))
                        {
                            // A refused decode skips the marker but leaves it in the list.
                            continue;
                        }
                        tableOffset = 0;
                        allocCount = 0;
                        tableWord = 0;
                        tableSize = 0;
                        checkWordOffset = 0;
                        objStreamData.Position = 0;
                        // Window layout checked: the Int16 at 0 is the table offset, the Int16 at
                        // that offset is the allocation count, and the table holds count + 2
                        // words.
                        tableOffset = objBinaryDataReader.ReadInt16();
                        if (tableOffset < 0 || tableOffset > pktSize)
                        {
                            compressibleHeapMarkers.RemoveAt(intCheck);
                            continue;
                        }
                        objStreamData.Position = tableOffset;
                        allocCount = objBinaryDataReader.ReadInt16();
                        // Example: tableOffset 0x200 and a stored count of 3 give allocCount 5,
                        // tableSize 10 and checkWordOffset 0x20A, where the word must equal 0x1FF.
                        allocCount = allocCount + 0x2;
                        tableSize = allocCount * 0x2;
                        checkWordOffset = tableOffset + tableSize;
                        // Here, and in the root-id checks below, a failure moves on without
                        // RemoveAt, so those markers stay in the list.
                        if (checkWordOffset < 0 || checkWordOffset > pktSize)
                        {
                            continue;
                        }
                        objStreamData.Position = checkWordOffset;
                        tableWord = objBinaryDataReader.ReadInt16();
                        if ((tableOffset - 1) != tableWord)
                        {
                            compressibleHeapMarkers.RemoveAt(intCheck);
                            continue;
                        }
                        objStreamData.Position = 4;
                        // The Int32 at offset 4 must have its low four bits clear, and the value
                        // shifted right by four must not exceed tableSize; 0x60 passes as 6 when
                        // tableSize is 10.
                        userRootHid = objBinaryDataReader.ReadInt32();
                        if ((userRootHid & 0xf) == 0)
                        {
                            userRootHid >>= 4;
                            if (userRootHid <= tableSize)
                            {
                                // header.
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            continue;
                        }
                        // Each of the allocCount words starting at tableOffset + 2 must lie
                        // between 0 and tableOffset. The last word read is the check word itself,
                        // which passes as tableOffset - 1.
                        objStreamData.Position = tableOffset + 2;
                        outOfRange = false;
                        for (int i = 0; i < allocCount; i++)
                        {
                            tableWord = objBinaryDataReader.ReadInt16();
                            if (tableWord < 0 || tableWord > tableOffset)
                            {
                                outOfRange = true;
                                break;
                            }
                        }
                        if (outOfRange)
                        {
                            compressibleHeapMarkers.RemoveAt(intCheck);
                            continue;
                        }
                    }
                    catch (Exception)
                    {
                        // Any read past the end of the window, such as a table that runs off a
                        // short window, removes the marker.
                        compressibleHeapMarkers.RemoveAt(intCheck);
                    }
                }
                afterCount = compressibleHeapMarkers.Count;
                m_objLogFile.Info("validateCompressibleBC : Compressible BC markers verified successfully; Initial Count = " + intActualBlockCount.ToString() + " Final Count = " + afterCount.ToString() + " Rejected Node = " + (intActualBlockCount - afterCount).ToString());
            }
            catch (Exception p_Exception)
            {
                m_objLogFile.Fatal("validateCompressibleBC : Exception validating compressible BC marker object; Exception : " + p_Exception.Message);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Applies the same heap-header test to heapMarkers, but on raw bytes that are not decoded.
        /// It differs from the compressible pass in three ways: the table offset must leave eight
        /// bytes below pktSize, the check word may equal tableOffset or tableOffset - 1, and every
        /// failed test removes the marker.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool validateNormalBC()
        {
            // check the structures and heap information to validate the marker
            // we just need a preliminary pass.
            int userRootHid = 0, tableOffset = 0, allocCount = 0, tableWord = 0, tableSize = 0, start = 0, checkWordOffset = 0;
            int intActualBlockCount, afterCount = 0;
            bool outOfRange = false;
            byte[] byarray = null;
            Stream objStreamData = null;
            BinaryReader objBinaryDataReader = null;
            long pktSize;
            try
            {
                intActualBlockCount = heapMarkers.Count;
                start = heapMarkers.Count - 1;
                // Same backward walk as the compressible pass.
                for (int intCheck = start; intCheck >= 0; intCheck--)
                {
                    try
                    {
                        if ((long)heapMarkers[intCheck] - 2 < 0)
                        {
                            heapMarkers.RemoveAt(intCheck);
                            continue;
                        }

                        byarray = null;
                        objStreamData = null;
                        objBinaryDataReader = null;

                        fsBuff.Position = (long)heapMarkers[intCheck] - 2;
                        // pktSize 0 yields an empty array whose first read throws, and a negative
                        // size makes ReadBytes throw; both end in the catch, which removes the
                        // marker.
                        pktSize = (((long)heapMarkers[intCheck] + 8176) > fsBuff.Length) ? (fsBuff.Length - (long)heapMarkers[intCheck]) : 8176;
                        byarray = brBuff.ReadBytes((int)pktSize);
                        if (byarray.Length != pktSize)
                        {
                            heapMarkers.RemoveAt(intCheck);
                            continue;
                        }
                        objStreamData = new MemoryStream(byarray);
                        if (objStreamData == null)
                        {
                            heapMarkers.RemoveAt(intCheck);
                            continue;
                        }
                        objBinaryDataReader = new BinaryReader(objStreamData);
                        if (objBinaryDataReader == null)
                        {
                            heapMarkers.RemoveAt(intCheck);
                            continue;
                        }

                        tableOffset = 0;
                        allocCount = 0;
                        tableWord = 0;
                        tableSize = 0;
                        checkWordOffset = 0;

                        objStreamData.Position = 0;
                        tableOffset = objBinaryDataReader.ReadInt16();
                        // With a full window of 8176 bytes, the table offset may be at most 8168.
                        if (tableOffset < 0 || tableOffset > (pktSize - 2 - 6))
                        {
                            heapMarkers.RemoveAt(intCheck);
                            continue;
                        }
                        objStreamData.Position = tableOffset;
                        allocCount = objBinaryDataReader.ReadInt16();
                        allocCount = allocCount + 0x2;
                        tableSize = allocCount * 0x2;
                        checkWordOffset = tableOffset + tableSize;
                        if (checkWordOffset < 0 || checkWordOffset > pktSize)
                        {
                            heapMarkers.RemoveAt(intCheck);
                            continue;
                        }
                        objStreamData.Position = checkWordOffset;
                        tableWord = objBinaryDataReader.ReadInt16();
                        // With tableOffset 0x200, a check word of either 0x200 or 0x1FF passes.
                        if ((tableOffset - 1) != tableWord && tableOffset != tableWord)
                        {
                            heapMarkers.RemoveAt(intCheck);
                            continue;
                        }
                        objStreamData.Position = 4;
                        userRootHid = objBinaryDataReader.ReadInt32();
                        if ((userRootHid & 0xf) == 0)
                        {
                            userRootHid >>= 4;
                            if (userRootHid <= tableSize)
                            {
                                // header.
                            }
                            else
                            {
                                heapMarkers.RemoveAt(intCheck);
                                continue;
                            }
                        }
                        else
                        {
                            heapMarkers.RemoveAt(intCheck);
                            continue;
                        }
                        objStreamData.Position = tableOffset + 2;
                        outOfRange = false;
                        for (int i = 0; i < allocCount; i++)
                        {
                            tableWord = objBinaryDataReader.ReadInt16();
                            if (tableWord < 0 || tableWord > tableOffset)
                            {
                                outOfRange = true;
                                break;
                            }
                        }
                        if (outOfRange)
                        {
                            heapMarkers.RemoveAt(intCheck);
                            continue;
                        }
                    }
                    catch (Exception)
                    {
                        heapMarkers.RemoveAt(intCheck);
                    }
                }
                afterCount = heapMarkers.Count;
                m_objLogFile.Info("validateNormalBC : Normal BC markers verified successfully; Initial Count = " + intActualBlockCount.ToString() + " Final Count = " + afterCount.ToString() + " Rejected Node = " + (intActualBlockCount - afterCount).ToString());
            }
            catch (Exception p_Exception)
            {
                m_objLogFile.Fatal("validateNormalBC : Exception validating  Normal BC marker object; Exception : " + p_Exception.Message);
                return false;
            }
            return true;
        }




        /// <summary>
        /// Reads up to intItemCount descriptor entries of 32 bytes each from p_objReader's current
        /// position into p_DictionaryList, keyed by each entry's Key. The first entry seen for a
        /// key becomes the dictionary value. Later entries with that key are appended to its
        /// BlockedNodes unless one already there has the same DescID, ListID and ParentID. A null
        /// argument or a count outside 0 to 20 is logged and returns false before any read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool readDescLeafNode(ref Dictionary<long, DescriptorNode> p_DictionaryList, BlockLeafNodeBTHPageProperty p_BlockLeafNodeBTHPageProperty, BinaryReader p_objReader, FileStream p_objStream)
        {
            if (p_DictionaryList == null || p_objReader == null || p_objStream == null || p_BlockLeafNodeBTHPageProperty.intItemCount < 0 || p_BlockLeafNodeBTHPageProperty.intItemCount > 20)
            {
                m_objLogFile.Fatal("readDescLeafNode : Some objects are uninitialized");
                return false;
            }
            try
            {
                for (int i = 0; i < 20 && i < p_BlockLeafNodeBTHPageProperty.intItemCount; i++)
                {

                    #region Read the descriptor node
                    DescriptorNode objDescriptorNode = new DescriptorNode();

                    objDescriptorNode.FileOffset = p_objStream.Position;                // Track at which we found it.

                    // Entry layout: Int32 Key, Int32 ID, Int64 DescID, Int64 ListID, Int32
                    // ParentID and Int32 Dummy, 32 bytes in all, matching the entry size that
                    // validateDescNode requires.
                    objDescriptorNode.Key = p_objReader.ReadInt32();
                    objDescriptorNode.ID = p_objReader.ReadInt32();
                    objDescriptorNode.DescID = p_objReader.ReadInt64();
                    objDescriptorNode.ListID = p_objReader.ReadInt64();
                    objDescriptorNode.ParentID = p_objReader.ReadInt32();
                    objDescriptorNode.Dummy = p_objReader.ReadInt32();
                    objDescriptorNode.BlockedNodes = null;

                    #endregion Read the descriptor node

                    DescriptorNode insertedNode;
                    if (p_DictionaryList.TryGetValue(objDescriptorNode.Key, out insertedNode))
                    {
                        // This node was seen before.
                        bool isintnodeAlreadySeen = false;
                        #region Add block sub-nodes for this leaf node.(Do not add duplicate nodes in block)
                        if (insertedNode.BlockedNodes != null)
                        {
                            // Only the entries in BlockedNodes are compared; the dictionary value
                            // itself is not part of the duplicate test.
                            foreach (DescriptorNode x in insertedNode.BlockedNodes)
                            {
                                if (x.DescID == objDescriptorNode.DescID &&
                                    x.ListID == objDescriptorNode.ListID &&
                                    x.ParentID == objDescriptorNode.ParentID)
                                {
                                    isintnodeAlreadySeen = true;
                                    break;
                                }
                            }
                        }

                        if (isintnodeAlreadySeen == false)
                        {
                            if (insertedNode.BlockedNodes == null)
                            {
                                insertedNode.BlockedNodes = new ArrayList();
                            }
                            insertedNode.BlockedNodes.Add(objDescriptorNode);
                            // Writing the node back makes the dictionary entry carry the new
                            // BlockedNodes list.
                            p_DictionaryList[objDescriptorNode.Key] = insertedNode;
                        }
                        #endregion Add block sub-nodes for this leaf node.(Do not add duplicate nodes in block)
                    }
                    else
                    {
                        // This is a new dectected node.
                        p_DictionaryList.Add(objDescriptorNode.Key, objDescriptorNode);
                    }
                }
                return true;
            }
            catch (Exception p_Exception)
            {
                m_objLogFile.Fatal("readDescLeafNode : Exception reading desc leaf nodes childs; Exception : " + p_Exception.Message);
                // Entries read before the failure stay in the dictionary.
                return false;
            }
        }




        /// <summary>
        /// Prunes nodePageMarkers. A marker is kept when its 512-byte page, running from marker -
        /// 496 to marker + 16, lies inside the file and the four bytes at marker - 8 describe a
        /// leaf page: entry count 0 to 15, maximum 15, entry size 32 and level 0. For each marker
        /// that passes, readDescLeafNode reads the page's entries into _dicNodeNBT, so this pass
        /// both filters the list and fills the dictionary.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool validateDescNode()
        {
            int intEntryCount, intMaxEntries, intLevel, intChecksum = 0, intEntrySize = 0, intStart, intFinalCount, intInitialCount;
            BlockLeafNodeBTHPageProperty objBlockLeafNodeBTHPageProperty;
            try
            {
                intInitialCount = nodePageMarkers.Count;
                intStart = nodePageMarkers.Count - 1;
                for (int intCheck = intStart; intCheck >= 0; intCheck--)
                {
                    try
                    {
                        // Validate some basic values.
                        if ((long)nodePageMarkers[intCheck] - 496 < 0 || (long)nodePageMarkers[intCheck] + 16 > fsBuff.Length)
                        {
                            nodePageMarkers.RemoveAt(intCheck);
                            continue;
                        }
                        intEntryCount = 0;
                        intMaxEntries = 0;
                        intEntrySize = 0;
                        intLevel = -1;
                        intChecksum = 0;

                        fsBuff.Position = (long)nodePageMarkers[intCheck] - 8;
                        intEntryCount = brBuff.ReadByte();
                        // ReadByte gives 0 to 255, so only the upper bound matters. Up to 15
                        // entries of 32 bytes is 480 bytes, ending at marker - 16, before these
                        // header bytes; this also keeps the count under readDescLeafNode's cap of
                        // 20.
                        if (intEntryCount < 0 || intEntryCount > 0xF)
                        {
                            nodePageMarkers.RemoveAt(intCheck);
                            continue;
                        }

                        intMaxEntries = brBuff.ReadByte();
                        if (intMaxEntries != 0xF)
                        {
                            nodePageMarkers.RemoveAt(intCheck);
                            continue;
                        }
                        intEntrySize = brBuff.ReadByte();
                        if (intEntrySize != 0x20)
                        {
                            nodePageMarkers.RemoveAt(intCheck);
                            continue;
                        }
                        intLevel = brBuff.ReadByte();
                        if (intLevel != 0)
                        {
                            nodePageMarkers.RemoveAt(intCheck);
                            continue;
                        }
                        fsBuff.Position = (long)nodePageMarkers[intCheck] + 4;
                        intChecksum = brBuff.ReadInt32();
                        objBlockLeafNodeBTHPageProperty = new BlockLeafNodeBTHPageProperty();

                        // Read Leaf Node at page offset.
                        fsBuff.Position = (long)nodePageMarkers[intCheck] - 496;
                        objBlockLeafNodeBTHPageProperty.lFileOffset = fsBuff.Position;
                        objBlockLeafNodeBTHPageProperty.intLevel = intLevel;
                        objBlockLeafNodeBTHPageProperty.intItemCount = intEntryCount;
                        objBlockLeafNodeBTHPageProperty.intChecksum = intChecksum;
                        objBlockLeafNodeBTHPageProperty.collEntries = new ArrayList();
                        // ReadBytes(512) copies the whole page and moves the stream forward, so
                        // the position is set back to marker - 496 before readDescLeafNode reads
                        // the entries directly from the file.
                        objBlockLeafNodeBTHPageProperty.byData = brBuff.ReadBytes(512);

                        // Assuming the node validation passed, add it to the dictionary of unique desc nodes.
                        fsBuff.Position = (long)nodePageMarkers[intCheck] - 496;
                        // The return value is not checked: a page whose entries fail to read keeps
                        // its marker, and any entries read before the failure stay in _dicNodeNBT.
                        readDescLeafNode(ref _dicNodeNBT, objBlockLeafNodeBTHPageProperty, brBuff, fsBuff);
                    }
                    catch (Exception)
                    {
                        // Any read that throws, for example near the end of the file, drops the
                        // marker.
                        nodePageMarkers.RemoveAt(intCheck);
                    }
                }
                intFinalCount = nodePageMarkers.Count;
                m_objLogFile.Info("validateDescNode : Desc nodes validated successfully; Initial Count = " + intInitialCount.ToString() + " Final Count = " + intFinalCount.ToString() + " Rejected Node = " + (intInitialCount - intFinalCount).ToString());
            }
            catch (Exception p_Exception)
            {
                m_objLogFile.Fatal("validateDescNode : Exception validating  index ode object; Exception : " + p_Exception.Message);
                return false;
            }
            return true;
        }
        #endregion Functions
    }
}
