using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader
    {
        /// <summary>
        /// Resolves where a property's value lives and fills in Size, Offset, BlockIndex and
        /// InlineData on the entry, in place; the Read*Value methods depend on this running first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private void ResolvePropertyLocation(ref PstFormat.PropertyContext context, ref PstFormat.PropertyContext.PropertyEntry entry)
        {
            // A reference whose low four bits are all set is looked up by that full reference in
            // the sub-node table rather than in the heap.
            if ((entry.ValueReference & 15) == 15)
            {
                PstFormat.PropertyContext.SubNodeData subNode;
                subNode = default(PstFormat.PropertyContext.SubNodeData);
                if (context.SubNodes!=null && context.SubNodes.TryGetValue(entry.ValueReference, out subNode))
                {
                    // A matched sub-node with null Data leaves Size at 0 and InlineData as it was.
                    entry.Size = 0;
                    if (subNode.Data != null)
                    {
                        entry.Size = subNode.Data.Length;
                        entry.InlineData = subNode.Data;
                    }
                }
                // Returns whether or not the lookup matched, so a sub-node reference never falls
                // through to the heap path.
                return;
            }
            if (entry.ValueReference != 0)
            {
                int blockIndex = -1;
                int allocationIndex = -1;
                int start = 0;
                int end = 0;
                // Splits the reference into a block index and an allocation index; both stay -1
                // unless SplitHeapId sets them.
                SplitHeapId(entry.ValueReference, ref blockIndex, ref allocationIndex);
                if (blockIndex >= 0 && blockIndex < context.HeapPageMaps.Count)
                {
                    if (allocationIndex >= 0 && allocationIndex < ((PstFormat.PropertyContext.HeapPageMap)context.HeapPageMaps[blockIndex]).AllocationOffsets.Count)
                    {
                        start = (int)((PstFormat.PropertyContext.HeapPageMap)context.HeapPageMaps[blockIndex]).AllocationOffsets[allocationIndex];
                        end = start;
                        // The next allocation's offset marks the end of this one; for the last
                        // allocation end stays equal to start, so Size comes out 0.
                        if (allocationIndex + 1 < ((PstFormat.PropertyContext.HeapPageMap)context.HeapPageMaps[blockIndex]).AllocationOffsets.Count)
                        {
                            end = (int)((PstFormat.PropertyContext.HeapPageMap)context.HeapPageMaps[blockIndex]).AllocationOffsets[allocationIndex + 1];
                        }
                    }
                    // Set whenever the block index is in range, even if the allocation index is
                    // not.
                    entry.BlockIndex = (short)blockIndex;
                }
                // Offset is 0 when either index was out of range; callers still check the block
                // bounds before reading.
                entry.Offset = start;
                if (end > start)
                {
                    entry.Size = end - start;
                    return;
                }
                entry.Size = 0;
                return;
            }
            // A zero reference clears InlineData and leaves Size, Offset and BlockIndex unchanged.
            entry.InlineData = null;
        }
        [MethodImpl(MethodImplOptions.NoInlining)] private void ReadInt64Value(ref PstFormat.PropertyContext context, ref PstFormat.PropertyContext.PropertyEntry entry, ref string value)
        {
            Int64 number = 0L;
            ResolvePropertyLocation(ref context, ref entry);
            // The read runs only when the value sits in a heap block; if the checks fail, number
            // stays 0 and the result is "0".
            if (entry.InlineData == null && entry.BlockIndex >= 0 && entry.BlockIndex < context.HeapBlocks.Count && entry.Offset >= 0L && entry.Offset + 8 < ((byte[])context.HeapBlocks[entry.BlockIndex]).Length)
            {
                number = BitConverter.ToInt64((byte[])context.HeapBlocks[entry.BlockIndex], (int)entry.Offset);
            }
            value = number.ToString();
        }
        [MethodImpl(MethodImplOptions.NoInlining)] private void ReadTimeValue(ref PstFormat.PropertyContext context, ref PstFormat.PropertyContext.PropertyEntry entry, ref string value)
        {
            Int64 number = 0L;
            ResolvePropertyLocation(ref context, ref entry);
            // The strict less-than also rejects a value whose eight bytes end exactly at the end
            // of the block.
            if (entry.InlineData == null && entry.BlockIndex >= 0 && entry.BlockIndex < context.HeapBlocks.Count && entry.Offset >= 0L && entry.Offset + 8 < ((byte[])context.HeapBlocks[entry.BlockIndex]).Length)
            {
                number = BitConverter.ToInt64((byte[])context.HeapBlocks[entry.BlockIndex], (int)entry.Offset);
            }
            // The number is read as a FILETIME, so a failed read gives 0 and then the local time
            // of 1601-01-01, not an empty string.
            DateTime timestamp = DateTime.FromFileTime(number);
            value = timestamp.ToString();
        }
        [MethodImpl(MethodImplOptions.NoInlining)] private void ReadUInt64Value(ref PstFormat.PropertyContext context, ref PstFormat.PropertyContext.PropertyEntry entry, ref string value)
        {
            UInt64 number = 0;
            ResolvePropertyLocation(ref context, ref entry);
            if (entry.InlineData == null && entry.BlockIndex >= 0 && entry.BlockIndex < context.HeapBlocks.Count && entry.Offset >= 0L && entry.Offset + 8 < ((byte[])context.HeapBlocks[entry.BlockIndex]).Length)
            {
                number = BitConverter.ToUInt64((byte[])context.HeapBlocks[entry.BlockIndex], (int)entry.Offset);
            }
            value = number.ToString();
        }
        [MethodImpl(MethodImplOptions.NoInlining)] private void ReadAnsiStringValue(ref PstFormat.PropertyContext context, ref PstFormat.PropertyContext.PropertyEntry entry, ref string value)
        {
            value = "";
            ResolvePropertyLocation(ref context, ref entry);
            // Inline sub-node data is not read here, so an ANSI value stored in a sub-node comes
            // back as "".
            if (entry.InlineData == null && entry.BlockIndex >= 0 && entry.BlockIndex < context.HeapBlocks.Count && entry.Offset >= 0L && entry.Offset + entry.Size < ((byte[])context.HeapBlocks[entry.BlockIndex]).Length)
            {
                // Encoding.ASCII replaces bytes above 0x7F with '?'.
                value = Encoding.ASCII.GetString((byte[])context.HeapBlocks[entry.BlockIndex], (int)entry.Offset, entry.Size);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)] private void ReadUnicodeStringValue(ref PstFormat.PropertyContext context, ref PstFormat.PropertyContext.PropertyEntry entry, ref string value)
        {
            value = "";
            ResolvePropertyLocation(ref context, ref entry);
            // Size is a byte count; UTF-16 uses two bytes per character, so 10 bytes give five
            // characters.
            if (entry.InlineData == null && entry.BlockIndex >= 0 && entry.BlockIndex < context.HeapBlocks.Count && entry.Offset >= 0L && entry.Offset + entry.Size < ((byte[])context.HeapBlocks[entry.BlockIndex]).Length)
            {
                value = Encoding.Unicode.GetString((byte[])context.HeapBlocks[entry.BlockIndex], (int)entry.Offset, entry.Size);
                return;
            }
            // Sub-node data is read only after the heap attempt fails; its Size came from the
            // sub-node's array length.
            if (entry.InlineData != null)
            {
                value = Encoding.Unicode.GetString((byte[])entry.InlineData, 0, entry.Size);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)] private void ReadDateValue(ref PstFormat.PropertyContext context, ref PstFormat.PropertyContext.PropertyEntry entry, ref string value)
        {
            Int64 number = 0L;
            ResolvePropertyLocation(ref context, ref entry);
            if (entry.InlineData == null && entry.BlockIndex >= 0 && entry.BlockIndex < context.HeapBlocks.Count && entry.Offset >= 0L && entry.Offset + 8 < ((byte[])context.HeapBlocks[entry.BlockIndex]).Length)
            {
                number = BitConverter.ToInt64((byte[])context.HeapBlocks[entry.BlockIndex], (int)entry.Offset);
            }
            DateTime timestamp = DateTime.FromFileTime(number);
            value = timestamp.ToString();
        }
        [MethodImpl(MethodImplOptions.NoInlining)] private void ReadGuidValue(ref PstFormat.PropertyContext context, ref PstFormat.PropertyContext.PropertyEntry entry, ref string value)
        {
            Guid guid;
            byte[] guidBytes = new byte[16];
            value = "";
            ResolvePropertyLocation(ref context, ref entry);
            // Needs 16 bytes plus at least one more after them in the block; otherwise value stays
            // "".
            if (entry.InlineData == null && entry.BlockIndex >= 0 && entry.BlockIndex < context.HeapBlocks.Count && entry.Offset >= 0L && entry.Offset + 16 < ((byte[])context.HeapBlocks[entry.BlockIndex]).Length)
            {
                Array.Copy((byte[])context.HeapBlocks[entry.BlockIndex], (int)entry.Offset, guidBytes, 0, 16);
                guid = new Guid(guidBytes);
                value = guid.ToString();
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)] private void ReadBinaryValue(ref PstFormat.PropertyContext context, ref PstFormat.PropertyContext.PropertyEntry entry, ref byte[] value)
        {
            // Returns an empty array, not null, when nothing could be read.
            value = new byte[0];
            ResolvePropertyLocation(ref context, ref entry);
            // Size must be positive here, so a zero-length heap value also falls back to the empty
            // array.
            if (entry.InlineData == null && entry.BlockIndex >= 0 && entry.BlockIndex < context.HeapBlocks.Count && entry.Offset >= 0L && entry.Size > 0 && entry.Offset + entry.Size < ((byte[])context.HeapBlocks[entry.BlockIndex]).Length)
            {
                value = new byte[entry.Size];
                Array.Copy((byte[])context.HeapBlocks[entry.BlockIndex], (int)entry.Offset, value, 0, entry.Size);
                return;
            }
            if (entry.InlineData != null)
            {
                // Returns the sub-node's array itself, not a copy, so changes to it also change
                // the entry's InlineData.
                value = (byte[])entry.InlineData;
            }
        }
    }
}
