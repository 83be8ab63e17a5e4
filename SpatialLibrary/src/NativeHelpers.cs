/*
 * Unmanaged helpers that work on caller-owned structures by reading and writing fixed byte
 * offsets. They cover copy-construction and dimension-driven resizing for points, line segments
 * and regions, a SHA-1 context fed byte by byte and then padded, and three generators that draw
 * values from a 48-bit state in three 16-bit words. They also wrap ATL/COM pieces (BSTR, VARIANT,
 * handles, registry keys) and a bounds-checked vector of 28-byte elements. That vector's iterators
 * carry an owner word and an element pointer, and its range, fill and destroy routines step in
 * 28-byte strides through AssignElement, ExchangeElements and DestructElement.
 */
using System;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using ATL;
using std;
using Tools;
using Tools.ExternalSort;
using Tools.Geometry;

internal partial class NativeHelpers
{
    /// <summary>
    /// Writes the same pointer value *_Val into _Count consecutive slots starting at _First, so
    /// every slot ends up identical. A count of 0 writes nothing.
    /// </summary>
    internal static unsafe void CopyPointers(PQEntry** _First, uint _Count, PQEntry** _Val, _Range_checked_iterator_tag checkedTag)
    {
        // The explicit check keeps the do-while from running once and decrementing 0 into
        // uint.MaxValue.
        if (0u < _Count)
        {
            do
            {
                *_First = *_Val;
                _Count--;
                _First++;
            } while (_Count > 0u);
        }
    }
    /// <summary>
    /// Copies a block of 4-byte pointers from [_First, _Last) to _Dest with memmove_s, so
    /// overlapping source and destination are handled, and returns the slot just past the last one
    /// written.
    /// </summary>
    internal static unsafe PQEntry** CopyPointerRange(PQEntry** _First, PQEntry** _Last, PQEntry** _Dest, PQEntryAllocator* allocator, _Scalar_ptr_iterator_tag pointerTag, _Range_checked_iterator_tag checkedTag)
    {
        // Byte distance shifted right by 2 gives the pointer count; for example, a 12-byte span
        // gives count 3 and bytes 12.
        uint count = (uint)(((int)((nint)_Last) - (int)((nint)_First)) >> 2);
        int bytes = (int)(count * 4u);
        // The end address is computed before the copy, so it is returned even when count is 0, in
        // which case it equals _Dest.
        nint end = bytes + (nint)_Dest;
        if (count > 0u)
        {
            // The destination size passed equals the copy size, so memmove_s gets exactly the span
            // being moved.
            memmove_s(_Dest, (uint)bytes, _First, (uint)bytes);
        }

        // Callers chain on this returned end pointer to keep appending after the copied run.
        return (PQEntry**)end;
    }

    internal static double AbsoluteValue(double _X)
    {
        return Math.Abs(_X);
    }

    /// <summary>
    /// Allocates a fixed-size block and copy-constructs a LineSegment from segment into it. A null
    /// allocation yields null rather than an exception.
    /// </summary>
    internal static unsafe LineSegment* CloneLineSegment(LineSegment* segment)
    {
        LineSegment* memory = (LineSegment*)@new(40u);
        bool constructed = false;
        LineSegment* clone;
        try
        {
            if (memory != null)
            {
                // If CopyConstructLineSegment throws, constructed stays false and the finally
                // block frees the raw block before the exception propagates.
                clone = CopyConstructLineSegment(memory, segment, 1);
            }
            else
            {
                clone = null;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                // Reached only when construction threw; on success the caller owns the returned
                // clone.
                delete(memory);
            }
        }
        return clone;
    }

    /// <summary>
    /// Reads a count stored 16 bytes before the segment pointer, multiplies it by 16 and adds 4; a
    /// stored 2 gives 36.
    /// </summary>
    internal static unsafe uint GetLineSegmentSize(LineSegment* segment)
    {
        return (uint)((*(int*)((nint)segment - 16)) * 16 + 4);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ContainsShapeForLineSegment(LineSegment* segment, IShape* @in)
    {
        return false;
    }

    internal static unsafe uint GetLineSegmentDimension(LineSegment* segment)
    {
        // The dimension is read from a word 24 bytes before the pointer, not from the +8 word that
        // ResizeLineSegment maintains.
        return (uint)(*(int*)((nint)segment - 24));
    }

    internal static unsafe double GetLineSegmentMeasure(LineSegment* segment)
    {
        return 0d;
    }

    /// <summary>
    /// Keeps two parallel arrays (at +12 and +16) sized to the dimension held at +8. An unchanged
    /// dimension leaves both arrays and their contents untouched.
    /// </summary>
    internal static unsafe void ResizeLineSegment(LineSegment* segment, uint dimension)
    {
        // When the dimension differs, both old arrays are freed and their slots zeroed before the
        // new ones are allocated, so old values are not carried over.
        if (*(int*)((nint)segment + 8) != (int)dimension)
        {
            DeleteArray((void*)(*(int*)((nint)segment + 12)));
            DeleteArray((void*)(*(int*)((nint)segment + 16)));
            *(int*)((nint)segment + 12) = 0;
            *(int*)((nint)segment + 16) = 0;
            *(int*)((nint)segment + 8) = (int)dimension;
            uint highBytes, storedDimension, lowBytes;
            // 536870911 is the largest value whose shift left by 3 still fits in 32 bits; above it
            // the byte count is clamped to uint.MaxValue. Dimension 3 gives 24 bytes, that is,
            // eight bytes per coordinate.
            if (dimension <= 536870911u)
            {
                lowBytes = dimension << 3;
            }
            else
            {
                lowBytes = uint.MaxValue;
            }

            *(int*)((nint)segment + 12) = (int)NewArray(lowBytes);
            // The size for the second array is recomputed from the stored dimension, which equals
            // the argument just written at +8.
            storedDimension = (uint)(*(int*)((nint)segment + 8));
            if (storedDimension <= 536870911u)
            {
                highBytes = storedDimension << 3;
            }
            else
            {
                highBytes = uint.MaxValue;
            }

            *(int*)((nint)segment + 16) = (int)NewArray(highBytes);
        }
    }

    /// <summary>
    /// Same allocate-then-copy-construct pattern as CloneLineSegment, with a smaller fixed block
    /// and CopyConstructPoint. Memory is freed if construction throws.
    /// </summary>
    internal static unsafe Point* ClonePoint(Point* point)
    {
        Point* memory = (Point*)@new(36u);
        bool constructed = false;
        Point* clone;
        try
        {
            if (memory != null)
            {
                clone = CopyConstructPoint(memory, point, 1);
            }
            else
            {
                clone = null;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(memory);
            }
        }
        return clone;
    }

    internal static unsafe uint GetPointSize(Point* point)
    {
        // Count stored 12 bytes before the point, times 8, plus 4; a stored 3 gives 28.
        return (uint)((*(int*)((nint)point - 12)) * 8 + 4);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ContainsShapeForPoint(Point* point, IShape* @in)
    {
        return false;
    }

    internal static unsafe uint GetPointDimension(Point* point)
    {
        // The dimension comes from the word 20 bytes before the pointer.
        return (uint)(*(int*)((nint)point - 20));
    }

    internal static unsafe double GetPointMeasure(Point* point)
    {
        return 0d;
    }

    /// <summary>
    /// Single-array version of the resize: only the array at +12 is reallocated, and only when the
    /// dimension at +8 changes.
    /// </summary>
    internal static unsafe void ResizePoint(Point* point, uint dimension)
    {
        if (*(int*)((nint)point + 8) != (int)dimension)
        {
            DeleteArray((void*)(*(int*)((nint)point + 12)));
            *(int*)((nint)point + 12) = 0;
            *(int*)((nint)point + 8) = (int)dimension;
            uint bytes;
            // Same overflow clamp as in ResizeLineSegment: 536870911 << 3 is the largest byte
            // count that fits in 32 bits.
            if (dimension <= 536870911u)
            {
                bytes = dimension << 3;
            }
            else
            {
                bytes = uint.MaxValue;
            }

            *(int*)((nint)point + 12) = (int)NewArray(bytes);
        }
    }

    /// <summary>
    /// AdvanceRand48State advances the 48-bit state held in three 16-bit words before any result is
    /// read.
    /// </summary>
    internal static unsafe int nrand48(ushort* xseed)
    {
        AdvanceRand48State(xseed);
        // Words are read by byte offset: +2 is word 1 and +4 is word 2. Word 1 shifted right by 1
        // plus word 2 times 32768 yields the top 31 bits of the 48-bit state, always in [0, 2^31).
        return (*(ushort*)((nint)xseed + 2) >>> 1) + *(ushort*)((nint)xseed + 4) * 32768;
    }

    internal static unsafe int jrand48(ushort* xseed)
    {
        AdvanceRand48State(xseed);
        // Word 2 times 65536 plus word 1 yields the top 32 bits of the state. The int result can
        // be negative when bit 47 is set.
        return *(ushort*)((nint)xseed + 4) * 65536 + *(ushort*)((nint)xseed + 2);
    }

    internal static unsafe double erand48(ushort* xseed)
    {
        AdvanceRand48State(xseed);
        // Scaling word 2 by 2^-16, word 1 by 2^-32 and word 0 by 2^-48 and summing maps the whole
        // 48-bit state to a double in [0, 1).
        return ldexp(*(ushort*)((nint)xseed + 4), -16) + (ldexp(*(ushort*)((nint)xseed + 2), -32) + ldexp(*xseed, -48));
    }

    /// <summary>
    /// Allocates a fixed-size block and copy-constructs a Region into it. A null allocation gives
    /// null, and a throwing constructor frees the block.
    /// </summary>
    internal static unsafe Region* CloneRegion(Region* region)
    {
        Region* memory = (Region*)@new(40u);
        bool constructed = false;
        Region* clone;
        try
        {
            if (memory != null)
            {
                clone = CopyConstructRegion(memory, region, 1);
            }
            else
            {
                clone = null;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(memory);
            }
        }
        return clone;
    }

    internal static unsafe uint GetRegionSize(Region* region)
    {
        // Count stored 16 bytes before the region, times 16, plus 4, mirroring GetLineSegmentSize.
        return (uint)((*(int*)((nint)region - 16)) * 16 + 4);
    }

    internal static unsafe uint GetRegionDimension(Region* region)
    {
        return (uint)(*(int*)((nint)region - 24));
    }

    /// <summary>
    /// Region variant of the two-array resize. Both arrays at +12 and +16 are freed and reallocated
    /// at eight bytes per dimension only when the +8 dimension changes.
    /// </summary>
    internal static unsafe void ResizeRegion(Region* region, uint dimension)
    {
        if (*(int*)((nint)region + 8) != (int)dimension)
        {
            DeleteArray((void*)(*(int*)((nint)region + 12)));
            DeleteArray((void*)(*(int*)((nint)region + 16)));
            *(int*)((nint)region + 12) = 0;
            *(int*)((nint)region + 16) = 0;
            *(int*)((nint)region + 8) = (int)dimension;
            uint highBytes, storedDimension, lowBytes;
            // Dimensions above 536870911 would overflow the shift, so the request is clamped to
            // uint.MaxValue.
            if (dimension <= 536870911u)
            {
                lowBytes = dimension << 3;
            }
            else
            {
                lowBytes = uint.MaxValue;
            }

            *(int*)((nint)region + 12) = (int)NewArray(lowBytes);
            storedDimension = (uint)(*(int*)((nint)region + 8));
            if (storedDimension <= 536870911u)
            {
                highBytes = storedDimension << 3;
            }
            else
            {
                highBytes = uint.MaxValue;
            }

            *(int*)((nint)region + 16) = (int)NewArray(highBytes);
        }
    }

    /// <summary>
    /// Prepares a context for a new message. It clears the bit-length words (+20, +24) and the
    /// block index (+28), loads the five starting hash words, and clears the computed flag (+96)
    /// and error code (+100).
    /// </summary>
    internal static unsafe int SHA1Reset(SHA1Context* context)
    {
        // A null context returns 1 and writes nothing.
        if (context == null)
        {
            return 1;
        }
        *(int*)((nint)context + 20) = 0;
        *(int*)((nint)context + 24) = 0;
        *(int*)((nint)context + 28) = 0;
        *(int*)context = 1732584193;
        *(int*)((nint)context + 4) = -271733879;
        *(int*)((nint)context + 8) = -1732584194;
        *(int*)((nint)context + 12) = 271733878;
        *(int*)((nint)context + 16) = -1009589776;
        *(int*)((nint)context + 96) = 0;
        *(int*)((nint)context + 100) = 0;
        // 0 signals success; SHA1Input and SHA1PadMessage expect a context reset this way first.
        return 0;
    }

    /// <summary>
    /// Appends length bytes to the 64-byte block buffer at +32. It adds 8 to the 64-bit bit count
    /// per byte and hashes the block each time the index at +28 reaches 64.
    /// </summary>
    internal static unsafe int SHA1Input(SHA1Context* context, byte* message_array, uint length)
    {
        // Zero length returns success before the null checks, so a null context or array is
        // accepted when there is nothing to add.
        if (length == 0u)
        {
            return 0;
        }
        // A null context or a null message array with nonzero length returns 1.
        if (context != null && message_array != null)
        {
            // Input after the computed flag has been set records error 3 in the context and
            // returns it.
            if (*(int*)((nint)context + 96) != 0)
            {
                *(int*)((nint)context + 100) = 3;
                return 3;
            }
            // A previously recorded error is returned unchanged and no bytes are consumed.
            int error = *(int*)((nint)context + 100);
            if (error != 0)
            {
                return error;
            }
            // length is decremented at the top of the loop, so the body runs exactly length times
            // for a nonzero length.
            do
            {
                length--;
                // An error set on an earlier iteration (bit-count overflow) stops the loop; the
                // function still returns 0 in that case.
                if (*(int*)((nint)context + 100) != 0)
                {
                    break;
                }
                *(byte*)((nint)context + *(int*)((nint)context + 28) + 32) = *message_array;
                *(int*)((nint)context + 28) = *(int*)((nint)context + 28) + 1;
                // The index is captured after the increment so that the 64th byte stored triggers
                // block processing.
                int index = *(int*)((nint)context + 28);
                *(int*)((nint)context + 20) = *(int*)((nint)context + 20) + 8;
                // The low bit count wraps to 0 after 2^32 bits; the carry goes into the high word
                // at +24.
                if (*(int*)((nint)context + 20) == 0)
                {
                    *(int*)((nint)context + 24) = *(int*)((nint)context + 24) + 1;
                    // If the high word also wraps, the total passed 2^64 bits and error 1 is
                    // recorded.
                    if (*(int*)((nint)context + 24) == 0)
                    {
                        *(int*)((nint)context + 100) = 1;
                    }
                }
                // A full 64-byte block is handed to SHA1ProcessMessageBlock.
                if (index == 64)
                {
                    SHA1ProcessMessageBlock(context);
                }

                message_array++;
            } while (length != 0u);
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// Finishes a message by appending a 0x80 byte and zero padding. It then writes the 64-bit bit
    /// count big-endian in the last 8 bytes of a block and hashes that block.
    /// </summary>
    internal static unsafe void SHA1PadMessage(SHA1Context* context)
    {
        int position;
        uint lengthLow, lengthHigh;
        int index = *(int*)((nint)context + 28);
        // Past byte 55 there is no room left for the 8-byte length. The current block is filled
        // with zeros to 64 and hashed, then a further block is padded. For example, index 60 gives
        // 0x80 at 60 and zeros at 61 to 63.
        if (index > 55)
        {
            *(sbyte*)((nint)context + index + 32) = unchecked((sbyte)128);
            *(int*)((nint)context + 28) = *(int*)((nint)context + 28) + 1;
            position = *(int*)((nint)context + 28);
            if (position < 64)
            {
                do
                {
                    *(sbyte*)((nint)context + position + 32) = 0;
                    *(int*)((nint)context + 28) = *(int*)((nint)context + 28) + 1;
                    position = *(int*)((nint)context + 28);
                } while (*(int*)((nint)context + 28) < 64);
            }
            // After this call the second loop zero-fills from whatever index block processing
            // leaves up to 56.
            SHA1ProcessMessageBlock(context);
            // The loop is guarded because the do-while would otherwise write one byte before
            // checking the bound.
            if (*(int*)((nint)context + 28) < 56)
            {
                do
                {
                    *(sbyte*)(*(int*)((nint)context + 28) + (nint)context + 32) = 0;
                    *(int*)((nint)context + 28) = *(int*)((nint)context + 28) + 1;
                } while (*(int*)((nint)context + 28) < 56);
            }
        }
        else
        {
            *(sbyte*)((nint)context + index + 32) = unchecked((sbyte)128);
            *(int*)((nint)context + 28) = *(int*)((nint)context + 28) + 1;
            // With the index at 55 or less, the 0x80 byte and zeros up to 56 fit in the current
            // block, so only one block is hashed.
            position = *(int*)((nint)context + 28);
            if (position < 56)
            {
                do
                {
                    *(sbyte*)((nint)context + position + 32) = 0;
                    *(int*)((nint)context + 28) = *(int*)((nint)context + 28) + 1;
                    position = *(int*)((nint)context + 28);
                } while (*(int*)((nint)context + 28) < 56);
            }
        }
        // The high word of the bit count goes to buffer bytes 88 to 91, which are block positions
        // 56 to 59 since the block starts at +32. The most significant byte is written first.
        lengthHigh = (uint)(*(int*)((nint)context + 24));
        *(sbyte*)((nint)context + 88) = (sbyte)(lengthHigh >> 24);
        *(sbyte*)((nint)context + 89) = (sbyte)(lengthHigh >> 16);
        *(sbyte*)((nint)context + 90) = (sbyte)(lengthHigh >> 8);
        *(sbyte*)((nint)context + 91) = (sbyte)lengthHigh;
        // The low word goes to bytes 92 to 95, block positions 60 to 63, completing the 8-byte
        // big-endian length.
        lengthLow = (uint)(*(int*)((nint)context + 20));
        *(sbyte*)((nint)context + 92) = (sbyte)(lengthLow >> 24);
        *(sbyte*)((nint)context + 93) = (sbyte)(lengthLow >> 16);
        *(sbyte*)((nint)context + 94) = (sbyte)(lengthLow >> 8);
        *(sbyte*)((nint)context + 95) = (sbyte)lengthLow;
        // Hashes the final block; the resulting hash words stay in the first five ints of the
        // context.
        SHA1ProcessMessageBlock(context);
    }

    internal static unsafe int DeleteFile(char* lpFileName)
    {
        // Passes the wide-character path straight to DeleteFileW and returns its
        // nonzero-on-success result.
        return DeleteFileW(lpFileName);
    }

    internal static uint GetConstantThree()
    {
        return 3u;
    }

    /// <summary>
    /// Stores hr in the exception's first word and returns the same pointer so the call can be
    /// chained.
    /// </summary>
    internal static unsafe CAtlException* SetExceptionHResult(CAtlException* exception, int hr)
    {
        *(int*)exception = hr;
        return exception;
    }

    internal static unsafe int ReleaseCriticalSection(CComCriticalSection* section)
    {
        // The section must not be in use when deleted; 0 is returned whatever the outcome.
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)section);
        return 0;
    }

    /// <summary>
    /// Copy-assigns a BSTR. A null source gives a null target; otherwise a fresh byte-length copy
    /// of the source string is stored in the target's first word.
    /// </summary>
    [SpecialName]
    internal static unsafe CComBSTR* AssignBstr(CComBSTR* bstr, CComBSTR* src)
    {
        char* copy;
        // The source's first word holds the BSTR pointer; zero means no string.
        uint source = (uint)(*(int*)src);
        if (source == 0u)
        {
            copy = null;
        }
        else
        {
            if (source != 0u)
            {
                // SysStringByteLen gives the source byte count, so embedded nulls and the exact
                // length are kept in the copy.
                copy = SysAllocStringByteLen((sbyte*)(*(int*)src), SysStringByteLen((char*)source));
            }
            else
            {
                copy = SysAllocStringByteLen(null, 0u);
            }

        }
        *(int*)bstr = (int)copy;
        // Raises through AtlThrow only when a non-null source gave a null copy, meaning the
        // allocation failed.
        if (*(int*)src != 0 && copy == null)
        {
            AtlThrow(-2147024882);
        }
        return bstr;
    }

    /// <summary>
    /// Returns a new BSTR duplicating the one held, or null when none is held. The caller owns the
    /// returned string.
    /// </summary>
    internal static unsafe char* AllocateBstrCopy(CComBSTR* bstr)
    {
        uint source = (uint)(*(int*)bstr);
        if (source == 0u)
        {
            return null;
        }
        if (source != 0u)
        {
            // The copy uses the source's byte length rather than scanning for a terminator.
            return SysAllocStringByteLen((sbyte*)(*(int*)bstr), SysStringByteLen((char*)source));
        }
        return SysAllocStringByteLen(null, 0u);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsBstrEmpty(CComBSTR* bstr)
    {
        // True only when no BSTR pointer is held; a held empty string counts as not empty.
        return *(int*)bstr == 0;
    }

    /// <summary>
    /// Copy-assigns a VARIANT through VariantCopy and raises through AtlThrow on failure.
    /// </summary>
    [SpecialName]
    internal static unsafe CComVariant* AssignVariant(CComVariant* variant, CComVariant* varSrc)
    {
        *(short*)variant = 0;
        // The type field was zeroed just before this call, so VariantCopy finds an empty
        // destination and releases nothing it held earlier.
        int result = VariantCopy((tagVARIANT*)variant, (tagVARIANT*)varSrc);
        // On failure the variant is left with type 10 and the failure code in its value field
        // before AtlThrow raises it.
        if (result < 0)
        {
            *(short*)variant = 10;
            *(int*)((nint)variant + 8) = result;
            AtlThrow(result);
        }
        return variant;
    }

    internal static unsafe int CopyVariant(CComVariant* variant, tagVARIANT* pSrc)
    {
        // Unlike AssignVariant, the destination type is not reset first, and the HRESULT is
        // returned instead of thrown.
        return VariantCopy((tagVARIANT*)variant, pSrc);
    }

    /// <summary>
    /// Throwing counterpart of CopyVariant. On a negative HRESULT it stores type 10 and the code in
    /// the value field, then raises, with no prior reset of the destination.
    /// </summary>
    internal static unsafe void CopyVariantChecked(CComVariant* variant, tagVARIANT* pSrc)
    {
        int result = VariantCopy((tagVARIANT*)variant, pSrc);
        if (result < 0)
        {
            *(short*)variant = 10;
            *(int*)((nint)variant + 8) = result;
            AtlThrow(result);
        }
    }

    /// <summary>
    /// Transfers the raw handle from h to handle and leaves h holding 0, so only the target owns it
    /// afterwards.
    /// </summary>
    [SpecialName]
    internal static unsafe CHandle* MoveHandleAssign(CHandle* handle, CHandle* h)
    {
        // The value is read before h is cleared; this order matters when handle and h are the same
        // object.
        void* value = (void*)(*(int*)h);
        *(int*)h = 0;
        *(int*)handle = (int)value;
        return handle;
    }

    /// <summary>
    /// Stores h as the held value without closing or checking any previous one.
    /// </summary>
    internal static unsafe void AttachHandle(CHandle* handle, void* h)
    {
        *(int*)handle = (int)h;
    }

    /// <summary>
    /// Returns the held handle and zeroes the slot, handing ownership to the caller.
    /// </summary>
    internal static unsafe void* DetachHandle(CHandle* handle)
    {
        int value = *(int*)handle;
        *(int*)handle = 0;
        return (void*)value;
    }

    internal static unsafe CAtlReleaseManagedClassFactories* GetClassFactoryReleaser(CAtlReleaseManagedClassFactories* releaser)
    {
        return releaser;
    }

    /// <summary>
    /// Registers ExitHandler with _atexit_m.
    /// </summary>
    internal static unsafe void RegisterExitHandler()
    {
        _atexit_m((delegate* <void>)(&ExitHandler));
    }

    /// <summary>
    /// Move-assigns a registry key. The HKEY moves from key to target, and the second word is
    /// zeroed in both.
    /// </summary>
    [SpecialName]
    internal static unsafe CRegKey* AssignRegKey(CRegKey* target, CRegKey* key)
    {
        // The key is captured before key is cleared, so target still receives it when both point
        // to the same object.
        HKEY__* hkey = (HKEY__*)(*(int*)key);
        *(int*)key = 0;
        *(int*)((nint)key + 4) = 0;
        *(int*)target = (int)hkey;
        *(int*)((nint)target + 4) = 0;
        return target;
    }

    /// <summary>
    /// Returns the held HKEY and zeroes both words, so the CRegKey no longer refers to it.
    /// </summary>
    internal static unsafe HKEY__* DetachRegKey(CRegKey* key)
    {
        int hkey = *(int*)key;
        *(int*)key = 0;
        *(int*)((nint)key + 4) = 0;
        return (HKEY__*)hkey;
    }

    /// <summary>
    /// Stores hKey and zeroes the second word; whatever key was held before is overwritten.
    /// </summary>
    internal static unsafe void AttachRegKey(CRegKey* key, HKEY__* hKey)
    {
        *(int*)key = (int)hKey;
        *(int*)((nint)key + 4) = 0;
    }

    /// <summary>
    /// Element vector layout: +12 is the first element, +16 is one past the last, +20 is the end of
    /// storage, and each element is 28 bytes.
    /// </summary>
    internal static unsafe uint GetElementCount(ElementVector* vector)
    {
        // Size is (last - first) / 28; a 84-byte span gives 3.
        return (uint)(((int)(*(int*)((nint)vector + 16)) - (int)(*(int*)((nint)vector + 12))) / 28);
    }

    internal static unsafe Element* GetElementAt(ElementVector* vector, uint _Pos)
    {
        // An out-of-range position calls _invalid_parameter_noinfo before the address is formed.
        if (_Pos >= (uint)(((int)(*(int*)((nint)vector + 16)) - (int)(*(int*)((nint)vector + 12))) / 28))
        {
            _invalid_parameter_noinfo();
        }

        // Position 2 resolves to first + 56.
        return (Element*)((int)(_Pos * 28u) + *(int*)((nint)vector + 12));
    }

    internal static unsafe void ReleaseContainerAux(ElementAuxHolder* holder)
    {
        // Frees the block whose pointer is held in the holder's first word.
        delete((void*)(*(int*)holder));
    }

    internal static unsafe ElementAllocator* GetSelf(ElementAllocator* allocator)
    {
        return allocator;
    }

    [SpecialName]
    internal static unsafe ElementAllocator* AssignSelf(ElementAllocator* left, ElementAllocator* right)
    {
        // Returns left without copying anything from right.
        return left;
    }

    /// <summary>
    /// Returns the capacity, (end of storage - first) / 28, or 0 when no storage has been
    /// allocated.
    /// </summary>
    internal static unsafe uint GetCount(ElementVector* vector)
    {
        uint first = (uint)(*(int*)((nint)vector + 12));
        int count;
        if (first == 0u)
        {
            count = 0;
        }
        else
        {
            count = ((int)(*(int*)((nint)vector + 20)) - (int)first) / 28;
        }

        return (uint)count;
    }

    /// <summary>
    /// Builds an iterator at the first element. Word 0 gets the vector's first word, used as the
    /// owner tag by the comparison helpers, and word 4 gets the element pointer.
    /// </summary>
    internal static unsafe ElementIterator* GetBeginIterator(ElementVector* vector, ElementIterator* iterator)
    {
        Element* first = (Element*)(*(int*)((nint)vector + 12));
        *(int*)iterator = 0;
        // A first pointer past last means the vector is inconsistent, so _invalid_parameter_noinfo
        // is called.
        if (!((uint)first <= (uint)(*(int*)((nint)vector + 16))))
        {
            _invalid_parameter_noinfo();
        }

        *(int*)iterator = *(int*)vector;
        *(int*)((nint)iterator + 4) = (int)first;
        return iterator;
    }

    /// <summary>
    /// Same as GetBeginIterator but points at one past the last element.
    /// </summary>
    internal static unsafe ElementIterator* GetEndIterator(ElementVector* vector, ElementIterator* iterator)
    {
        Element* last = (Element*)(*(int*)((nint)vector + 16));
        *(int*)iterator = 0;
        if (!((uint)(*(int*)((nint)vector + 12)) <= (uint)last))
        {
            _invalid_parameter_noinfo();
        }

        *(int*)iterator = *(int*)vector;
        *(int*)((nint)iterator + 4) = (int)last;
        return iterator;
    }

    /// <summary>
    /// Resets the vector, then allocates room for _Capacity elements with none constructed. Returns
    /// false for 0 and true once storage exists.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ReserveCapacity(ElementVector* vector, uint _Capacity)
    {
        *(int*)((nint)vector + 12) = 0;
        *(int*)((nint)vector + 16) = 0;
        *(int*)((nint)vector + 20) = 0;
        // Zero capacity leaves all three pointers null.
        if (_Capacity == 0u)
        {
            return false;
        }
        // 153391689 is the largest count whose size times 28 (4294967292 bytes) still fits in 32
        // bits.
        if (153391689u < _Capacity)
        {
            ThrowElementVectorTooLong();
        }

        // AllocateElements receives the allocator embedded at +8.
        Element* elements = AllocateElements((ElementAllocator*)((nint)vector + 8), _Capacity);
        *(int*)((nint)vector + 12) = (int)elements;
        *(int*)((nint)vector + 16) = (int)elements;
        *(int*)((nint)vector + 20) = (int)((int)_Capacity * 28 + (nint)elements);
        return true;
    }

    /// <summary>
    /// Destroys every live element from first to last, frees the storage, and nulls all three
    /// pointers, so a second call does nothing.
    /// </summary>
    internal static unsafe void ReleaseElements(ElementVector* vector)
    {
        Element* element;
        Element* last;
        uint first = (uint)(*(int*)((nint)vector + 12));
        if (first != 0u)
        {
            last = (Element*)(*(int*)((nint)vector + 16));
            element = (Element*)first;
            // An empty vector with storage skips the destructor loop but still frees the block.
            if (element != last)
            {
                do
                {
                    DestructElement(element);
                    element = (Element*)((nint)element + 28);
                } while (element != last);
            }

            // The storage is freed only after every element's destructor has run.
            delete((void*)(*(int*)((nint)vector + 12)));
        }

        *(int*)((nint)vector + 12) = 0;
        *(int*)((nint)vector + 16) = 0;
        *(int*)((nint)vector + 20) = 0;
    }

    /// <summary>
    /// Allocates a 4-byte proxy holding a pointer back to holder, then stores the proxy in holder's
    /// first word. If allocation yields null, holder gets null.
    /// </summary>
    internal static unsafe ElementAuxHolder* AllocateContainerAux(ElementAuxHolder* holder, ElementAllocator* _Al)
    {
        void* memory = @new(4u);
        _Aux_cont* proxy;
        bool constructed = false;
        try
        {
            if (memory != null)
            {
                *(int*)memory = (int)holder;
                proxy = (_Aux_cont*)memory;
            }
            else
            {
                proxy = null;
            }
            constructed = true;
        }
        finally
        {
            // Only an exception during the guarded block reaches this; the two-argument delete
            // frees the proxy memory.
            if (!constructed)
            {
                delete(memory, memory);
            }
        }
        *(int*)holder = (int)proxy;
        return holder;
    }

    internal static unsafe void ReleaseProxy(ElementAuxHolderB* holder)
    {
        // Frees the proxy pointed to by the holder's first word.
        delete((void*)(*(int*)holder));
    }

    internal static unsafe void DeallocateElements(ElementAllocator* allocator, Element* _Ptr, uint count)
    {
        // count is not used; the whole block at _Ptr is released.
        delete(_Ptr);
    }

    internal static unsafe uint GetMaxSize(ElementVector* vector)
    {
        // Same 28-byte-element limit as the ReserveCapacity check.
        return 153391689u;
    }

    /// <summary>
    /// Runs DestructElement on each 28-byte element in [_First, _Last) without freeing storage; the
    /// vector argument is not read.
    /// </summary>
    internal static unsafe void DestroyRange(ElementVector* vector, Element* _First, Element* _Last)
    {
        Element* element = _First;
        if (_First != _Last)
        {
            do
            {
                DestructElement(element);
                element = (Element*)((nint)element + 28);
            } while (element != _Last);
        }
    }

    /// <summary>
    /// Same as AllocateContainerAux for the second holder type: a 4-byte proxy pointing back at
    /// holder, stored in holder's first word.
    /// </summary>
    internal static unsafe ElementAuxHolderB* AllocateAuxContainer(ElementAuxHolderB* holder, ElementAllocator* _Al)
    {
        void* memory = @new(4u);
        _Aux_cont* proxy;
        bool constructed = false;
        try
        {
            if (memory != null)
            {
                *(int*)memory = (int)holder;
                proxy = (_Aux_cont*)memory;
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

    /// <summary>
    /// Wraps a raw element pointer as an iterator after checking it lies within [first, last] of
    /// the given container, end position included.
    /// </summary>
    internal static unsafe ElementIterator* MakeIteratorFromPointer(ElementIterator* iterator, Element* _Ptr, _Container_base_aux* _Pvector)
    {
        *(int*)iterator = 0;
        // A null container or a pointer outside that range calls _invalid_parameter_noinfo.
        if (_Pvector == null || (uint)(*(int*)((nint)_Pvector + 12)) > (uint)_Ptr || !((uint)_Ptr <= (uint)(*(int*)((nint)_Pvector + 16))))
        {
            _invalid_parameter_noinfo();
        }

        *(int*)iterator = *(int*)_Pvector;
        *(int*)((nint)iterator + 4) = (int)_Ptr;
        return iterator;
    }

    /// <summary>
    /// Element distance between two iterators. Both must carry the same nonzero owner word.
    /// </summary>
    internal static unsafe int GetIteratorDistance(ElementConstIterator* iterator, ElementConstIterator* _Right)
    {
        uint owner = (uint)(*(int*)iterator);
        // An unset owner or a mismatched owner calls _invalid_parameter_noinfo.
        if (owner == 0u || (int)owner != *(int*)_Right)
        {
            _invalid_parameter_noinfo();
        }

        // Byte difference divided by 28; pointers 84 bytes apart give 3, negative when iterator is
        // before _Right.
        return ((int)(*(int*)((nint)iterator + 4)) - (int)(*(int*)((nint)_Right + 4))) / 28;
    }

    /// <summary>
    /// Pointer inequality after the same owner check as GetIteratorDistance.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsIteratorNotEqual(ElementConstIterator* iterator, ElementConstIterator* _Right)
    {
        uint owner = (uint)(*(int*)iterator);
        if (owner == 0u || (int)owner != *(int*)_Right)
        {
            _invalid_parameter_noinfo();
        }

        return *(int*)((nint)iterator + 4) != *(int*)((nint)_Right + 4);
    }

    internal static unsafe uint GetMaxCount(ElementAllocator* allocator)
    {
        return 153391689u;
    }

    internal static unsafe ElementIterator* AdvanceIterator(ElementIterator* iterator, int _Off)
    {
        // Both iterator kinds share a layout, so the const advance routine updates this iterator
        // in place.
        AdvanceConstIterator((ElementConstIterator*)iterator, _Off);
        return iterator;
    }

    /// <summary>
    /// Const-iterator version of MakeIteratorFromPointer with the same range check.
    /// </summary>
    internal static unsafe ElementConstIterator* MakeIterator(ElementConstIterator* iterator, Element* _Ptr, _Container_base_aux* _Pvector)
    {
        *(int*)iterator = 0;
        if (_Pvector == null || (uint)(*(int*)((nint)_Pvector + 12)) > (uint)_Ptr || !((uint)_Ptr <= (uint)(*(int*)((nint)_Pvector + 16))))
        {
            _invalid_parameter_noinfo();
        }

        *(int*)iterator = *(int*)_Pvector;
        *(int*)((nint)iterator + 4) = (int)_Ptr;
        return iterator;
    }

    /// <summary>
    /// Pointer equality; iterators from different containers or unset iterators trigger
    /// _invalid_parameter_noinfo instead of comparing.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsIteratorEqual(ElementConstIterator* iterator, ElementConstIterator* _Right)
    {
        uint owner = (uint)(*(int*)iterator);
        if (owner == 0u || (int)owner != *(int*)_Right)
        {
            _invalid_parameter_noinfo();
        }

        return *(int*)((nint)iterator + 4) == *(int*)((nint)_Right + 4);
    }

    internal static unsafe zo* InitializeZeroO(zo* a)
    {
        *(int*)a = 0;
        return a;
    }

    internal static unsafe zp* InitializeZeroP(zp* a)
    {
        *(int*)a = 0;
        return a;
    }

    /// <summary>
    /// Assigns elements front to back from [_First, _Last) to _Dest and returns the end of the
    /// destination range.
    /// </summary>
    internal static unsafe Element* CopyRangeForward(Element* _First, Element* _Last, Element* _Dest)
    {
        Element* source;
        Element* offset;
        // The end is computed up front as _Dest plus whole elements; three elements put it at
        // _Dest + 84.
        Element* end = (Element*)(((nint)_Last - (nint)_First) / 28 * 28 + (nint)_Dest);
        source = _First;
        if (_First != _Last)
        {
            // A constant byte offset from source to destination lets one moving pointer address
            // both ranges.
            offset = (Element*)((nint)_Dest - (nint)_First);
            do
            {
                // Front-to-back order means each source element is read before any destination
                // write that lies after it.
                AssignElement((Element*)((nint)offset + (nint)source), source);
                source = (Element*)((nint)source + 28);
            } while (source != _Last);
        }
        return end;
    }

    /// <summary>
    /// Destroys each element in [_First, _Last); the allocator is not used.
    /// </summary>
    internal static unsafe void DestroyElements(Element* _First, Element* _Last, ElementAllocator* _Al)
    {
        Element* element = _First;
        if (_First != _Last)
        {
            do
            {
                DestructElement(element);
                element = (Element*)((nint)element + 28);
            } while (element != _Last);
        }
    }

    /// <summary>
    /// Assigns *_Val into every element of [_First, _Last); an empty range does nothing.
    /// </summary>
    internal static unsafe void FillRange(Element* _First, Element* _Last, Element* _Val)
    {
        Element* element = _First;
        if (_First != _Last)
        {
            do
            {
                AssignElement(element, _Val);
                element = (Element*)((nint)element + 28);
            } while (element != _Last);
        }
    }

    /// <summary>
    /// Assigns back to front, where _Dest is one past the destination's end. Returns the
    /// destination start.
    /// </summary>
    internal static unsafe Element* CopyRangeBackward(Element* _First, Element* _Last, Element* _Dest)
    {
        Element* source;
        Element* offset;
        // With three source elements (84 bytes), the returned start is _Dest - 84.
        Element* start = (Element*)((nint)_Dest - ((nint)_Last - (nint)_First) / 28 * 28);
        source = _Last;
        if (_First != _Last)
        {
            // The offset is taken from _Last because both ranges are walked downward from their
            // ends.
            offset = (Element*)((nint)_Dest - (nint)_Last);
            do
            {
                // The pointer steps back before the assignment, so _Last itself is never read.
                source = (Element*)((nint)source - 28);
                AssignElement((Element*)((nint)offset + (nint)source), source);
            } while (source != _First);
        }
        return start;
    }

    internal static unsafe PointerWrapper* GetSelfTag(PointerWrapper* tag, ElementAllocator* allocator)
    {
        return tag;
    }

    internal static unsafe Element* DereferenceIterator(Element** _It)
    {
        return *_It;
    }

    internal static unsafe random_access_iterator_tag* GetRandomAccessTagSelf(random_access_iterator_tag* tag, Element** first, Element** second)
    {
        return tag;
    }

    internal static unsafe _Nonscalar_ptr_iterator_tag CreateNonscalarTag(Element** first, Element** second)
    {
        return default(_Nonscalar_ptr_iterator_tag);
    }

    /// <summary>
    /// Same forward assignment and returned end as CopyRangeForward; the tag parameters only select
    /// this overload.
    /// </summary>
    internal static unsafe Element* CopyRangeWithTag(Element* _First, Element* _Last, Element* _Dest, random_access_iterator_tag categoryTag, _Nonscalar_ptr_iterator_tag pointerTag, _Range_checked_iterator_tag checkedTag)
    {
        Element* source;
        Element* offset;
        Element* end = (Element*)(((nint)_Last - (nint)_First) / 28 * 28 + (nint)_Dest);
        source = _First;
        if (_First != _Last)
        {
            offset = (Element*)((nint)_Dest - (nint)_First);
            do
            {
                AssignElement((Element*)((nint)offset + (nint)source), source);
                source = (Element*)((nint)source + 28);
            } while (source != _Last);
        }
        return end;
    }

    /// <summary>
    /// Destroys elements in [_First, _Last) by advancing _First itself.
    /// </summary>
    internal static unsafe void DestroyRangeWithTag(Element* _First, Element* _Last, ElementAllocator* _Al, _Nonscalar_ptr_iterator_tag pointerTag)
    {
        if (_First != _Last)
        {
            do
            {
                DestructElement(_First);
                _First = (Element*)((nint)_First + 28);
            } while (_First != _Last);
        }
    }

    /// <summary>
    /// Fill that advances _First directly, assigning *_Val into every element.
    /// </summary>
    internal static unsafe void FillRangeWithTag(Element* _First, Element* _Last, Element* _Val)
    {
        if (_First != _Last)
        {
            do
            {
                AssignElement(_First, _Val);
                _First = (Element*)((nint)_First + 28);
            } while (_First != _Last);
        }
    }

    internal static unsafe _Swap_move_tag CreateSwapMoveTag(Element** iterator)
    {
        return default(_Swap_move_tag);
    }

    /// <summary>
    /// Back to front like CopyRangeBackward, but each element goes through ExchangeElements rather
    /// than AssignElement.
    /// </summary>
    internal static unsafe Element* MoveRangeBackward(Element* _First, Element* _Last, Element* _Dest, random_access_iterator_tag categoryTag, _Swap_move_tag _Move_cat, _Range_checked_iterator_tag checkedTag)
    {
        Element* source;
        Element* offset;
        // The returned start is _Dest minus the range's byte length, rounded down to whole 28-byte
        // elements.
        Element* start = (Element*)((nint)_Dest - ((nint)_Last - (nint)_First) / 28 * 28);
        source = _Last;
        if (_First != _Last)
        {
            offset = (Element*)((nint)_Dest - (nint)_Last);
            do
            {
                source = (Element*)((nint)source - 28);
                // Exchanging leaves the previous destination contents in the source slots instead
                // of copying over them.
                ExchangeElements((Element*)((nint)offset + (nint)source), source);
            } while (source != _First);
        }
        return start;
    }

    /// <summary>
    /// A null _Ptr skips construction. If CopyConstructElement throws, the finally block calls the
    /// two-pointer delete on the same address.
    /// </summary>
    internal static unsafe void ConstructAt(ElementAllocator* allocator, Element* _Ptr, Element* _Val)
    {
        bool constructed = false;
        try
        {
            if (_Ptr != null)
            {
                CopyConstructElement(_Ptr, _Val);
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(_Ptr, _Ptr);
            }
        }
    }

    internal static unsafe void DestroyAt(ElementAllocator* allocator, Element* _Ptr)
    {
        DestructElement(_Ptr);
    }

    internal static unsafe Element* DereferenceIteratorChecked(Element** _It, _Unchanged_checked_iterator_base_type_tag baseTypeTag)
    {
        return *_It;
    }

    /// <summary>
    /// Forward copy that advances _Dest and _First together and returns the advanced _Dest as the
    /// end of the written range.
    /// </summary>
    internal static unsafe Element* CopyRangeForwardWithTag(Element* _First, Element* _Last, Element* _Dest, forward_iterator_tag categoryTag, _Nonscalar_ptr_iterator_tag pointerTag, _Range_checked_iterator_tag checkedTag)
    {
        if (_First != _Last)
        {
            do
            {
                AssignElement(_Dest, _First);
                _Dest = (Element*)((nint)_Dest + 28);
                _First = (Element*)((nint)_First + 28);
            } while (_First != _Last);
        }
        return _Dest;
    }

    /// <summary>
    /// Walks both ranges down from their ends, exchanging element by element. Returns the
    /// decremented _Dest, the start of the destination range.
    /// </summary>
    internal static unsafe Element* MoveRangeBackwardWithTag(Element* _First, Element* _Last, Element* _Dest, forward_iterator_tag categoryTag, _Swap_move_tag moveTag, _Range_checked_iterator_tag checkedTag)
    {
        if (_First != _Last)
        {
            do
            {
                _Last = (Element*)((nint)_Last - 28);
                _Dest = (Element*)((nint)_Dest - 28);
                ExchangeElements(_Dest, _Last);
            } while (_Last != _First);
        }
        return _Dest;
    }

    /// <summary>
    /// Same as ConstructAt without the allocator argument.
    /// </summary>
    internal static unsafe void ConstructInPlace(Element* _Ptr, Element* _Val)
    {
        bool constructed = false;
        try
        {
            if (_Ptr != null)
            {
                CopyConstructElement(_Ptr, _Val);
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(_Ptr, _Ptr);
            }
        }
    }

    internal static unsafe void DestroyInPlace(Element* _Ptr)
    {
        // Destructor only; the memory stays allocated.
        DestructElement(_Ptr);
    }

    /// <summary>
    /// Always destroys the element, but frees the memory only when bit 0 of flags is set; the
    /// pointer is returned in both cases.
    /// </summary>
    internal static unsafe void* ReleaseAndReturn(Element* element, uint flags)
    {
        DestructElement(element);
        if ((flags & 1u) != 0u)
        {
            delete(element);
        }

        return element;
    }

    internal static unsafe void SwapElements(Element* _Left, Element* _Right)
    {
        ExchangeElements(_Left, _Right);
    }

    internal static unsafe void SwapElementsChecked(Element* _Left, Element* _Right)
    {
        ExchangeElements(_Left, _Right);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsIteratorValid(_Iterator_base_secure* iterator)
    {
        // An iterator counts as valid when its owner word is nonzero.
        return *(int*)iterator != 0;
    }

    internal static unsafe Variant* InitializeVariantType(Variant* variant)
    {
        *(int*)variant = 13;
        return variant;
    }

    internal static unsafe void DestroyObject(ady* a)
    {
        // The pointer is passed to DestructElement as an Element.
        DestructElement((Element*)a);
    }
}
