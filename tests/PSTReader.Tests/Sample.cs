/*
 * Builds the test PST with PstBuilder and saves it into a new temp folder. A name-map item comes
 * first: three entries and a names stream, which the contacts then use through ids 0x8000 to
 * 0x8002. Write's flags turn off permutation, split Charles's heap with an XBLOCK, or spoil that
 * heap and add a node whose data block is missing. Read opens a path and fails the test if
 * PSTReader.Read returns false.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using static PrinoVex.Recovery.Email.Tests.PstBuilder;

namespace PrinoVex.Recovery.Email.Tests
{
    /// <summary>
    /// The test PST: the name-to-id map, two contacts, a distribution list and a note.
    /// </summary>
    internal static class Sample
    {
        internal static readonly DateTime AdaBirthday = new DateTime(1815, 12, 10, 12, 0, 0, DateTimeKind.Utc);
        internal static readonly DateTime CharlesBirthday = new DateTime(1791, 12, 26, 12, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// 32 characters repeated 100 times give 3200 characters, or 6400 bytes as UTF-16.
        /// </summary>
        internal static readonly string Body = string.Concat(Enumerable.Repeat("Notes on the analytical engine. ", 100));

        /// <summary>
        /// Writes the test PST. xblock stores the second contact's heap in two pages joined by an
        /// XBLOCK; damaged spoils that contact's heap and adds a node whose data block is missing.
        /// </summary>
        internal static string Write(bool permute = true, bool xblock = false, bool damaged = false)
        {
            PstBuilder pst = new PstBuilder(permute);
            // Named properties 0x8000, 0x8001 and 0x8002: LIDs 0x8083 and 0x8005, then a string name.
            MemoryStream entries = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(entries);
            // Each entry is a four-byte value followed by two shorts.
            writer.Write(0x8083); writer.Write((short)6); writer.Write((short)0);
            writer.Write(0x8005); writer.Write((short)6); writer.Write((short)1);
            writer.Write(0); writer.Write((short)5); writer.Write((short)2);
            byte[] name = Encoding.Unicode.GetBytes("Favourite Colour");
            // The names stream is a four-byte byte count followed by the UTF-16 name: 16
            // characters give a prefix of 32.
            byte[] names = BitConverter.GetBytes(name.Length).Concat(name).ToArray();
            pst.AddItem(0x61, new[] { Binary(0x0003, entries.ToArray()), Binary(0x0004, names) }, 0, false);

            // The subnode id 0x3F is what the body property's Inline value points to.
            long body = pst.AddSubnode(0x3F, Encoding.Unicode.GetBytes(Body));
            pst.AddItem(0x200024, new[]
            {
                Text(0x001A, "IPM.Contact"), Text(0x3A06, "Ada"), Text(0x3A11, "Lovelace"), Text(0x3A08, "+44 20 7946 0001"),
                Time(0x3A42, AdaBirthday), Text(0x8000, "ada@example.org"), Text(0x8001, "Ada Lovelace"),
                new Prop { Id = 0x1000, Type = 0x001F, Inline = 0x3F }
            }, body, false);
            // Charles's node id is kept so that Damage can spoil that item's heap.
            long charles = pst.AddItem(0x200044, new[]
            {
                Text(0x001A, "IPM.Contact"), Text(0x3A06, "Charles"), Text(0x3A11, "Babbage"), Text(0x3A08, "+44 20 7946 0002"),
                Time(0x3A42, CharlesBirthday), Text(0x8000, "charles@example.org"), Text(0x8002, "Green"), Text(0x6701, "Gold member")
            }, 0, xblock);
            pst.AddItem(0x200064, new[] { Text(0x001A, "IPM.DistList"), Text(0x8001, "Project Team") }, 0, false);
            // The note gives Read an item that is not a contact, which it must leave out of
            // Contacts.
            pst.AddItem(0x200084, new[] { Text(0x001A, "IPM.Note"), Text(0x0037, "Lunch") }, 0, false);
            if (damaged)
            {
                pst.Damage(charles);
                // This added node has no data block in the file, which Read has to get past.
                pst.AddNode(0x2000A4, 0x7FFC, 0);
            }
            string path = Path.Combine(NewFolder(), "contacts.pst");
            pst.Save(path);
            return path;
        }

        internal static PSTReader Read(string path)
        {
            PSTReader reader = new PSTReader();
            Assert.True(reader.Read(path));
            return reader;
        }

        internal static string NewFolder()
        {
            // A GUID in "N" format gives every call its own folder, so the files of different
            // tests never collide.
            string folder = Path.Combine(Path.GetTempPath(), "PSTReaderTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
