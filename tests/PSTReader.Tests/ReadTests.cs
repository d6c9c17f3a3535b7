/*
 * Checks that PSTReader.Read puts contacts and distribution lists from files built by Sample and
 * PstBuilder into its Contacts table, with the right values, column names, column order and
 * progress reports. Other tests compare the tables read from permuted, unpermuted and XBLOCK-split
 * files, and cover damaged items, missing or page-less files, a file held open elsewhere, a
 * spoiled name map and ANSI strings. Each test writes its own file into a new temp folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace PrinoVex.Recovery.Email.Tests
{
    public class ReadTests
    {
        [Fact]
        public void Read_RecoversContactsAndDistributionListIntoContacts()
        {
            PSTReader reader = new PSTReader();
            List<int[]> progress = new List<int[]>();
            // Records each (percent, count) pair that Read reports, so the final report can be
            // checked against the row count.
            reader.ContactsFound += (percent, count) => progress.Add(new[] { percent, count });

            Assert.True(reader.Read(Sample.Write()));

            DataTable contacts = reader.Contacts;
            // Sample writes two contacts, a distribution list and a note; the note is left out, so
            // three rows remain.
            Assert.Equal(3, contacts.Rows.Count);
            DataRow ada = contacts.Rows[0], charles = contacts.Rows[1], team = contacts.Rows[2];
            Assert.Equal("Ada", ada["First Name"]);
            Assert.Equal("Lovelace", ada["Surname"]);
            Assert.Equal("+44 20 7946 0001", ada["Business Telephone"]);
            // The birthday is written as a UTC file time, and the expected string is built with
            // DateTime.FromFileTime, giving the local-time text that Read stores.
            Assert.Equal(DateTime.FromFileTime(Sample.AdaBirthday.ToFileTimeUtc()).ToString(), ada["Birthday"]);
            Assert.Equal("ada@example.org", ada["Email Address 1 Address"]);
            Assert.Equal("Ada Lovelace", ada["Full Name"]);
            Assert.Equal(Sample.Body, ada["Plain Text Email Body"]);
            Assert.Equal("Charles", charles["First Name"]);
            Assert.Equal("Babbage", charles["Surname"]);
            Assert.Equal("charles@example.org", charles["Email Address 1 Address"]);
            // This column's name comes from the string-named entry in the name map, reached
            // through property 0x8002.
            Assert.Equal("Green", charles["Favourite Colour"]);
            // Property 0x6701 has no standard column, so its id is kept in a recovered-field
            // column name.
            Assert.Equal("Gold member", charles["#PrinoVex_Recovered_Field_#1-6701"]);
            Assert.Equal("IPM.DistList", team["IPM Class"]);
            Assert.Equal("Project Team", team["Full Name"]);
            // The note's 0x0037 value must not add a column.
            Assert.False(contacts.Columns.Contains("Email Subject"));

            string[] standard = { "Title", "First Name", "Nickname" };
            Assert.Equal(standard, contacts.Columns.Cast<DataColumn>().Take(3).Select(c => c.ColumnName));
            // Standard columns sit at fixed ordinals, whichever properties the items hold.
            Assert.Equal(12, contacts.Columns["Business Telephone"].Ordinal);
            Assert.Equal(30, contacts.Columns["Email Address 1 Address"].Ordinal);
            Assert.Equal(45, contacts.Columns["Birthday"].Ordinal);
            Assert.Equal(new[] { 100, 3 }, progress.Last());
        }

        [Fact]
        public void Read_GivesTheSameContacts_WhenUnencodedOrSpreadOverAnXBlock()
        {
            // The default permuted file gives the reference table for both variants below.
            DataTable permuted = Sample.Read(Sample.Write()).Contacts;

            foreach (string path in new[] { Sample.Write(permute: false), Sample.Write(xblock: true) })
            {
                DataTable other = Sample.Read(path).Contacts;
                Assert.Equal(Names(permuted), Names(other));
                Assert.Equal(permuted.Rows.Count, other.Rows.Count);
                for (int i = 0; i < permuted.Rows.Count; i++)
                {
                    // ItemArray compares every cell of the row in column order.
                    Assert.Equal(permuted.Rows[i].ItemArray, other.Rows[i].ItemArray);
                }
            }
        }

        [Fact]
        public void Read_SkipsAnItemWithADamagedHeapOrAMissingDataBlock()
        {
            // Charles's heap is spoiled and an extra node lacks its data block, yet Read still
            // returns true.
            DataTable contacts = Sample.Read(Sample.Write(damaged: true)).Contacts;

            // Only Charles is dropped, so the distribution list moves up to row 1 and has no first
            // name.
            Assert.Equal(new[] { "Ada", "" }, contacts.Rows.Cast<DataRow>().Select(r => r["First Name"].ToString()));
            Assert.Equal("Project Team", contacts.Rows[1]["Full Name"]);
        }

        [Fact]
        public void Read_ReturnsFalse_ForAMissingPathOrAFileWithoutBTreePages()
        {
            string folder = Sample.NewFolder();
            string noPages = Path.Combine(folder, "empty.pst");
            // A file of 20000 zero bytes has no B-tree pages, so Read must return false instead of
            // throwing.
            File.WriteAllBytes(noPages, new byte[20000]);

            Assert.False(new PSTReader().Read(Path.Combine(folder, "missing.pst")));
            Assert.False(new PSTReader().Read(noPages));
        }

        [Fact]
        public void Read_OpensAFileThatAnotherProgramHoldsOpenForReading()
        {
            string path = Sample.Write();

            // This stream lets other handles only read, so Read must open the file read-only and
            // share read access.
            using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Assert.Equal(3, Sample.Read(path).Contacts.Rows.Count);
            }
        }

        [Fact]
        public void Read_GoesOnWithoutNames_WhenTheNameMapRootLiesOutsideItsHeap()
        {
            // The file is left unpermuted, so the byte written below lands as plain data.
            string path = Sample.Write(permute: false);
            byte[] pst = File.ReadAllBytes(path);
            pst[17] = 0x04; // the name map's first block: its table root becomes hid 0x440
            File.WriteAllBytes(path, pst);

            DataTable contacts = Sample.Read(path).Contacts;

            // Named properties are lost, but Read still finds every item.
            Assert.Equal(new[] { "Ada", "Charles", "" }, contacts.Rows.Cast<DataRow>().Select(r => r["First Name"].ToString()));
            Assert.False(contacts.Columns.Contains("Favourite Colour"));
        }

        [Fact]
        public void Read_DecodesAnsiStrings_InTheHeapOrInASubnode()
        {
            Encoding ansi = Encoding.GetEncoding(1252);
            PstBuilder pst = new PstBuilder(true);
            // The body is stored as ANSI bytes in subnode 0x3F.
            long body = pst.AddSubnode(0x3F, ansi.GetBytes(Sample.Body + "Café"));
            // Both 0x001E strings are ANSI: the first name is held in the heap, and the body
            // points to the subnode through Inline.
            pst.AddItem(0x200024, new[]
            {
                PstBuilder.Text(0x001A, "IPM.Contact"), new PstBuilder.Prop { Id = 0x3A06, Type = 0x001E, Data = ansi.GetBytes("Zoë") },
                new PstBuilder.Prop { Id = 0x1000, Type = 0x001E, Inline = 0x3F }
            }, body, false);
            string path = Path.Combine(Sample.NewFolder(), "ansi.pst");
            pst.Save(path);

            DataRow zoe = Sample.Read(path).Contacts.Rows[0];

            Assert.Equal("Zoë", zoe["First Name"]);
            Assert.Equal(Sample.Body + "Café", zoe["Plain Text Email Body"]);
        }

        /// <summary>
        /// Returns the column names in ordinal order, so comparing two results also checks column
        /// order.
        /// </summary>
        private static string[] Names(DataTable table)
        {
            return table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
        }
    }
}
