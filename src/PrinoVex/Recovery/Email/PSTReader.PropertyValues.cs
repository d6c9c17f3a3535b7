/*
 * Turns PST property-table entries into string or byte values. ResolvePropertyLocation first
 * decides whether an entry's data sits in a sub-node byte array or inside one of the context's
 * heap pages, and records that on the entry. Each Read*Value method calls it and then decodes from
 * whichever place it found. A heap allocation's position comes from the heapPageMaps offsets
 * table, with its size taken as the gap to the next offset, while its bytes are read from the
 * heapPages array with the same index. Every reader starts from a default result (0, an empty
 * string or an empty array) and keeps that default whenever its checks on the resolved location
 * fail.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using PrinoVex.Email;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader
    {
        /// <summary>
        /// Resolves where a property's value lives and fills in Size, DataBeginOffset, BlockIndex and
        /// bigValue on the entry, in place; the Read*Value methods depend on this running first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private void ResolvePropertyLocation(ref DescriptorEntry.Properties context, ref DescriptorEntry.Properties.PropertyEntry entry)
        {
            // A low nibble of all ones marks a value held in a sub-node, looked up by the full
            // reference. When SubNodes is null or has no such key, the entry is left exactly as it
            // was.
            if ((entry.refValue & 15) == 15)
            {
                DescriptorEntry.Properties.RecordPropertyIndexData subNode;
                subNode = default(DescriptorEntry.Properties.RecordPropertyIndexData);
                if (context.SubNodes!=null && context.SubNodes.TryGetValue(entry.refValue, out subNode))
                {
                    // A matched sub-node with null recordValue leaves Size at 0 and bigValue as it was.
                    entry.Size = 0;
                    if (subNode.recordValue != null)
                    {
                        entry.Size = subNode.recordValue.Length;
                        entry.bigValue = subNode.recordValue;
                    }
                }
                return;
            }
            // This heap path sets DataBeginOffset and Size but never touches bigValue, which the
            // readers test to choose between the heap and the sub-node.
            if (entry.refValue != 0)
            {
                int blockIndex = -1;
                int allocationIndex = -1;
                int start = 0;
                int end = 0;
                // Splits the reference into a block index and an allocation index; both stay -1
                // unless GetvaluesFromRef sets them.
                GetvaluesFromRef(entry.refValue, ref blockIndex, ref allocationIndex);
                if (blockIndex >= 0 && blockIndex < context.heapPageMaps.Count)
                {
                    if (allocationIndex >= 0 && allocationIndex < ((DescriptorEntry.Properties.RecordOffsets)context.heapPageMaps[blockIndex]).Offsets.Count)
                    {
                        // For example, Offsets [12, 40, 72] with allocation 1 give start 40 and
                        // end 72, so Size is 32. The last allocation has no following offset, so
                        // end stays equal to start and Size becomes 0.
                        start = (int)((DescriptorEntry.Properties.RecordOffsets)context.heapPageMaps[blockIndex]).Offsets[allocationIndex];
                        end = start;
                        if (allocationIndex + 1 < ((DescriptorEntry.Properties.RecordOffsets)context.heapPageMaps[blockIndex]).Offsets.Count)
                        {
                            end = (int)((DescriptorEntry.Properties.RecordOffsets)context.heapPageMaps[blockIndex]).Offsets[allocationIndex + 1];
                        }
                    }
                    // BlockIndex is written only for an in-range block, so an out-of-range one
                    // leaves any earlier BlockIndex in place.
                    entry.BlockIndex = (short)blockIndex;
                }
                // DataBeginOffset is 0 when either index was out of range; callers still check the block
                // bounds before reading.
                entry.DataBeginOffset = start;
                if (end > start)
                {
                    entry.Size = end - start;
                    return;
                }
                entry.Size = 0;
                return;
            }
            // A zero reference clears bigValue and leaves Size, DataBeginOffset and BlockIndex unchanged.
            entry.bigValue = null;
        }
        [MethodImpl(MethodImplOptions.NoInlining)] private void ReadInt64Value(ref DescriptorEntry.Properties context, ref DescriptorEntry.Properties.PropertyEntry entry, ref string value)
        {
            Int64 number = 0L;
            ResolvePropertyLocation(ref context, ref entry);
            // The 8 bytes are read only when the entry resolved to the heap with a nonzero size
            // and the bytes lie inside the page. Otherwise, including for sub-node values, the
            // result is "0".
            if (entry.bigValue == null && entry.BlockIndex >= 0 && entry.BlockIndex < context.heapPages.Count && entry.DataBeginOffset >= 0L && entry.Size > 0 && entry.DataBeginOffset + 8 < ((byte[])context.heapPages[entry.BlockIndex]).Length)
            {
                number = BitConverter.ToInt64((byte[])context.heapPages[entry.BlockIndex], (int)entry.DataBeginOffset);
            }
            value = number.ToString();
        }
        [MethodImpl(MethodImplOptions.NoInlining)] private void ReadTimeValue(ref DescriptorEntry.Properties context, ref DescriptorEntry.Properties.PropertyEntry entry, ref string value)
        {
            Int64 number = 0L;
            ResolvePropertyLocation(ref context, ref entry);
            if (entry.bigValue == null && entry.BlockIndex >= 0 && entry.BlockIndex < context.heapPages.Count && entry.DataBeginOffset >= 0L && entry.Size > 0 && entry.DataBeginOffset + 8 < ((byte[])context.heapPages[entry.BlockIndex]).Length)
            {
                number = BitConverter.ToInt64((byte[])context.heapPages[entry.BlockIndex], (int)entry.DataBeginOffset);
            }
            // FromFileTime treats the number as 100-nanosecond ticks since 1601 UTC and converts
            // it to local time, so a failed read gives the local time of the start of 1601. A
            // negative number throws ArgumentOutOfRangeException. The text follows the current
            // culture's format.
            DateTime timestamp = DateTime.FromFileTime(number);
            value = timestamp.ToString();
        }
        [MethodImpl(MethodImplOptions.NoInlining)] private void ReadUInt64Value(ref DescriptorEntry.Properties context, ref DescriptorEntry.Properties.PropertyEntry entry, ref string value)
        {
            UInt64 number = 0;
            ResolvePropertyLocation(ref context, ref entry);
            // Same checks as ReadInt64Value, but the 8 bytes are taken as unsigned, so the text
            // never has a minus sign.
            if (entry.bigValue == null && entry.BlockIndex >= 0 && entry.BlockIndex < context.heapPages.Count && entry.DataBeginOffset >= 0L && entry.Size > 0 && entry.DataBeginOffset + 8 < ((byte[])context.heapPages[entry.BlockIndex]).Length)
            {
                number = BitConverter.ToUInt64((byte[])context.heapPages[entry.BlockIndex], (int)entry.DataBeginOffset);
            }
            value = number.ToString();
        }
        [MethodImpl(MethodImplOptions.NoInlining)] private void ReadAnsiStringValue(ref DescriptorEntry.Properties context, ref DescriptorEntry.Properties.PropertyEntry entry, ref string value)
        {
            value = "";
            ResolvePropertyLocation(ref context, ref entry);
            // Unlike the numeric readers, this has no Size > 0 test, so a zero-size heap entry
            // decodes to an empty string.
            if (entry.bigValue == null && entry.BlockIndex >= 0 && entry.BlockIndex < context.heapPages.Count && entry.DataBeginOffset >= 0L && entry.DataBeginOffset + entry.Size < ((byte[])context.heapPages[entry.BlockIndex]).Length)
            {
                // ANSI strings are decoded with the Western Windows code page, 1252.
                value = Encoding.GetEncoding(1252).GetString((byte[])context.heapPages[entry.BlockIndex], (int)entry.DataBeginOffset, entry.Size);
            }
            // A value too large for the heap is stored in a sub-node.
            if (entry.bigValue != null)
            {
                // On the sub-node path Size was set to this array's length, so the whole array is
                // decoded.
                value = Encoding.GetEncoding(1252).GetString(entry.bigValue, 0, entry.Size);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)] private void ReadUnicodeStringValue(ref DescriptorEntry.Properties context, ref DescriptorEntry.Properties.PropertyEntry entry, ref string value)
        {
            value = "";
            ResolvePropertyLocation(ref context, ref entry);
            if (entry.bigValue == null && entry.BlockIndex >= 0 && entry.BlockIndex < context.heapPages.Count && entry.DataBeginOffset >= 0L && entry.DataBeginOffset + entry.Size < ((byte[])context.heapPages[entry.BlockIndex]).Length)
            {
                // UTF-16 little-endian uses two bytes per character, so Size 10 yields 5
                // characters.
                value = Encoding.Unicode.GetString((byte[])context.heapPages[entry.BlockIndex], (int)entry.DataBeginOffset, entry.Size);
                return;
            }
            if (entry.bigValue != null)
            {
                value = Encoding.Unicode.GetString(entry.bigValue, 0, entry.Size);
            }
        }
        /// <summary>
        /// Decodes exactly as ReadTimeValue does: a FILETIME read from the heap and shown as local
        /// time, defaulting to the start of 1601 when the checks fail.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private void ReadDateValue(ref DescriptorEntry.Properties context, ref DescriptorEntry.Properties.PropertyEntry entry, ref string value)
        {
            Int64 number = 0L;
            ResolvePropertyLocation(ref context, ref entry);
            if (entry.bigValue == null && entry.BlockIndex >= 0 && entry.BlockIndex < context.heapPages.Count && entry.DataBeginOffset >= 0L && entry.Size > 0 && entry.DataBeginOffset + 8 < ((byte[])context.heapPages[entry.BlockIndex]).Length)
            {
                number = BitConverter.ToInt64((byte[])context.heapPages[entry.BlockIndex], (int)entry.DataBeginOffset);
            }
            DateTime timestamp = DateTime.FromFileTime(number);
            value = timestamp.ToString();
        }
        [MethodImpl(MethodImplOptions.NoInlining)] private void ReadGuidValue(ref DescriptorEntry.Properties context, ref DescriptorEntry.Properties.PropertyEntry entry, ref string value)
        {
            Guid guid;
            byte[] guidBytes = new byte[16];
            value = "";
            ResolvePropertyLocation(ref context, ref entry);
            // Only Size > 0 is tested, and exactly 16 bytes are copied whatever Size holds. A GUID
            // held in a sub-node leaves the result empty.
            if (entry.bigValue == null && entry.BlockIndex >= 0 && entry.BlockIndex < context.heapPages.Count && entry.DataBeginOffset >= 0L && entry.Size > 0 && entry.DataBeginOffset + 16 < ((byte[])context.heapPages[entry.BlockIndex]).Length)
            {
                Array.Copy((byte[])context.heapPages[entry.BlockIndex], (int)entry.DataBeginOffset, guidBytes, 0, 16);
                // The Guid(byte[]) constructor reads the first three fields as little-endian, so
                // those groups in the string show the raw bytes in reverse order.
                guid = new Guid(guidBytes);
                value = guid.ToString();
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)] private void ReadBinaryValue(ref DescriptorEntry.Properties context, ref DescriptorEntry.Properties.PropertyEntry entry, ref byte[] value)
        {
            value = new byte[0];
            ResolvePropertyLocation(ref context, ref entry);
            // The heap branch copies Size bytes into a new array, so the caller's result is
            // independent of the heap page.
            if (entry.bigValue == null && entry.BlockIndex >= 0 && entry.BlockIndex < context.heapPages.Count && entry.DataBeginOffset >= 0L && entry.Size > 0 && entry.DataBeginOffset + entry.Size < ((byte[])context.heapPages[entry.BlockIndex]).Length)
            {
                value = new byte[entry.Size];
                Array.Copy((byte[])context.heapPages[entry.BlockIndex], (int)entry.DataBeginOffset, value, 0, entry.Size);
                return;
            }
            if (entry.bigValue != null)
            {
                // Returns the sub-node's array itself, not a copy, so changes to it also change
                // the entry's bigValue.
                value = entry.bigValue;
            }
        }
    }
}
