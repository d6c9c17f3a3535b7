using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PrinoVex.Recovery.Email.Tests
{
    /// <summary>
    /// Builds small Unicode PST files as ../shared/PST-LAYOUT.md describes them: data blocks,
    /// subnode lists and XBLOCKs, then the block-table and node-table leaf pages that locate them.
    /// Data blocks are permute-encoded, as Outlook writes them by default, or stored plain.
    /// </summary>
    internal sealed class PstBuilder
    {
        /// <summary>
        /// mpbbR of [MS-PST] section 5.1, the table that encodes a byte.
        /// </summary>
        private static readonly byte[] MpbbR = FromHex(
            "41361362A8216EBBF416CC047F64E85D1EF2CB2A74C55E35D295479E962D9A884C7D843FDBAC31B6485FF6C4D8398BE7" +
            "233B388EC8C1DF25B120A546604E9CFBAAD35651457C550007C92B9D859B09A08FADB30F63AB894BD7A7155A716642BF" +
            "264A6B98FAEA7753B270052CFD593A867ECE06EB827857C78D43AFB41CD45BCDE2E9274FC3087280CFB0EFF5286DBE30" +
            "4D3492D50E3C2232E5E4F99FC2D10A8112E1EE918376E397E6618A1779A4B7DC907A5C8C02A6CA69DE501A1193B95287" +
            "58FCED1D37491B6AE0293399BD6CD994F340546FF0C673B8D63E6518441FDD6710F10C19ECAE03A1147BA90BFFF8A3C0" +
            "A201F72EBC2468750DFEBA2FB5D0DA3D");

        private readonly bool permute;
        private readonly List<byte[]> blocks = new List<byte[]>();
        private readonly List<long> bids = new List<long>();
        private readonly List<long[]> nodes = new List<long[]>();

        internal PstBuilder(bool permute)
        {
            this.permute = permute;
        }

        /// <summary>
        /// One property record: its id and type, and either an inline value (or a subnode nid) or
        /// the bytes of a value that is stored in its own heap allocation.
        /// </summary>
        internal struct Prop
        {
            internal int Id;
            internal int Type;
            internal int Inline;
            internal byte[] Data;
        }

        internal static Prop Text(int id, string value)
        {
            return new Prop { Id = id, Type = 0x001F, Data = Encoding.Unicode.GetBytes(value) };
        }

        internal static Prop Time(int id, DateTime utc)
        {
            return new Prop { Id = id, Type = 0x0040, Data = BitConverter.GetBytes(utc.ToFileTimeUtc()) };
        }

        internal static Prop Binary(int id, byte[] value)
        {
            return new Prop { Id = id, Type = 0x0102, Data = value };
        }

        internal long AddBlock(byte[] data, bool encode, bool isInternal)
        {
            byte[] stored = (byte[])data.Clone();
            for (int i = 0; encode && permute && i < stored.Length; i++)
            {
                stored[i] = MpbbR[stored[i]];
            }
            long bid = (blocks.Count + 1) * 4 + (isInternal ? 2 : 0);
            blocks.Add(stored);
            bids.Add(bid);
            return bid;
        }

        internal void AddNode(int nid, long bidData, long bidSub)
        {
            nodes.Add(new long[] { nid, bidData, bidSub });
        }

        /// <summary>
        /// Adds a subnode list holding one subnode whose data is the given bytes.
        /// </summary>
        internal long AddSubnode(int nid, byte[] data)
        {
            long bidData = AddBlock(data, true, false);
            byte[] list = new byte[32];
            list[0] = 0x02;
            list[2] = 1;
            BitConverter.GetBytes(nid).CopyTo(list, 8);
            BitConverter.GetBytes(bidData).CopyTo(list, 16);
            return AddBlock(list, false, true);
        }

        /// <summary>
        /// Adds an item's property context as a heap in one data block. With xblock its values go
        /// to a second heap page, the first page is padded with an 8000-byte entry id, and an
        /// XBLOCK joins the two pages.
        /// </summary>
        internal long AddItem(int nid, Prop[] props, long bidSub, bool xblock)
        {
            List<Prop> all = new List<Prop>(props);
            if (xblock)
            {
                all.Add(Binary(0x0FFF, new byte[8000]));
            }
            byte[] records = new byte[8 * all.Count];
            List<byte[]> page0 = new List<byte[]> { new byte[] { 0xB5, 2, 6, 0, 0x40, 0, 0, 0 }, records };
            List<byte[]> page1 = new List<byte[]>();
            for (int i = 0; i < all.Count; i++)
            {
                int value = all[i].Inline;
                if (all[i].Data != null)
                {
                    int page = xblock && i < props.Length ? 1 : 0;
                    List<byte[]> allocations = page == 1 ? page1 : page0;
                    allocations.Add(all[i].Data);
                    value = (page << 16) | (allocations.Count << 5);
                }
                BitConverter.GetBytes((short)all[i].Id).CopyTo(records, 8 * i);
                BitConverter.GetBytes((short)all[i].Type).CopyTo(records, 8 * i + 2);
                BitConverter.GetBytes(value).CopyTo(records, 8 * i + 4);
            }
            long bid = AddBlock(Heap(page0, true), true, false);
            if (xblock)
            {
                long bid0 = bid;
                long bid1 = AddBlock(Heap(page1, false), true, false);
                byte[] array = new byte[24];
                array[0] = 0x01;
                array[1] = 0x01;
                array[2] = 2;
                BitConverter.GetBytes(blocks[blocks.Count - 2].Length + blocks[blocks.Count - 1].Length).CopyTo(array, 4);
                BitConverter.GetBytes(bid0).CopyTo(array, 8);
                BitConverter.GetBytes(bid1).CopyTo(array, 16);
                bid = AddBlock(array, false, true);
            }
            AddNode(nid, bid, bidSub);
            return bid;
        }

        /// <summary>
        /// Spoils the heap-page map offset of the data block with the given id.
        /// </summary>
        internal void Damage(long bid)
        {
            blocks[bids.IndexOf(bid)][0] ^= 0xFF;
        }

        internal void Save(string path)
        {
            MemoryStream file = new MemoryStream();
            List<long> offsets = new List<long>();
            foreach (byte[] block in blocks)
            {
                offsets.Add(file.Position);
                file.Write(block, 0, block.Length);
            }
            for (int first = 0; first < blocks.Count; first += 20)
            {
                byte[] page = new byte[512];
                int count = Math.Min(20, blocks.Count - first);
                for (int i = 0; i < count; i++)
                {
                    BitConverter.GetBytes(bids[first + i]).CopyTo(page, 24 * i);
                    BitConverter.GetBytes(offsets[first + i]).CopyTo(page, 24 * i + 8);
                    BitConverter.GetBytes((short)blocks[first + i].Length).CopyTo(page, 24 * i + 16);
                    page[24 * i + 18] = 2;
                }
                Trailer(page, count, 20, 24, 0x80);
                file.Write(page, 0, page.Length);
            }
            for (int first = 0; first < nodes.Count; first += 15)
            {
                byte[] page = new byte[512];
                int count = Math.Min(15, nodes.Count - first);
                for (int i = 0; i < count; i++)
                {
                    BitConverter.GetBytes((int)nodes[first + i][0]).CopyTo(page, 32 * i);
                    BitConverter.GetBytes(nodes[first + i][1]).CopyTo(page, 32 * i + 8);
                    BitConverter.GetBytes(nodes[first + i][2]).CopyTo(page, 32 * i + 16);
                }
                Trailer(page, count, 15, 32, 0x81);
                file.Write(page, 0, page.Length);
            }
            File.WriteAllBytes(path, file.ToArray());
        }

        private static void Trailer(byte[] page, int count, int max, int size, byte type)
        {
            page[488] = (byte)count;
            page[489] = (byte)max;
            page[490] = (byte)size;
            page[496] = type;
            page[497] = type;
        }

        /// <summary>
        /// Lays out heap allocations after the heap header (first page) or the page header, then
        /// the page map: cAlloc, cFree and the allocation offsets.
        /// </summary>
        private static byte[] Heap(List<byte[]> allocations, bool first)
        {
            List<int> starts = new List<int> { first ? 12 : 2 };
            foreach (byte[] allocation in allocations)
            {
                starts.Add(starts[starts.Count - 1] + allocation.Length);
            }
            MemoryStream heap = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(heap);
            writer.Write((short)starts[starts.Count - 1]);
            if (first)
            {
                writer.Write(new byte[] { 0xEC, 0xBC, 0x20, 0, 0, 0, 0, 0, 0, 0 });
            }
            allocations.ForEach(writer.Write);
            writer.Write((short)allocations.Count);
            writer.Write((short)0);
            starts.ForEach(start => writer.Write((short)start));
            return heap.ToArray();
        }

        private static byte[] FromHex(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            }
            return bytes;
        }
    }
}
