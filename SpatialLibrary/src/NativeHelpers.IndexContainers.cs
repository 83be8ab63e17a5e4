/*
 * Low-level helpers over raw memory for the spatial index's containers. They cover copy, fill and
 * move routines for arrays of Entry and long pointers, and field accessors, initialisers and
 * release routines for node vectors, self-linked records, reference counters and iterators. Fields
 * are read and written at fixed byte offsets through int casts of pointers. The move routines copy
 * with memmove_s and return the end of the written range (forward) or its start (backward), so
 * callers can chain them. The node vector keeps first, last and end-of-storage addresses at
 * offsets 12, 16 and 20, with 12-byte records. NodeVectorReserve sets those addresses, the count,
 * access and iterator helpers read them, and NodeVectorClear destroys the records and zeroes the
 * addresses again.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SpatialIndex.RTree.BulkLoader;
using SpatialIndex.StorageManager;
using Tools;
using Entry = SpatialIndex.StorageManager.MemoryStorageManager.Entry;
using BufferEntry = SpatialIndex.StorageManager.Buffer.Entry;

internal partial class NativeHelpers
{
    /// <summary>
    /// Writes the pointer held in *_Val into _Count consecutive slots starting at _First, so every
    /// slot aliases the same Entry. A count of 0 writes nothing, and a count of 3 fills _First[0]
    /// to _First[2].
    /// </summary>
    internal static unsafe void FillNCopies(Entry** _First, uint _Count, Entry** _Val, std.EntryAllocator* _Al)
    {
        for (; _Count > 0u; _Count--, _First++)
        {
            *_First = *_Val;
        }
    }

    /// <summary>
    /// The body is empty, so a call leaves the slots in [_First, _Last) and the Entry objects they
    /// point at as they were.
    /// </summary>
    internal static unsafe void DestroyRange(Entry** _First, Entry** _Last, std.EntryAllocator* _Al)
    {
    }

    /// <summary>
    /// Copies the Entry pointers in [_First, _Last) to _Ptr as one block. It returns the slot just
    /// past the last one written, so a caller can keep appending there.
    /// </summary>
    internal static unsafe Entry** MoveRangeEntryForward(std.AllocatorRef* allocator, Entry** _First, Entry** _Last, Entry** _Ptr)
    {
        // Pointer subtraction yields an element count, not bytes. A range with _Last before _First
        // would wrap when cast to uint, so callers pass an ordered range.
        uint count = (uint)(_Last - _First);
        // The element count is scaled to bytes for memmove_s. With 4-byte pointers, 5 entries give
        // 20 bytes.
        int bytes = (int)count * sizeof(Entry*);
        // An empty range skips the copy, and the return value is then _Ptr itself.
        if (count > 0u)
        {
            // memmove_s tolerates overlapping source and destination, so elements can be shifted
            // inside one array. The same byte count serves as both destination size and copy
            // length.
            memmove_s(_Ptr, (uint)bytes, _First, (uint)bytes);
        }
        return _Ptr + count;
    }

    /// <summary>
    /// Stores *_Val into each slot from _First up to but not including _Last. The loop ends on
    /// address equality, so _Last must lie a whole number of slots after _First.
    /// </summary>
    internal static unsafe void FillRange(Entry** _First, Entry** _Last, Entry** _Val)
    {
        for (; _First != _Last; _First++)
        {
            *_First = *_Val;
        }
    }

    /// <summary>
    /// Copies [_First, _Last) so that the copy ends just before _Dest, and returns where it now
    /// starts. Callers use this to move elements toward higher addresses without overwriting unread
    /// source.
    /// </summary>
    internal static unsafe Entry** MoveBackwardUnchecked(Entry** _First, Entry** _Last, Entry** _Dest)
    {
        int count = (int)(_Last - _First);
        int bytes = count * sizeof(Entry*);
        // The start is found by stepping back in bytes. With 4-byte pointers, 3 elements and _Dest
        // at byte 100 place the copy at bytes 88 to 100.
        Entry** dest = (Entry**)((byte*)_Dest - bytes);
        if (count > 0)
        {
            memmove_s(dest, (uint)bytes, _First, (uint)bytes);
        }
        // For an empty range dest equals _Dest, so nothing moves and _Dest comes back unchanged.
        return dest;
    }

    /// <summary>
    /// Returns the pointer it was given.
    /// </summary>
    internal static unsafe std.PointerWrapper* UncheckedPointer(std.PointerWrapper* pointer, std.EntryAllocator* allocator)
    {
        return pointer;
    }

    /// <summary>
    /// The same block copy as MoveRangeEntryForward, for arrays of long pointers. It returns _Dest
    /// advanced by the element count.
    /// </summary>
    internal static unsafe long** MoveRangeLong(long** _First, long** _Last, long** _Dest, std.LongAllocator* _Al)
    {
        uint count = (uint)(_Last - _First);
        int bytes = (int)count * sizeof(long*);
        if (count > 0u)
        {
            memmove_s(_Dest, (uint)bytes, _First, (uint)bytes);
        }
        return _Dest + count;
    }

    /// <summary>
    /// Writes the same long pointer into _Count slots, so they all share one long value.
    /// </summary>
    internal static unsafe void FillNLong(long** _First, uint _Count, long** _Val, std.LongAllocator* _Al)
    {
        for (; _Count > 0u; _Count--, _First++)
        {
            *_First = *_Val;
        }
    }

    internal static unsafe void DestroyRangeLong(long** _First, long** _Last, std.LongAllocator* _Al)
    {
    }

    /// <summary>
    /// Copies the long value itself into *_Ptr, not the pointer. A null _Ptr makes the call do
    /// nothing, and _Val is then not read.
    /// </summary>
    internal static unsafe void AssignLongPointer(long* _Ptr, long* _Val)
    {
        if (_Ptr != null)
        {
            *_Ptr = *_Val;
        }
    }

    /// <summary>
    /// Neither this method nor ReleaseLongPointerRef has a body, so neither one frees or changes
    /// the pointer.
    /// </summary>
    internal static unsafe void ReleaseLongPointer(long* _Ptr)
    {
    }

    internal static unsafe void ReleaseLongPointerRef(long** _Ptr)
    {
    }

    /// <summary>
    /// Returns the first allocator exactly as given.
    /// </summary>
    internal static unsafe std.LongAllocator* AllocatorRebind(std.LongAllocator* allocator, std.OtherAllocator* other)
    {
        return allocator;
    }

    /// <summary>
    /// The helpers in this class that accept such a tag do not read it, so the value returned here
    /// has no effect on their results.
    /// </summary>
    internal static unsafe std._Scalar_ptr_iterator_tag IteratorCategoryTag(Entry*** first, Entry*** second)
    {
        return default(std._Scalar_ptr_iterator_tag);
    }

    /// <summary>
    /// Same effect as FillNCopies; the pointer and checked tags do not change what is written.
    /// </summary>
    internal static unsafe void FillNCheckedEntry(Entry** _First, uint _Count, Entry** _Val, std.EntryAllocator* allocator, std._Scalar_ptr_iterator_tag pointerTag, std._Range_checked_iterator_tag checkedTag)
    {
        for (; _Count > 0u; _Count--, _First++)
        {
            *_First = *_Val;
        }
    }

    /// <summary>
    /// Has no body, so the range is left as it was.
    /// </summary>
    internal static unsafe void DestroyRangeTagged(Entry** _First, Entry** _Last, std.EntryAllocator* _Al, std._Scalar_ptr_iterator_tag pointerTag)
    {
    }

    /// <summary>
    /// Forward block copy of Entry pointers. Moving 4 entries returns _Dest + 4.
    /// </summary>
    internal static unsafe Entry** MoveRangeEntry(Entry** _First, Entry** _Last, Entry** _Dest, std.EntryAllocator* _Al)
    {
        uint count = (uint)(_Last - _First);
        int bytes = (int)count * sizeof(Entry*);
        if (count > 0u)
        {
            memmove_s(_Dest, (uint)bytes, _First, (uint)bytes);
        }
        return _Dest + count;
    }

    /// <summary>
    /// Returns the Entry pointer array that _It refers to, one level of indirection down.
    /// </summary>
    internal static unsafe Entry** DereferenceEntryIterator(Entry*** _It)
    {
        return *_It;
    }

    /// <summary>
    /// Address-bounded fill of Entry slots; when _First equals _Last nothing is written.
    /// </summary>
    internal static unsafe void FillRangeEntry(Entry** _First, Entry** _Last, Entry** _Val)
    {
        for (; _First != _Last; _First++)
        {
            *_First = *_Val;
        }
    }

    /// <summary>
    /// Hands back the tag pointer it received without dereferencing the iterator arguments.
    /// </summary>
    internal static unsafe std.random_access_iterator_tag* RandomAccessTagCopy(std.random_access_iterator_tag* tag, Entry*** first, Entry*** second)
    {
        return tag;
    }

    /// <summary>
    /// Returns a default tag for the iterator, which is not inspected.
    /// </summary>
    internal static unsafe std._Undefined_move_tag UndefinedMoveTag(Entry*** iterator)
    {
        return default(std._Undefined_move_tag);
    }

    /// <summary>
    /// Same computation as MoveBackwardUnchecked: the block is placed so it ends at _Dest and its
    /// start is returned. The category, move and checked tags do not alter the result.
    /// </summary>
    internal static unsafe Entry** MoveBackwardEntryChecked(Entry** _First, Entry** _Last, Entry** _Dest, std.random_access_iterator_tag _First_dest_cat, std._Undefined_move_tag moveTag, std._Range_checked_iterator_tag checkedTag)
    {
        int count = (int)(_Last - _First);
        int bytes = count * sizeof(Entry*);
        Entry** dest = (Entry**)((byte*)_Dest - bytes);
        if (count > 0)
        {
            memmove_s(dest, (uint)bytes, _First, (uint)bytes);
        }
        return dest;
    }

    /// <summary>
    /// Long-pointer counterpart of DereferenceEntryIterator.
    /// </summary>
    internal static unsafe long** DereferenceLongIterator(long*** _It)
    {
        return *_It;
    }

    /// <summary>
    /// Returns a default scalar-pointer tag for a pair of long-pointer iterators.
    /// </summary>
    internal static unsafe std._Scalar_ptr_iterator_tag ScalarPtrIteratorTagLong(long*** first, long*** second)
    {
        return default(std._Scalar_ptr_iterator_tag);
    }

    /// <summary>
    /// Forward move of long pointers; the tags do not change what is copied or returned.
    /// </summary>
    internal static unsafe long** MoveRangeLongChecked(long** _First, long** _Last, long** _Dest, std.LongAllocator* allocator, std._Scalar_ptr_iterator_tag pointerTag, std._Range_checked_iterator_tag checkedTag)
    {
        uint count = (uint)(_Last - _First);
        int bytes = (int)count * sizeof(long*);
        if (count > 0u)
        {
            memmove_s(_Dest, (uint)bytes, _First, (uint)bytes);
        }
        return _Dest + count;
    }

    /// <summary>
    /// Counted fill of long-pointer slots; the allocator and tags do not affect the loop.
    /// </summary>
    internal static unsafe void FillNCheckedLong(long** _First, uint _Count, long** _Val, std.LongAllocator* allocator, std._Scalar_ptr_iterator_tag pointerTag, std._Range_checked_iterator_tag checkedTag)
    {
        for (; _Count > 0u; _Count--, _First++)
        {
            *_First = *_Val;
        }
    }

    /// <summary>
    /// Has no body, so the long-pointer range is left as it was.
    /// </summary>
    internal static unsafe void DestroyRangeLongTagged(long** _First, long** _Last, std.LongAllocator* _Al, std._Scalar_ptr_iterator_tag pointerTag)
    {
    }

    /// <summary>
    /// Counted fill of Entry slots without allocator or tag arguments.
    /// </summary>
    internal static unsafe void FillNEntry(Entry** _First, uint _Count, Entry** _Val)
    {
        for (; _Count > 0u; _Count--, _First++)
        {
            *_First = *_Val;
        }
    }

    /// <summary>
    /// Forward Entry move. Its result, _Dest plus the count, is the next free slot.
    /// </summary>
    internal static unsafe Entry** MoveRangeEntryChecked(Entry** _First, Entry** _Last, Entry** _Dest, std.EntryAllocator* _Al, std._Undefined_move_tag moveTag, std._Range_checked_iterator_tag checkedTag)
    {
        uint count = (uint)(_Last - _First);
        int bytes = (int)count * sizeof(Entry*);
        if (count > 0u)
        {
            memmove_s(_Dest, (uint)bytes, _First, (uint)bytes);
        }
        return _Dest + count;
    }

    /// <summary>
    /// Dereferences the iterator; the base-type tag plays no part.
    /// </summary>
    internal static unsafe Entry** DereferenceEntryUnchecked(Entry*** _It, std._Unchanged_checked_iterator_base_type_tag baseTypeTag)
    {
        return *_It;
    }

    /// <summary>
    /// Backward Entry move returning the new start, the same arithmetic as the other backward
    /// moves.
    /// </summary>
    internal static unsafe Entry** MoveBackwardEntryRandom(Entry** _First, Entry** _Last, Entry** _Dest, std.random_access_iterator_tag categoryTag, std._Scalar_ptr_iterator_tag pointerTag, std._Range_checked_iterator_tag checkedTag)
    {
        int count = (int)(_Last - _First);
        int bytes = count * sizeof(Entry*);
        Entry** dest = (Entry**)((byte*)_Dest - bytes);
        if (count > 0)
        {
            memmove_s(dest, (uint)bytes, _First, (uint)bytes);
        }
        return dest;
    }

    /// <summary>
    /// Dereferences a long-pointer iterator; the tag plays no part.
    /// </summary>
    internal static unsafe long** DereferenceLongUnchecked(long*** _It, std._Unchanged_checked_iterator_base_type_tag baseTypeTag)
    {
        return *_It;
    }

    /// <summary>
    /// Counted fill of long-pointer slots with no extra arguments.
    /// </summary>
    internal static unsafe void FillNLongPlain(long** _First, uint _Count, long** _Val)
    {
        for (; _Count > 0u; _Count--, _First++)
        {
            *_First = *_Val;
        }
    }

    /// <summary>
    /// Returns the given tag pointer unchanged.
    /// </summary>
    internal static unsafe std.random_access_iterator_tag* RandomAccessTagEntry(std.random_access_iterator_tag* tag, Entry*** iterator)
    {
        return tag;
    }

    /// <summary>
    /// Counted Entry fill; the category and checked tags are not consulted.
    /// </summary>
    internal static unsafe void FillNEntryRandom(Entry** _First, uint _Count, Entry** _Val, std.random_access_iterator_tag categoryTag, std._Range_checked_iterator_tag checkedTag)
    {
        for (; _Count > 0u; _Count--, _First++)
        {
            *_First = *_Val;
        }
    }

    /// <summary>
    /// Forward Entry move with the same end-pointer result as MoveRangeEntry.
    /// </summary>
    internal static unsafe Entry** MoveRangeEntryPlain(Entry** _First, Entry** _Last, Entry** _Dest, std.EntryAllocator* _Al)
    {
        uint count = (uint)(_Last - _First);
        int bytes = (int)count * sizeof(Entry*);
        if (count > 0u)
        {
            memmove_s(_Dest, (uint)bytes, _First, (uint)bytes);
        }
        return _Dest + count;
    }

    /// <summary>
    /// Returns the given tag pointer unchanged for a long-pointer iterator.
    /// </summary>
    internal static unsafe std.random_access_iterator_tag* RandomAccessTagLong(std.random_access_iterator_tag* tag, long*** iterator)
    {
        return tag;
    }

    /// <summary>
    /// Counted long-pointer fill; the tags are not consulted.
    /// </summary>
    internal static unsafe void FillNLongRandom(long** _First, uint _Count, long** _Val, std.random_access_iterator_tag categoryTag, std._Range_checked_iterator_tag checkedTag)
    {
        for (; _Count > 0u; _Count--, _First++)
        {
            *_First = *_Val;
        }
    }

    /// <summary>
    /// Counted Entry fill taking only a checked tag.
    /// </summary>
    internal static unsafe void FillNEntryChecked(Entry** _First, uint _Count, Entry** _Val, std._Range_checked_iterator_tag checkedTag)
    {
        for (; _Count > 0u; _Count--, _First++)
        {
            *_First = *_Val;
        }
    }

    /// <summary>
    /// Forward Entry move; the pointer and checked tags leave the result as _Dest plus the count.
    /// </summary>
    internal static unsafe Entry** MoveRangeEntryScalar(Entry** _First, Entry** _Last, Entry** _Dest, std.EntryAllocator* allocator, std._Scalar_ptr_iterator_tag pointerTag, std._Range_checked_iterator_tag checkedTag)
    {
        uint count = (uint)(_Last - _First);
        int bytes = (int)count * sizeof(Entry*);
        if (count > 0u)
        {
            memmove_s(_Dest, (uint)bytes, _First, (uint)bytes);
        }
        return _Dest + count;
    }

    /// <summary>
    /// Counted long-pointer fill taking only a checked tag.
    /// </summary>
    internal static unsafe void FillNLongChecked(long** _First, uint _Count, long** _Val, std._Range_checked_iterator_tag checkedTag)
    {
        for (; _Count > 0u; _Count--, _First++)
        {
            *_First = *_Val;
        }
    }

    /// <summary>
    /// Allocates 52 bytes and constructs the buffer in place with ConstructRandomEvictionsBuffer. If
    /// the allocation returns null, the result is null and ConstructRandomEvictionsBuffer is not
    /// called.
    /// </summary>
    internal static unsafe IBuffer* CreateRandomEvictionsBuffer(SpatialIndex.IStorageManager* storage, PropertySet* properties)
    {
        // The raw block is typed as a buffer before construction, but it holds no valid object
        // until ConstructRandomEvictionsBuffer has run on it.
        RandomEvictionsBuffer* memory = (RandomEvictionsBuffer*)@new(52u);
        bool constructed = false;
        RandomEvictionsBuffer* buffer;
        try
        {
            buffer = memory != null ? ConstructRandomEvictionsBuffer(memory, storage, properties) : null;
            // This is set only after ConstructRandomEvictionsBuffer returns, so if construction
            // throws, the finally block frees the raw memory and the exception continues up to the
            // caller.
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(memory);
            }
        }
        // The returned IBuffer* carries the same address as the constructed buffer.
        return (IBuffer*)buffer;
    }

    /// <summary>
    /// Casts to the base Buffer type and passes it to DestructBuffer; this method itself calls no
    /// delete.
    /// </summary>
    internal static unsafe void DisposeBuffer(RandomEvictionsBuffer* buffer)
    {
        DestructBuffer((SpatialIndex.StorageManager.Buffer*)buffer);
    }

    /// <summary>
    /// The element count is the int at byte offset 28 of the list, reinterpreted as unsigned.
    /// </summary>
    internal static unsafe uint ListSize(std.ListCore* list)
    {
        return (uint)*(int*)((byte*)list + 28);
    }

    /// <summary>
    /// Writes the long key at offset 0 and, at offset 8, the first four bytes stored at _Val2,
    /// which are the BufferEntry pointer when pointers are 4 bytes. The pair is returned so the
    /// call can be chained.
    /// </summary>
    internal static unsafe std.PairValue* InitPairValue(std.PairValue* pair, long* _Val1, BufferEntry** _Val2)
    {
        *(long*)pair = *_Val1;
        *(int*)((byte*)pair + 8) = *(int*)_Val2;
        return pair;
    }

    /// <summary>
    /// Advances the iterator in place through IncrementListIterator by casting it, and returns the
    /// same iterator.
    /// </summary>
    internal static unsafe std.ListCore.iterator* AdvanceListIterator(std.ListCore.iterator* iterator)
    {
        IncrementListIterator((std.ListCore.const_iterator*)iterator);
        return iterator;
    }

    /// <summary>
    /// Returns a fixed limit that does not depend on the list contents.
    /// </summary>
    internal static unsafe uint ListMaxSize(std.ListCore* list)
    {
        return 268435455u;
    }

    internal static unsafe std.ListCore.const_iterator* AdvanceListConstIterator(std.ListCore.const_iterator* iterator)
    {
        IncrementListIterator(iterator);
        return iterator;
    }

    /// <summary>
    /// Returns the same fixed limit as ListMaxSize.
    /// </summary>
    internal static unsafe uint ListSizeBaseMax(std.ListAllocator* list)
    {
        return 268435455u;
    }

    /// <summary>
    /// Copies the long at offset 0 and the int at offset 8 from the pair into the list value, then
    /// returns the target.
    /// </summary>
    internal static unsafe std.ListValue* AssignListValue(std.ListValue* value, std.PairValue* _Right)
    {
        *(long*)value = *(long*)_Right;
        *(int*)((byte*)value + 8) = *(int*)((byte*)_Right + 8);
        return value;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool StreamSentryOk(std.StreamBuffer.sentry* sentry)
    {
        // The sentry reports success when its byte at offset 4 is nonzero.
        return *((byte*)sentry + 4) != 0;
    }

    [SpecialName]
    internal static unsafe std.NodePointerAllocator* NodePointerAllocatorAssign(std.NodePointerAllocator* left, std.NodePointerAllocator* right)
    {
        // Assignment returns the left operand without copying anything from the right.
        return left;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool TmpFileIsEmpty(TmpFile* file)
    {
        // Returns true when the int at byte offset 188 of the file object is nonzero.
        return *(int*)((byte*)file + 188) != 0;
    }

    internal static unsafe uint VectorCoreSize(std.VectorCore* vector)
    {
        // Reads the size from offset 28, the same offset ListSize and VectorBaseSize use.
        return (uint)*(int*)((byte*)vector + 28);
    }

    internal static unsafe void VectorCoreAssign(std.VectorCore* vector, SpatialIndex.RTree.Node** _Val)
    {
        AssignNodeVector((std.VectorBase*)vector, _Val);
    }

    internal static unsafe void ReleaseLinkedNode(LinkedNode* node)
    {
        DestructLinkedNode(node);
    }

    internal static unsafe SpatialIndex.RTree.Node* LinkedNodeValue(LinkedNode* node)
    {
        // The node pointer is the link's first 4-byte field, read as an int and widened back to a
        // pointer.
        return (SpatialIndex.RTree.Node*)*(int*)node;
    }

    internal static unsafe void ReleaseNodeSlot(NodeSlot* slot)
    {
        DestructNodeSlot(slot);
    }

    internal static unsafe Tools.Geometry.Region* NodeSlotRegion(NodeSlot* slot)
    {
        // The region pointer is the slot's first 4-byte field.
        return (Tools.Geometry.Region*)*(int*)slot;
    }

    /// <summary>
    /// Stores the stream at offset 0 and points both link fields, at offsets 4 and 8, at the list
    /// itself. A fresh list is therefore a one-element ring, which ObjectListIsEnd reports as
    /// ended.
    /// </summary>
    internal static unsafe ObjectList* InitObjectList(ObjectList* list, IObjectStream* p)
    {
        *(int*)list = (int)p;
        *(int*)((byte*)list + 8) = (int)list;
        *(int*)((byte*)list + 4) = (int)list;
        return list;
    }

    internal static unsafe void ReleaseObjectList(ObjectList* list)
    {
        DestructObjectList(list);
    }

    internal static unsafe IObjectStream* ObjectListStream(ObjectList* list)
    {
        return (IObjectStream*)*(int*)list;
    }

    internal static unsafe uint NodeVectorCount(std.NodeVector* vector)
    {
        // Count is (last - first) / 12, using the addresses at offsets 16 and 12. For example, 36
        // bytes between them give 3 records.
        return (uint)((*(int*)((byte*)vector + 16) - *(int*)((byte*)vector + 12)) / 12);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool NodeVectorIsEmpty(std.NodeVector* vector)
    {
        // A vector whose first and last are equal, including both zero, is empty.
        return (*(int*)((byte*)vector + 16) - *(int*)((byte*)vector + 12)) / 12 == 0;
    }

    internal static unsafe NodeRecord* NodeVectorAt(std.NodeVector* vector, uint _Pos)
    {
        // A position equal to or beyond the count is reported through _invalid_parameter_noinfo.
        if (_Pos >= (uint)((*(int*)((byte*)vector + 16) - *(int*)((byte*)vector + 12)) / 12))
        {
            _invalid_parameter_noinfo();
        }
        // The record address is first plus _Pos * 12, so position 2 yields first + 24.
        return (NodeRecord*)((int)(_Pos * 12u) + *(int*)((byte*)vector + 12));
    }

    /// <summary>
    /// Stores the data pointer at offset 0 and self-links offsets 4 and 8, the same layout
    /// InitObjectList writes.
    /// </summary>
    internal static unsafe NodeRecord* InitNodeRecord(NodeRecord* record, SpatialIndex.IData* p)
    {
        *(int*)record = (int)p;
        *(int*)((byte*)record + 8) = (int)record;
        *(int*)((byte*)record + 4) = (int)record;
        return record;
    }

    internal static unsafe void ReleaseNodeRecord(NodeRecord* record)
    {
        DestructNodeRecord(record);
    }

    internal static unsafe SpatialIndex.IData* NodeRecordData(NodeRecord* record)
    {
        return (SpatialIndex.IData*)*(int*)record;
    }

    internal static unsafe void ReleaseContainerPtr(std.ContainerPtr* holder)
    {
        // Frees the block whose address sits in the holder's first field, the 4-byte proxy from
        // CreateContainerPtr. The holder itself is not freed.
        delete((void*)*(int*)holder);
    }

    internal static unsafe uint VectorBaseSize(std.VectorBase* vector)
    {
        return (uint)*(int*)((byte*)vector + 28);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool RefCounterIsZero(std.RefCounter* counter)
    {
        return *(int*)((byte*)counter + 28) == 0;
    }

    /// <summary>
    /// Decrements the count at offset 28 only when it is nonzero, so a release at zero stays at
    /// zero instead of wrapping. When the count reaches zero, the field at offset 24 is cleared
    /// too: 2 goes to 1 and keeps offset 24, while 1 goes to 0 and zeroes it.
    /// </summary>
    internal static unsafe void RefCounterRelease(std.RefCounter* counter)
    {
        uint count = (uint)*(int*)((byte*)counter + 28);
        if (count != 0u)
        {
            uint remaining = count - 1u;
            *(int*)((byte*)counter + 28) = (int)remaining;
            if (remaining == 0u)
            {
                *(int*)((byte*)counter + 24) = 0;
            }
        }
    }

    /// <summary>
    /// Same self-linked layout as InitNodeRecord, with the owning pool stored at offset 12.
    /// </summary>
    internal static unsafe NodeSlot* InitNodeSlot(NodeSlot* slot, Tools.Geometry.Region* p, NodePool* pPool)
    {
        *(int*)slot = (int)p;
        *(int*)((byte*)slot + 12) = (int)pPool;
        *(int*)((byte*)slot + 8) = (int)slot;
        *(int*)((byte*)slot + 4) = (int)slot;
        return slot;
    }

    /// <summary>
    /// Uses the end-of-storage address at offset 20. A vector with no storage (first zero) reports
    /// 0 without subtracting.
    /// </summary>
    internal static unsafe uint NodeVectorCapacity(std.NodeVector* vector)
    {
        int first = *(int*)((byte*)vector + 12);
        if (first == 0)
        {
            return 0u;
        }
        return (uint)((*(int*)((byte*)vector + 20) - first) / 12);
    }

    /// <summary>
    /// Clears the iterator's first field, checks that first does not lie above last as unsigned
    /// addresses, then copies the int at offset 0 of the vector and the first record address into
    /// the iterator.
    /// </summary>
    internal static unsafe std.VectorIterator* NodeVectorBeginIterator(std.NodeVector* vector, std.VectorIterator* iterator)
    {
        int first = *(int*)((byte*)vector + 12);
        *(int*)iterator = 0;
        if ((uint)first > (uint)*(int*)((byte*)vector + 16))
        {
            _invalid_parameter_noinfo();
        }
        *(int*)iterator = *(int*)vector;
        *(int*)((byte*)iterator + 4) = first;
        return iterator;
    }

    /// <summary>
    /// Builds the end position the same way, with last at offset 16 as the address.
    /// </summary>
    internal static unsafe std.VectorIterator* NodeVectorEndIterator(std.NodeVector* vector, std.VectorIterator* iterator)
    {
        int last = *(int*)((byte*)vector + 16);
        *(int*)iterator = 0;
        if ((uint)*(int*)((byte*)vector + 12) > (uint)last)
        {
            _invalid_parameter_noinfo();
        }
        *(int*)iterator = *(int*)vector;
        *(int*)((byte*)iterator + 4) = last;
        return iterator;
    }

    /// <summary>
    /// The three pointers are reset first, so the vector is empty when capacity is zero or when
    /// ThrowNodeVectorTooLong is reached. A zero capacity returns false without allocating.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool NodeVectorReserve(std.NodeVector* vector, uint _Capacity)
    {
        *(int*)((byte*)vector + 12) = 0;
        *(int*)((byte*)vector + 16) = 0;
        *(int*)((byte*)vector + 20) = 0;
        if (_Capacity == 0u)
        {
            return false;
        }
        // Above this count, ThrowNodeVectorTooLong is reached before any allocation.
        if (_Capacity > 357913941u)
        {
            ThrowNodeVectorTooLong();
        }
        // The allocator lives at offset 8 of the vector. Last starts equal to first because no
        // record exists yet, and end-of-storage is first + capacity * 12, so a capacity of 4 gives
        // first + 48.
        NodeRecord* records = AllocateNodeRecords((std.NodeRecordAllocator*)((byte*)vector + 8), _Capacity);
        *(int*)((byte*)vector + 12) = (int)records;
        *(int*)((byte*)vector + 16) = (int)records;
        *(int*)((byte*)vector + 20) = (int)((byte*)records + (int)_Capacity * 12);
        return true;
    }

    /// <summary>
    /// DestructNodeRecord runs on each constructed record in [first, last) before the block is
    /// freed. The pointers are zeroed afterwards, so calling this twice is harmless.
    /// </summary>
    internal static unsafe void NodeVectorClear(std.NodeVector* vector)
    {
        int first = *(int*)((byte*)vector + 12);
        if (first != 0)
        {
            NodeRecord* last = (NodeRecord*)*(int*)((byte*)vector + 16);
            // Steps by 12 bytes, the record size the other node vector helpers also use.
            for (NodeRecord* record = (NodeRecord*)first; record != last; record = (NodeRecord*)((byte*)record + 12))
            {
                DestructNodeRecord(record);
            }
            // The block is freed only after all of its records have been destroyed.
            delete((void*)*(int*)((byte*)vector + 12));
        }
        *(int*)((byte*)vector + 12) = 0;
        *(int*)((byte*)vector + 16) = 0;
        *(int*)((byte*)vector + 20) = 0;
    }

    internal static unsafe std.ContainerPtr* CreateContainerPtr(std.ContainerPtr* holder, std.NodeRecordAllocator* _Al)
    {
        // Allocates a 4-byte proxy that holds a back pointer to holder. A null allocation leaves
        // the proxy null, and holder's field then becomes zero.
        void* memory = @new(4u);
        bool constructed = false;
        std._Aux_cont* proxy;
        try
        {
            if (memory != null)
            {
                *(int*)memory = (int)holder;
                proxy = (std._Aux_cont*)memory;
            }
            else
            {
                proxy = null;
            }
            // Set right after the proxy is chosen, so the delete in finally runs only if the try
            // body throws.
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(memory, memory);
            }
        }
        *(int*)holder = (int)proxy;
        return holder;
    }

    internal static unsafe void ReleasePairPtr(std.PairPtr* holder)
    {
        // Frees the proxy created by CreatePairPtr, read from the holder's first field.
        delete((void*)*(int*)holder);
    }

    internal static unsafe std.NodeRecordAllocator* AllocatorPtrCopy(std.NodeRecordAllocator* allocator)
    {
        // Returns the same allocator pointer.
        return allocator;
    }

    [SpecialName]
    internal static unsafe std.NodeRecordAllocator* AllocatorPtrAssign(std.NodeRecordAllocator* left, std.NodeRecordAllocator* right)
    {
        // Assignment returns the left operand; nothing is copied.
        return left;
    }

    internal static unsafe void AssignNodePtr(std.NodePointerAllocator* allocator, SpatialIndex.RTree.Node** _Ptr, SpatialIndex.RTree.Node** _Val)
    {
        // Copies the node pointer into *_Ptr, and does nothing when _Ptr is null.
        if (_Ptr != null)
        {
            *_Ptr = *_Val;
        }
    }

    internal static unsafe void ReleaseNodeHolder(std.NodeHolder* allocator, SpatialIndex.RTree.Node*** _Ptr, uint count)
    {
        // Frees the whole array at _Ptr with a single delete, whatever count is.
        delete(_Ptr);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool LinkedNodeIsEnd(LinkedNode* node)
    {
        // A next link at offset 4 that is zero or points back at the node means there is no
        // further node. This matches the self-links the Init helpers write for records and lists.
        int next = *(int*)((byte*)node + 4);
        return next == 0 || next == (int)node;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool RefCounterBIsZero(std.RefCounterB* counter)
    {
        // Same zero test at offset 28 as RefCounterIsZero.
        return *(int*)((byte*)counter + 28) == 0;
    }

    internal static unsafe void RefCounterBRelease(std.RefCounterB* counter)
    {
        // Same guarded decrement as RefCounterRelease: no wrap at zero, and offset 24 is cleared
        // when the count reaches zero.
        uint count = (uint)*(int*)((byte*)counter + 28);
        if (count != 0u)
        {
            uint remaining = count - 1u;
            *(int*)((byte*)counter + 28) = (int)remaining;
            if (remaining == 0u)
            {
                *(int*)((byte*)counter + 24) = 0;
            }
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool NodeSlotIsEnd(NodeSlot* slot)
    {
        // End test on the slot's link at offset 4, either zero or a self-link.
        int next = *(int*)((byte*)slot + 4);
        return next == 0 || next == (int)slot;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ObjectListIsEnd(ObjectList* list)
    {
        // End test on the list's link at offset 4; a freshly initialised list is already at its
        // end.
        int next = *(int*)((byte*)list + 4);
        return next == 0 || next == (int)list;
    }

    internal static unsafe uint NodeVectorMaxSize(std.NodeVector* vector)
    {
        // Returns the same fixed limit that NodeVectorReserve checks against.
        return 357913941u;
    }

    /// <summary>
    /// Runs DestructNodeRecord on each 12-byte record but does not free the storage they sit in.
    /// </summary>
    internal static unsafe void DestroyNodeRange(std.NodeVector* vector, NodeRecord* _First, NodeRecord* _Last)
    {
        for (NodeRecord* record = _First; record != _Last; record = (NodeRecord*)((byte*)record + 12))
        {
            DestructNodeRecord(record);
        }
    }

    internal static unsafe std.PairPtr* CreatePairPtr(std.PairPtr* holder, std.NodeRecordAllocator* _Al)
    {
        // Same proxy construction as CreateContainerPtr, for a PairPtr holder.
        void* memory = @new(4u);
        bool constructed = false;
        std._Aux_cont* proxy;
        try
        {
            if (memory != null)
            {
                *(int*)memory = (int)holder;
                proxy = (std._Aux_cont*)memory;
            }
            else
            {
                proxy = null;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(memory, memory);
            }
        }
        *(int*)holder = (int)proxy;
        return holder;
    }

    internal static unsafe void DeallocateNodeRecords(std.NodeRecordAllocator* allocator, NodeRecord* _Ptr, uint count)
    {
        // Frees the record block at _Ptr in one delete, whatever count is.
        delete(_Ptr);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool NodeRecordIsEnd(NodeRecord* record)
    {
        // End test on the record's link at offset 4, either zero or a self-link.
        int next = *(int*)((byte*)record + 4);
        return next == 0 || next == (int)record;
    }

    internal static unsafe int IteratorRangeDistance(std.IteratorRange* range, std.IteratorRange* _Right)
    {
        // Both ranges must share the same nonzero owner at offset 0; otherwise
        // _invalid_parameter_noinfo is called.
        int owner = *(int*)range;
        if (owner == 0 || owner != *(int*)_Right)
        {
            _invalid_parameter_noinfo();
        }
        // The position difference in bytes is shifted right by 2, so positions 20 bytes apart are
        // 5 elements apart.
        return *(int*)((byte*)range + 4) - *(int*)((byte*)_Right + 4) >> 2;
    }

    internal static unsafe std.VectorIterator* VectorIteratorInit(std.VectorIterator* iterator, NodeRecord* _Ptr, std._Container_base_aux* _Pvector)
    {
        *(int*)iterator = 0;
        // Accepts _Ptr only within [first, last] of the vector, end position included. A null
        // vector or an address outside that span is reported.
        if (_Pvector == null
            || (uint)*(int*)((byte*)_Pvector + 12) > (uint)_Ptr
            || (uint)_Ptr > (uint)*(int*)((byte*)_Pvector + 16))
        {
            _invalid_parameter_noinfo();
        }
        *(int*)iterator = *(int*)_Pvector;
        *(int*)((byte*)iterator + 4) = (int)_Ptr;
        return iterator;
    }

    internal static unsafe int SizeRangeDistance(std.SizeRange* range, std.SizeRange* _Right)
    {
        int owner = *(int*)range;
        if (owner == 0 || owner != *(int*)_Right)
        {
            _invalid_parameter_noinfo();
        }
        // Same owner check, but the byte difference is divided by 12, so positions 36 bytes apart
        // are 3 records apart.
        return (*(int*)((byte*)range + 4) - *(int*)((byte*)_Right + 4)) / 12;
    }
}
