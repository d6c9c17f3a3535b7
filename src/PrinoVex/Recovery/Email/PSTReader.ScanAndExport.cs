/*
 * Finds candidate structures in a raw file by their two-byte markers, checks them, and exports
 * recovered contacts as CSV, vCard files or a new PST store. findObjectsMarker scans the whole
 * file through fsBuff and brBuff and fills the four marker lists. validateObjectMarker then runs
 * the validators in turn. validateIndexNode keeps only well-formed index leaf pages and passes
 * each one to readIndexLeafNode, which merges its entries into _dicNodeBBT. The scan recreates the
 * lists that the validators read, so it must run first. The export methods walk _tblContacts,
 * report progress through ExportOperation, and build each item through the createContactItem
 * overloads.
 */
namespace PrinoVex.Recovery.Email {
   using System;
   using System.Collections;
   using System.Collections.Generic;
   using System.Data;
   using System.IO;
   using System.Runtime.CompilerServices;
   using log4net;
   using PrinoVex.Email;

   public partial class PSTReader {

      /// <summary>
      /// Reads intItemCount 24-byte records (8+8+2+2+4 bytes) from the stream's current position,
      /// so the caller must first place the stream at the first entry. The first record seen for a
      /// Key takes the dictionary slot. Later records with the same Key go into that entry's
      /// BlockedNodes list. Only the children are compared, not the stored entry itself, so a
      /// second record equal to the first is still added as a child. Returns false when the guard
      /// fails or a read throws. Records read before the exception stay in the dictionary.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private bool readIndexLeafNode(Dictionary<long,
         FileOffsetEntry>
         p_DictionaryList,
         BlockLeafNodeBTHPageProperty indexNode,
         BinaryReader reader,
         FileStream stream) {
         // intItemCount must be 0..20, matching the max-entries check in validateIndexNode.
         if ((p_DictionaryList == null) || (reader == null) || (stream == null) ||
            (indexNode.intItemCount <
            0) || (indexNode.intItemCount >
               20)) {
            // A null argument or an item count outside 0..20 rejects the node before anything is
            // read.
            m_objLogFile.Fatal(
               "readIndexLeafNode : Some objects are uninitialized");
            return false;
         }
         int index;
         FileOffsetEntry entry, existing;
         bool duplicate, result;
         try {
            for (index = 0; ((index < 20) && (index < indexNode.intItemCount)); index++) {
               entry = new FileOffsetEntry();
               // The position is taken before the five reads, so FileOffset marks where this
               // record begins.
               entry.FileOffset = stream.Position;
               entry.Key = reader.ReadInt64();
               entry.DataBlockOffset = reader.ReadInt64();
               entry.DataSize = reader.ReadInt16();
               entry.RefCount = reader.ReadInt16();
               entry.Dummy = reader.ReadInt32();
               // The child list is created lazily on the first collision for this key.
               entry.BlockedNodes = null;
               // A key that is already present never replaces the stored entry. It can only become
               // one of that entry's children.
               if (p_DictionaryList.TryGetValue(entry.Key, out existing)) {
                  duplicate = false;
                  if (existing.BlockedNodes != null) {
                     foreach (FileOffsetEntry
                        child in
                        existing.BlockedNodes) {
                        // A later entry is skipped when a child already has the same DataBlockOffset and
                        // DataSize.
                        if ((child.DataBlockOffset == entry.DataBlockOffset) &&
                           (child.DataSize ==
                           entry.DataSize)) {
                           duplicate = true;
                           break;
                        }
                     }
                  }
                  if (!duplicate) {
                     if (existing.BlockedNodes == null) {
                        existing.BlockedNodes = new ArrayList();
                     }
                     existing.BlockedNodes.Add(entry);
                  }
               } else {
                  // The first record read for a key owns the slot. With the backwards walk in
                  // validateIndexNode, that is the record from the highest-offset page.
                  p_DictionaryList.Add(entry.Key, entry);
               }
            }
            result = true;
         } catch (System.Exception ex) {
            m_objLogFile.Fatal(
               "readIndexLeafNode : Exception reading index leaf nodes childs; Exception : " +
               ex.Message);
            result = false;
         }
         return result;
      }

      /// <summary>
      /// For each index marker m, treats m-496 as the start of a 512-byte page. The four bytes at
      /// m-8 are read as item count, max entries, entry size and level. Only count 1..20, max 20,
      /// size 24 and level 0 are accepted. Any other marker is removed from indexPageMarkers. An
      /// accepted marker's page is read into a node, and its entries are merged into _dicNodeBBT.
      /// Returns false only when the outer block throws.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private bool validateIndexNode() {
         int entryCount = 0;
         int maxEntries = 0;
         int entrySize = 0;
         int level = 0;
         int pageValue = 0;
         int index = 0;
         int initialCount = 0;
         int finalCount = 0;
         BlockLeafNodeBTHPageProperty node;
         try {
            initialCount = indexPageMarkers.Count;
            index = (indexPageMarkers.Count - 1);
            // Walking from the last index down means RemoveAt never shifts a marker that has not
            // been visited yet.
            for (;( index >= 0); index--) {
               try {
                  // The page must fit in the stream: m-496 may not be negative, and m+16 may not
                  // pass the end. For example, a marker at 400 gives -96 and is dropped.
                  if ((((long) indexPageMarkers[index]) - 496) < 0 ||
                     ((((long) indexPageMarkers[index]) + 16) >
                        this.fsBuff.Length)) {
                     indexPageMarkers.RemoveAt(index);
                     continue;
                  }
                  entryCount = 0;
                  maxEntries = 0;
                  entrySize = 0;
                  level = -1;
                  pageValue = 0;
                  // The four header bytes sit at m-8, m-7, m-6 and m-5 and are read in that order.
                  this.fsBuff.Position = ((((long) indexPageMarkers[index]) - 8));
                  entryCount = brBuff.ReadByte();
                  // A page with no entries, or more than the 20-entry limit, is discarded.
                  if ((entryCount <= 0) || (entryCount > 20)) {
                     indexPageMarkers.RemoveAt(index);
                     continue;
                  }
                  maxEntries = brBuff.ReadByte();
                  if (maxEntries != 20) {
                     indexPageMarkers.RemoveAt(index);
                     continue;
                  }
                  entrySize = brBuff.ReadByte();
                  if (entrySize != 24) {
                     indexPageMarkers.RemoveAt(index);
                     continue;
                  }
                  level = brBuff.ReadByte();
                  if (level != 0) {
                     indexPageMarkers.RemoveAt(index);
                     continue;
                  }
                  // The 32-bit value at m+4 is stored as the node's intChecksum.
                  this.fsBuff.Position = ((((long) indexPageMarkers[index]) + 4));
                  // The position after this read is not used. The next step seeks back to the page
                  // start.
                  pageValue = brBuff.ReadInt32();
                  node = new BlockLeafNodeBTHPageProperty();
                  // m-496 is the page start. Reading 512 bytes from there ends at m+16, the bound
                  // checked above.
                  this.fsBuff.Position = ((((long) indexPageMarkers[index]) - 496));
                  node.lFileOffset = this.fsBuff.Position;
                  node.intLevel = level;
                  node.intItemCount = entryCount;
                  node.intChecksum = pageValue;
                  node.collEntries = new ArrayList();
                  node.byData = brBuff.ReadBytes(512);
                  // ReadBytes moved the position past the page, so the stream is rewound before
                  // the entries are parsed.
                  this.fsBuff.Position = ((((long) indexPageMarkers[index]) - 496));
                  // The marker stays in the list whatever this call returns. Only exceptions
                  // thrown here remove it.
                  readIndexLeafNode(_dicNodeBBT, node, brBuff, fsBuff);
               } catch (System.Exception) {
                  // Any read or parse error drops just this marker, and the walk moves on to the
                  // next lower index.
                  indexPageMarkers.RemoveAt(index);
               }
            }
            finalCount = indexPageMarkers.Count;
            // Rejected Node is the difference between the two counts. For example, 120 markers in
            // and 85 kept logs 35.
            m_objLogFile.Info(
               "validateIndexNode : Index nodes validated successfully; Initial Count = " +
               initialCount.ToString() + " Final Count = " + finalCount.ToString() +
               " Rejected Node = " + (initialCount - finalCount).ToString());
         } catch (System.Exception ex) {
            m_objLogFile.Fatal(
               "validateIndexNode : Exception validating  index ode object; Exception : " +
               ex.Message);
            return false;
         }
         return true;
      }

      /// <summary>
      /// Runs the four validators in a fixed order. A failure clears the result but does not stop
      /// the validators after it. Between steps it raises ContactsFound with 22, 24, 26, 28 and
      /// finally 30. These continue after the scan's own progress values, which stop at 15. An
      /// exception is logged, and the result so far is returned.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private bool validateObjectMarker() {
         bool result = true;
         try {
            if (!validateIndexNode()) {
               result = false;
            }
            if (ContactsFound != null) {
               ContactsFound(22, 0);
            }
            if (!validateDescNode()) {
               result = false;
            }
            if (ContactsFound != null) {
               ContactsFound(24, 0);
            }
            if (!validateCompressibleBC()) {
               result = false;
            }
            if (ContactsFound != null) {
               ContactsFound(26, 0);
            }
            if (!validateNormalBC()) {
               result = false;
            }
            if (ContactsFound != null) {
               ContactsFound(28, 0);
            }
            if (ContactsFound != null) {
               ContactsFound(30, 0);
            }
            if (result) {
               m_objLogFile.Info(
                  "validateObjectMarker: Maker Object validated successfully");
            }
         } catch (System.Exception
            ex) {
            m_objLogFile.Fatal(
               "validateObjectMarker: Exception validating file objects; Exception : " +
               ex.Message);
         }
         return result;
      }

      /// <summary>
      /// Scans the file for the four 16-bit values, trying every byte offset. Each absolute offset
      /// is added to the matching list once. The file is read in 10000-byte chunks that overlap by
      /// 500 bytes. The method returns true even when the scan stopped on an exception.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private bool findObjectsMarker() {
         ushort nodePageMarker = 0;
         ushort indexPageMarker = 0;
         ushort heapMarker = 0;
         ushort compressibleHeapMarker = 0;
         ushort value = 0;
         int lastProgress = 0;
         int progress = 0;
         byte[] buffer = null;
         Stream bufferStream = null;
         BinaryReader bufferReader = null;
         Dictionary<long,
         long>
            nodeOffsets = new Dictionary<long
            , long>();
         Dictionary<long, long> indexOffsets = new Dictionary<long, long>();
         Dictionary<long, long> heapOffsets = new Dictionary<long, long>();
         Dictionary<long, long> compressibleHeapOffsets = new Dictionary<long, long>();
         // These are compared with each UInt16 that BinaryReader reads, which is little-endian.
         nodePageMarker = 33153;
         indexPageMarker = 32896;
         heapMarker = 48364;
         compressibleHeapMarker = 37887;
         // Fresh lists are created on every call, so results from an earlier scan are dropped.
         nodePageMarkers = new ArrayList();
         indexPageMarkers = new ArrayList();
         heapMarkers = new ArrayList();
         compressibleHeapMarkers = new ArrayList();
         // The scan always starts from offset 0, whatever position earlier reads left.
         fsBuff.Position = 0;
         try {
            int offset = 0;
            // Reads the file in 10000-byte chunks. After each read, fsBuff.Position is the end of the
            // chunk, so a marker's absolute offset is fsBuff.Position - buffer.Length + offset.
            while ((fsBuff.Position < lFileLength) && ((buffer = brBuff.ReadBytes(10000)).Length >
                  0)) {
               try {
                  // Each chunk gets its own MemoryStream, so offsets inside the chunk can be read
                  // at any position.
                  bufferStream = new MemoryStream(buffer);
                  bufferReader = new BinaryReader(bufferStream);
                  offset = 0;
                  // Stops two bytes short of the chunk end so ReadUInt16 never runs past the
                  // buffer. The second test keeps it from reading past lFileLength.
                  for (;((offset < (buffer.Length - 2)) && (((fsBuff.Position - buffer.Length) + offset) < (lFileLength - 2)));
                     offset++) {
                     // Seeking to every offset, not every second one, also finds markers at odd
                     // addresses.
                     bufferStream.Position = offset;
                     value = bufferReader.ReadUInt16();
                     // At any one offset, only the first matching marker is recorded, checked in
                     // the order index, node, heap, compressible heap.
                     if (indexPageMarker == value) {
                        // The dictionary works as a set. The 500-byte chunk overlap brings the
                        // same absolute offset round twice, and this test keeps it from being
                        // listed again.
                        if (!indexOffsets.ContainsKey((fsBuff.Position -
                           buffer.Length) +
                           offset)) {
                           indexOffsets.Add((fsBuff.Position - buffer.Length) +
                              offset,
                              (fsBuff.Position - buffer.Length) +
                                 offset);
                           indexPageMarkers.Add(((
                              fsBuff.Position -
                              buffer.Length) +
                              offset));
                        }
                     } else {
                        if (nodePageMarker == value) {
                           if (!nodeOffsets.ContainsKey((fsBuff.Position - buffer.Length) +
                              offset)) {
                              nodeOffsets.Add((fsBuff.Position - buffer.Length) + offset,
                                 (fsBuff.Position - buffer.Length) +
                                    offset);
                              nodePageMarkers.Add(((
                                 fsBuff.Position -
                                 buffer.Length) +
                                 offset));
                           }
                        } else {
                           if (heapMarker == value) {
                              if (!heapOffsets.ContainsKey((fsBuff.Position -
                                 buffer.Length) +
                                 offset)) {
                                 heapOffsets.Add(
                                    (fsBuff.Position - buffer.Length) + offset,
                                    (fsBuff.Position - buffer.Length) +
                                       offset);
                                 heapMarkers.Add(((
                                    fsBuff.Position -
                                    buffer.Length) +
                                    offset));
                              }
                           } else {
                              if (compressibleHeapMarker == value) {
                                 if (!compressibleHeapOffsets.ContainsKey((fsBuff.Position - buffer.Length) +
                                    offset)) {
                                    compressibleHeapOffsets.Add(
                                       (fsBuff.Position - buffer.Length) + offset,
                                       (fsBuff.Position - buffer.Length) + offset);
                                    compressibleHeapMarkers.Add(((fsBuff.Position - buffer.Length) +
                                       offset));
                                 }
                              } else {
                                 // Progress is computed only at offsets where no marker matched.
                                 // It maps the position onto 0..20 but is reported only while it
                                 // rises and stays at most 15. For example, position 5000000 of
                                 // 10000000 gives 10.
                                 progress = ((int) ((fsBuff.Position * 20) / lFileLength));
                                 if ((ContactsFound != null) && (progress > lastProgress) && (progress <=
                                       15)) {
                                    ContactsFound(progress, 0);
                                    lastProgress = progress;
                                 }
                              }
                           }
                        }
                     }
                  }
                  // Stepping back 500 bytes means a marker that straddles the chunk end is read
                  // whole in the next chunk. For example, after reading 0..10000 the next chunk
                  // starts at 9500. Within 500 bytes of the end there is no step back, so the loop
                  // can finish.
                  if ((lFileLength - fsBuff.Position) > 500) {
                     fsBuff.Position -= 500;
                  }
               } catch (System.Exception ex) {
                  m_objLogFile.Fatal(
                     "findObjectsMarker: Exception at file offset : " +
                     fsBuff.Position + "file size : " +
                     lFileLength + "; Exception 1: " +
                     ex.Message);
                  // Any failure inside a chunk ends the scan unless the position is already past
                  // lFileLength.
                  if (lFileLength < fsBuff.Position) {
                     // continue re-tests the while condition, which fails once the position is
                     // past lFileLength, so this path also ends the loop.
                     continue;
                  }
                  break;
               }
            }
            m_objLogFile.Info(
               "findObjectsMarker: File scanned successfully");
         } catch (System.Exception ex) {
            m_objLogFile.Fatal(
               "findObjectsMarker: Exception scanning file; Exception 2: " +
               ex.Message);
         }
         return true;
      }

      /// <summary>
      /// Rewrites a value so it cannot break the comma-separated layout. Replacing
      /// Environment.NewLine first turns a "\r\n" pair into one ";" on platforms where that is the
      /// newline. Lone "\n" then becomes ";" and lone "\r" a space. Quotes and apostrophes become a
      /// backtick, and commas become ";". For example, "a,b\r\nc" becomes "a;b;c". A null value
      /// throws inside the try and is left as it was.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private static void formatCsvValue(ref string value) {
         try {
            if (value.Contains(Environment.NewLine)) {
               value = value.Replace(Environment.NewLine, ";");
            }
            if (value.Contains("\n")) {
               value = value.Replace("\n", ";");
            }
            if (value.Contains("\r")) {
               value = value.Replace("\r", " ");
            }
            if (value.Contains("\"")) {
               value = value.Replace("\"", "`");
            }
            if (value.Contains("'")) {
               value = value.Replace("'", "`");
            }
            if (value.Contains(",")) {
               value = value.Replace(",", ";");
            }
         } catch (System.Exception) {
         }
      }

      /// <summary>
      /// Writes a header line and then one line per row to filePath, skipping the columns whose
      /// names appear in excludedColumns. Names not found in the table are ignored. Values are
      /// cleaned by formatCsvValue, and DBNull cells are written as empty text between commas. A
      /// row that throws is logged and the export goes on, so that line may be partly written.
      /// Returns false when the file cannot be opened or an outer step throws.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private bool exportDataTableToCSV(DataTable table, string filePath, string[] excludedColumns) {
         int rowNumber = 0;
         int progress = 0;
         int columnCount = 0;
         int columnIndex = -1;
         bool[] excluded = null;
         string cellText = "";
         StreamWriter writer = null;
         // A null filePath passes this test, but StreamWriter then throws, and the outer catch
         // returns false.
         if ((table == null) || (filePath == string.Empty)) {
            return false;
         }
         try {
            writer = new StreamWriter(filePath);
            if (writer == null) {
               return false;
            }
            columnCount = table.Columns.Count;
            // A table without columns leaves an empty file behind and still counts as success.
            if (columnCount <= 0) {
               writer.Close();
               return true;
            }
            excluded = new bool[columnCount];
            if (excludedColumns != null) {
               foreach (string columnName in excludedColumns) {
                  columnIndex = -1;
                  if ((columnIndex = table.Columns.IndexOf(columnName)) != -1) {
                     excluded[columnIndex] = true;
                  }
               }
            }
            {
               int column = 0;
               for (;( column < columnCount); column++) {
                  if (!excluded[column]) {
                     // The header writes each column's ToString text.
                     writer.Write(table.Columns[column]);
                     if (column < (columnCount - 1)) {
                        writer.Write(",");
                     }
                  }
               }
               writer.Write(writer.NewLine);
               foreach (DataRow row in table.Rows) {
                  try {
                     for (int cell = 0;
                        cell < columnCount;
                        cell++) {
                        if (!excluded[cell]) {
                           cellText = "";
                           if (!Convert.IsDBNull(row[cell])) {
                              cellText = row[cell].ToString();
                              formatCsvValue(ref cellText);
                              writer.Write(cellText);
                           }
                           if (cell < (columnCount - 1)) {
                              writer.Write(
                                 ",");
                           }
                        }
                     }
                     writer.Write(writer.NewLine);
                  } catch (System.Exception ex) {
                     m_objLogFile.Fatal(
                        "exportDataTableToCSV: Exception exporting contacts no:" +
                        rowNumber + "; Exception 1: " +
                        ex.Message);
                  }
                  rowNumber++;
                  // Integer division gives whole percentages, for example 3 rows of 8 gives 37.
                  // Rows.Count cannot be zero here, because the loop body only runs when there are
                  // rows.
                  progress = (((rowNumber * 100) / table.Rows.Count));
                  if (ExportOperation != null) {
                     ExportOperation(progress, _tblContacts.Rows.Count);
                  }
               }
               writer.Close();
               progress = 100;
               if (ExportOperation != null) {
                  ExportOperation(progress, _tblContacts.Rows.Count);
               }
               return true;
            }
         } catch (System.Exception ex) {
            if (writer != null) {
               writer.Close();
            }
            m_objLogFile.Fatal(
               "exportDataTableToCSV: Exception exporting contacts no:" +
               rowNumber + "; Exception 2: " +
               ex.Message);
            return false;
         }
      }

      /// <summary>
      /// Builds the vCard files through a temporary PST store in the temp folder, whose name
      /// includes today's date. The method finds the store's "Contacts" folder and passes each
      /// _tblContacts row to contactToVCard with a running number. The finally block logs off and
      /// deletes the temporary file on every path that reaches the second try.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private bool exportAsVCard(string folderPath) {
         Redemption.RDOSession session = null;
         Redemption.RDOPstStore store = null;
         Redemption.RDOFolder contactsFolder = null;
         int contactNumber = 0;
         int progress = 0;
         if (_tblContacts == null) {
            return false;
         }
         string tempPath = Path.GetTempPath();
         // Backslashes, colons, slashes and spaces in the date text become underscores, so the
         // text can be used in a file name.
         string dateText = DateTime.Today.ToString();
         dateText = dateText.Replace("\\", "_").Replace(
            ":", "_").Replace(
            "/", "_").Replace(
            " ", "_");
         string pstPath = tempPath +
            "PrinoVex Temp File " + dateText +
            ".pst";
         FileInfo tempFile;
         try {
            session = new Redemption.RDOSessionClass();
            if (session == null) {
               return false;
            }
            store = session.LogonPstStore(pstPath, 1,
               "PrinoVex AddressBook Recovery", null,
               null);
            if (store == null) {
               return false;
            }
            store.ValidateIPMTree();
            m_objLogFile.Info("exportAsVCard: PST file created successfully");
         } catch (System.Exception ex) {
            m_objLogFile.Fatal(
               "exportAsVCard: Exception creating " + folderPath +
               " PST file ; Exception 1: " + ex.Message);
            // When creating the store fails, the partial file is deleted here, and the second try
            // still runs.
            tempFile = new FileInfo(pstPath);
            if (tempFile != null) {
               tempFile.Delete();
            }
         }
         try {
            foreach (Redemption.RDOFolder folder in store.IPMRootFolder.Folders) {
               // Only a top-level folder named exactly "Contacts" is used. Without one the method
               // returns false, and the finally block still cleans up.
               if (folder.Name == "Contacts") {
                  contactsFolder = folder;
                  break;
               }
            }
            if (contactsFolder == null) {
               return false;
            }
            contactNumber = 0;
            progress = 0;
            foreach (DataRow row in _tblContacts.Rows) {
               try {
                  // The number is raised before the call, so files are numbered from 1, and a
                  // contact that fails still uses up its number. A false return from
                  // contactToVCard is not logged.
                  contactNumber++;
                  contactToVCard(contactsFolder, row, folderPath, contactNumber);
                  progress = (((contactNumber *
                     100) /
                     _tblContacts.Rows.Count));
                  if (ExportOperation != null) {
                     ExportOperation(progress, _tblContacts.Rows.Count);
                  }
               } catch (System.Exception ex) {
                  m_objLogFile.Fatal(
                     "exportAsVCard: Exception adding contact No:" + contactNumber +
                     "; Exception 2: " +
                     ex.Message);
               }
            }
            store = null;
            progress = 100;
            if (ExportOperation != null) {
               ExportOperation(progress, _tblContacts.Rows.Count);
            }
            m_objLogFile.Info(
               "exportAsVCard: contacts eported as VCard successfully");
            return true;
         } catch (System.Exception ex) {
            m_objLogFile.Fatal(
               "exportAsPST: Exception adding contact No:" + contactNumber +
               "; Exception 3: " + ex.Message);
            return false;
         } finally {
            // The temporary store is closed and deleted once the vCards are written.
            if (session != null) {
               session.Logoff();
            }
            tempFile = new FileInfo(pstPath);
            // FileInfo.Delete does not throw when the file is absent.
            tempFile.Delete();
         }
      }

      /// <summary>
      /// Creates or opens the store at pstPath and adds one contact item per _tblContacts row to
      /// its "Contacts" folder. Unlike exportAsVCard, the file is kept. Only the session is ended
      /// in finally.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private bool exportAsPST(string pstPath) {
         Redemption.RDOSession session = null;
         Redemption.RDOPstStore store = null;
         Redemption.RDOFolder contactsFolder = null;
         int contactNumber = 0;
         int progress = 0;
         if (_tblContacts == null) {
            return false;
         }
         try {
            session = new Redemption.RDOSessionClass();
            if (session == null) {
               return false;
            }
            store = session.LogonPstStore(pstPath, 1,
               "PrinoVex AddressBook Recovery", null,
               null);
            if (store == null) {
               return false;
            }
            store.ValidateIPMTree();
            m_objLogFile.Info("exportAsPST: PST file created successfully");
         } catch (System.Exception ex) {
            m_objLogFile.Fatal(
               "exportAsPST: Exception creating " + pstPath +
               " PST file ; Exception 1: " + ex.Message);
         }
         try {
            foreach (Redemption.RDOFolder folder in store.IPMRootFolder.Folders) {
               if (folder.Name == "Contacts") {
                  contactsFolder = folder;
                  break;
               }
            }
            if (contactsFolder == null) {
               return false;
            }
            contactNumber = 0;
            progress = 0;
            foreach (DataRow row in _tblContacts.Rows) {
               try {
                  createContactItem(contactsFolder, row);
                  // The count rises after the call, so it counts rows whose call did not throw,
                  // including rows where createContactItem returned false. In the log message it
                  // is the number of rows handled before the failing one.
                  contactNumber++;
                  progress = (((contactNumber *
                     100) /
                     _tblContacts.Rows.Count));
                  if (ExportOperation != null) {
                     ExportOperation(progress, _tblContacts.Rows.Count);
                  }
               } catch (System.Exception ex) {
                  m_objLogFile.Fatal(
                     "exportAsPST: Exception adding contact No:" + contactNumber +
                     "; Exception 2: " +
                     ex.Message);
               }
            }
            progress = 100;
            if (ExportOperation != null) {
               ExportOperation(progress, _tblContacts.Rows.Count);
            }
            return true;
         } catch (System.Exception ex) {
            m_objLogFile.Fatal(
               "exportAsPST: Exception adding contact No:" + contactNumber +
               "; Exception 3: " + ex.Message);
            return false;
         } finally {
            if (session != null) {
               session.Logoff();
            }
         }
      }

      /// <summary>
      /// Returns false on bad arguments, when the item cannot be added, or when filling it fails. A
      /// failed SaveAs is only logged, and true is still returned. For example, folderPath "out"
      /// and number 3 give "out\Recovered Contact 3.vcf". A contactNumber of 0 is allowed.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private bool contactToVCard(Redemption.RDOFolder folder, DataRow row, string folderPath,
         int contactNumber) {
         if ((folder == null) || (row == null) || (folderPath == null) || (folderPath == string.Empty) ||
            (contactNumber < 0)) {
            return false;
         }
         try {
            Redemption.RDOContactItem contact = null;
            // The item is created in the folder and filled by createContactItem. It is then written out as a .vcf
            // file named after contactNumber in folderPath.
            contact =
               (Redemption.RDOContactItem) folder.Items.Add(folder.DefaultItemType);
            string fileName = folderPath +
               "\\Recovered Contact " + contactNumber.ToString() +
               ".vcf";
            if (contact == null) {
               return false;
            }
            if (createContactItem(row, contact)) {
               try {
                  contact.SaveAs(fileName, Redemption.rdoSaveAsType.olVCard);
               } catch (System.Exception ex) {
                  m_objLogFile.Fatal(
                     "contactToVCard 2: Exception saving vcf file; Exception: " + ex.Message);
               }
            } else {
               return false;
            }
            return true;
         } catch (System.Exception ex) {
            m_objLogFile.Fatal(
               "contactToVCard 2: Exception creating contact item; Exception: " + ex.Message);
            return false;
         }
      }

      /// <summary>
      /// Adds a new item of the folder's default type and fills it from the row with the
      /// two-argument overload. Returns false for null arguments, for an item that could not be
      /// added, for a fill that fails, or on an exception, which is logged.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private bool createContactItem(Redemption.RDOFolder folder, DataRow row) {
         if ((folder == null) || (row == null)) {
            return false;
         }
         try {
            Redemption.RDOContactItem contact = null;
            contact =
               (Redemption.RDOContactItem) folder.Items.Add(folder.DefaultItemType);
            if (contact == null) {
               return false;
            }
            // The item is only saved when createContactItem reports success.
            if (createContactItem(row, contact)) {
               contact.Save();
            } else {
               return false;
            }
            return true;
         } catch (System.Exception ex) {
            m_objLogFile.Fatal(
               "createContactItem2: Exception creating contact item; Exception: " + ex.Message);
            return false;
         }
      }
   }
}
