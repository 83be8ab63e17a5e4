using System;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using ATL;
using std;
using Tools;
using Tools.ExternalSort;
using Tools.Geometry;

internal partial class Module1
{
    /// <summary>
    /// Writes the one value *_Val into _Count consecutive slots; a count of 0 writes nothing.
    /// </summary>
    internal static unsafe void CopyPointers(PQEntry** _First, uint _Count, PQEntry** _Val, _Range_checked_iterator_tag __unnamed003)
    {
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
    /// memmove_s allows source and destination to overlap. The returned pointer is one past the
    /// last slot written. Example: 3 pointers move 12 bytes and return _Dest + 12.
    /// </summary>
    internal static unsafe PQEntry** CopyPointerRange(PQEntry** _First, PQEntry** _Last, PQEntry** _Dest, PQEntryAllocator* __unnamed003, _Scalar_ptr_iterator_tag __unnamed004, _Range_checked_iterator_tag __unnamed005)
    {
        int a;
        uint b = (uint)(((int)((nint)_Last) - (int)((nint)_First)) >> 2);
        a = (int)(b * 4u);
        nint c = a + (nint)_Dest;
        if (b > 0u)
        {
            memmove_s((void*)_Dest, (uint)a, (void*)_First, (uint)a);
        }

        return (PQEntry**)c;
    }

    internal static double AbsoluteValue(double _X)
    {
        return Math.Abs(_X);
    }

    /// <summary>
    /// If the copy constructor throws, the finally block frees the 40 raw bytes; a failed
    /// allocation returns null without constructing.
    /// </summary>
    internal static unsafe LineSegment* CloneLineSegment(LineSegment* a)
    {
        LineSegment* b = (LineSegment*)@new(40u);
        bool d = false;
        LineSegment* c;
        try
        {
            if (b != null)
            {
                c = CopyConstructLineSegment(b, a, 1);
            }
            else
            {
                c = null;
            }
            d = true;
        }
        finally
        {
            if (!d)
            {
                delete((void*)b);
            }
        }
        return c;
    }

    internal static unsafe uint GetLineSegmentSize(LineSegment* a)
    {
        return (uint)((*(int*)((nint)a - 16)) * 16 + 4);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ContainsShapeForLineSegment(LineSegment* a, IShape* @in)
    {
        return false;
    }

    internal static unsafe uint GetLineSegmentDimension(LineSegment* a)
    {
        return (uint)(*(int*)((nint)a - 24));
    }

    internal static unsafe double GetLineSegmentMeasure(LineSegment* a)
    {
        return 0d;
    }

    /// <summary>
    /// Runs only when the dimension changes. Both buffers are freed and replaced, so old values are
    /// not kept.
    /// </summary>
    internal static unsafe void ResizeLineSegment(LineSegment* a, uint dimension)
    {
        if (*(int*)((nint)a + 8) != (int)dimension)
        {
            // The fields are zeroed after freeing and before allocating, so an allocation failure
            // leaves null pointers rather than freed ones.
            DeleteArray((void*)(*(int*)((nint)a + 12)));
            DeleteArray((void*)(*(int*)((nint)a + 16)));
            *(int*)((nint)a + 12) = 0;
            *(int*)((nint)a + 16) = 0;
            *(int*)((nint)a + 8) = (int)dimension;
            uint b, c, d;
            // Doubling three times overflows 32 bits above 536870911, so larger sizes request
            // uint.MaxValue bytes, which the allocator cannot satisfy, instead of a wrapped small
            // size. Example: 3 gives 24 bytes, while 536870912 << 3 would wrap to 0.
            if (dimension <= 536870911u)
            {
                d = dimension << 3;
            }
            else
            {
                d = uint.MaxValue;
            }

            *(int*)((nint)a + 12) = (int)NewArray(d);
            c = (uint)(*(int*)((nint)a + 8));
            if (c <= 536870911u)
            {
                b = c << 3;
            }
            else
            {
                b = uint.MaxValue;
            }

            *(int*)((nint)a + 16) = (int)NewArray(b);
        }
    }

    internal static unsafe Point* ClonePoint(Point* a)
    {
        Point* b = (Point*)@new(36u);
        bool d = false;
        Point* c;
        try
        {
            if (b != null)
            {
                c = CopyConstructPoint(b, a, 1);
            }
            else
            {
                c = null;
            }
            d = true;
        }
        finally
        {
            if (!d)
            {
                delete((void*)b);
            }
        }
        return c;
    }

    internal static unsafe uint GetPointSize(Point* a)
    {
        return (uint)((*(int*)((nint)a - 12)) * 8 + 4);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ContainsShapeForPoint(Point* a, IShape* @in)
    {
        return false;
    }

    internal static unsafe uint GetPointDimension(Point* a)
    {
        return (uint)(*(int*)((nint)a - 20));
    }

    internal static unsafe double GetPointMeasure(Point* a)
    {
        return 0d;
    }

    internal static unsafe void ResizePoint(Point* a, uint dimension)
    {
        if (*(int*)((nint)a + 8) != (int)dimension)
        {
            DeleteArray((void*)(*(int*)((nint)a + 12)));
            *(int*)((nint)a + 12) = 0;
            *(int*)((nint)a + 8) = (int)dimension;
            uint b;
            if (dimension <= 536870911u)
            {
                b = dimension << 3;
            }
            else
            {
                b = uint.MaxValue;
            }

            *(int*)((nint)a + 12) = (int)NewArray(b);
        }
    }

    /// <summary>
    /// AdvanceRand48State advances the 48-bit state held in three 16-bit words before any result is
    /// read.
    /// </summary>
    internal static unsafe int nrand48(ushort* xseed)
    {
        AdvanceRand48State(xseed);
        // Takes the top 31 state bits, word 2 shifted left 15 plus word 1 shifted right 1, so the
        // result is always in 0..2^31-1.
        return (*(ushort*)((nint)xseed + 2) >>> 1) + (int)*(ushort*)((nint)xseed + 4) * 32768;
    }

    internal static unsafe int jrand48(ushort* xseed)
    {
        AdvanceRand48State(xseed);
        // Takes the top 32 state bits. The int product wraps for word 2 values of 32768 and above,
        // so the result covers the whole signed range.
        return *(ushort*)((nint)xseed + 4) * 65536 + *(ushort*)((nint)xseed + 2);
    }

    internal static unsafe double erand48(ushort* xseed)
    {
        AdvanceRand48State(xseed);
        // Sums word 2 * 2^-16, word 1 * 2^-32 and word 0 * 2^-48, giving a value in [0, 1).
        double a = ldexp(*(ushort*)((nint)xseed + 2), -32) + ldexp(*xseed, -48);
        return ldexp(*(ushort*)((nint)xseed + 4), -16) + a;
    }

    internal static unsafe Region* CloneRegion(Region* a)
    {
        Region* b = (Region*)@new(40u);
        bool d = false;
        Region* c;
        try
        {
            if (b != null)
            {
                c = CopyConstructRegion(b, a, 1);
            }
            else
            {
                c = null;
            }
            d = true;
        }
        finally
        {
            if (!d)
            {
                delete((void*)b);
            }
        }
        return c;
    }

    internal static unsafe uint GetRegionSize(Region* a)
    {
        return (uint)((*(int*)((nint)a - 16)) * 16 + 4);
    }

    internal static unsafe uint GetRegionDimension(Region* a)
    {
        return (uint)(*(int*)((nint)a - 24));
    }

    internal static unsafe void ResizeRegion(Region* a, uint dimension)
    {
        if (*(int*)((nint)a + 8) != (int)dimension)
        {
            DeleteArray((void*)(*(int*)((nint)a + 12)));
            DeleteArray((void*)(*(int*)((nint)a + 16)));
            *(int*)((nint)a + 12) = 0;
            *(int*)((nint)a + 16) = 0;
            *(int*)((nint)a + 8) = (int)dimension;
            uint b, c, d;
            if (dimension <= 536870911u)
            {
                d = dimension << 3;
            }
            else
            {
                d = uint.MaxValue;
            }

            *(int*)((nint)a + 12) = (int)NewArray(d);
            c = (uint)(*(int*)((nint)a + 8));
            if (c <= 536870911u)
            {
                b = c << 3;
            }
            else
            {
                b = uint.MaxValue;
            }

            *(int*)((nint)a + 16) = (int)NewArray(b);
        }
    }

    /// <summary>
    /// Returns 1 for a null context, otherwise 0. The five words at 0..16 receive the standard
    /// SHA-1 initial hash values, and the length, block index, finalized flag and error code are
    /// cleared.
    /// </summary>
    internal static unsafe int SHA1Reset(SHA1Context* context)
    {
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
        return 0;
    }

    /// <summary>
    /// A zero length returns success before the null checks, so null arguments with length 0 are
    /// not reported.
    /// </summary>
    internal static unsafe int SHA1Input(SHA1Context* context, byte* message_array, uint length)
    {
        if (length == 0u)
        {
            return 0;
        }
        if (context != null && message_array != null)
        {
            // Input after the digest has been finalized (flag at +96) marks the context with error
            // 3 and refuses it; any earlier stored error is returned without adding bytes.
            if (*(int*)((nint)context + 96) != 0)
            {
                *(int*)((nint)context + 100) = 3;
                return 3;
            }
            int a = *(int*)((nint)context + 100);
            if (a != 0)
            {
                return a;
            }
            do
            {
                length--;
                if (*(int*)((nint)context + 100) != 0)
                {
                    break;
                }
                *(byte*)((nint)context + *(int*)((nint)context + 28) + 32) = *message_array;
                *(int*)((nint)context + 28) = *(int*)((nint)context + 28) + 1;
                int b = *(int*)((nint)context + 28);
                *(int*)((nint)context + 20) = *(int*)((nint)context + 20) + 8;
                if (*(int*)((nint)context + 20) == 0)
                {
                    *(int*)((nint)context + 24) = *(int*)((nint)context + 24) + 1;
                    // If the high word also wraps, the message exceeds 2^64 bits and the context
                    // is marked with error 1; later bytes are then dropped by the check at the top
                    // of the loop.
                    if (*(int*)((nint)context + 24) == 0)
                    {
                        *(int*)((nint)context + 100) = 1;
                    }
                }
                // The block buffer at +32 holds 64 bytes; a full block is hashed as soon as the
                // 64th byte arrives.
                if (b == 64)
                {
                    SHA1ProcessMessageBlock(context);
                }

                message_array++;
            } while (length != 0u);
            return 0;
        }
        return 1;
    }

    internal static unsafe void SHA1PadMessage(SHA1Context* context)
    {
        int a;
        uint b, c;
        int d = *(int*)((nint)context + 28);
        // The last 8 bytes of a block (56..63) hold the length, so an index above 55 leaves no
        // room for it: this block is closed with 0x80 and zeros and hashed, and the length goes
        // into a further block of zeros.
        if (d > 55)
        {
            *(sbyte*)((nint)context + d + 32) = unchecked((sbyte)128);
            *(int*)((nint)context + 28) = *(int*)((nint)context + 28) + 1;
            a = *(int*)((nint)context + 28);
            if (a < 64)
            {
                do
                {
                    *(sbyte*)((nint)context + a + 32) = 0;
                    *(int*)((nint)context + 28) = *(int*)((nint)context + 28) + 1;
                    a = *(int*)((nint)context + 28);
                } while (*(int*)((nint)context + 28) < 64);
            }
            SHA1ProcessMessageBlock(context);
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
            *(sbyte*)((nint)context + d + 32) = unchecked((sbyte)128);
            *(int*)((nint)context + 28) = *(int*)((nint)context + 28) + 1;
            a = *(int*)((nint)context + 28);
            if (a < 56)
            {
                do
                {
                    *(sbyte*)((nint)context + a + 32) = 0;
                    *(int*)((nint)context + 28) = *(int*)((nint)context + 28) + 1;
                    a = *(int*)((nint)context + 28);
                } while (*(int*)((nint)context + 28) < 56);
            }
        }
        // The 64-bit bit count is stored big-endian at block bytes 56..63 (context +88..+95), high
        // word first.
        c = (uint)(*(int*)((nint)context + 24));
        *(sbyte*)((nint)context + 88) = (sbyte)(((int)c) >>> 24);
        *(sbyte*)((nint)context + 89) = (sbyte)(((int)c) >>> 16);
        *(sbyte*)((nint)context + 90) = (sbyte)(((int)c) >>> 8);
        *(sbyte*)((nint)context + 91) = (sbyte)c;
        b = (uint)(*(int*)((nint)context + 20));
        *(sbyte*)((nint)context + 92) = (sbyte)(((int)b) >>> 24);
        *(sbyte*)((nint)context + 93) = (sbyte)(((int)b) >>> 16);
        *(sbyte*)((nint)context + 94) = (sbyte)(((int)b) >>> 8);
        *(sbyte*)((nint)context + 95) = (sbyte)b;
        SHA1ProcessMessageBlock(context);
    }

    internal static unsafe int DeleteFile(char* lpFileName)
    {
        return DeleteFileW(lpFileName);
    }

    internal static uint GetConstantThree()
    {
        return 3u;
    }

    internal static unsafe CAtlException* SetExceptionHResult(CAtlException* a, int hr)
    {
        *(int*)a = hr;
        return a;
    }

    /// <summary>
    /// Always reports 0.
    /// </summary>
    internal static unsafe int ReleaseCriticalSection(CComCriticalSection* a)
    {
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)a);
        return 0;
    }

    [SpecialName]
    internal static unsafe CComBSTR* AssignBstr(CComBSTR* a, CComBSTR* src)
    {
        char* b;
        uint c = (uint)(*(int*)src);
        // A null source yields a null copy with no error. Otherwise the copy uses the byte length,
        // so embedded nulls and odd byte counts survive.
        if ((sbyte)(c == 0u ? 1 : 0) != 0)
        {
            b = null;
        }
        else
        {
            if (c != 0u)
            {
                b = SysAllocStringByteLen((sbyte*)(*(int*)src), SysStringByteLen((char*)c));
            }
            else
            {
                b = SysAllocStringByteLen(null, 0u);
            }

        }
        *(int*)a = (int)b;
        // Raises through AtlThrow only when a non-null source gave a null copy, meaning the
        // allocation failed.
        if ((sbyte)(*(int*)src == 0 ? 1 : 0) == 0 && (sbyte)(b == null ? 1 : 0) != 0)
        {
            AtlThrow(-2147024882);
        }
        return a;
    }

    internal static unsafe char* AllocateBstrCopy(CComBSTR* a)
    {
        uint b = (uint)(*(int*)a);
        if ((sbyte)(b == 0u ? 1 : 0) != 0)
        {
            return null;
        }
        if (b != 0u)
        {
            return SysAllocStringByteLen((sbyte*)(*(int*)a), SysStringByteLen((char*)b));
        }
        return SysAllocStringByteLen(null, 0u);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsBstrEmpty(CComBSTR* a)
    {
        return (sbyte)(*(int*)a == 0 ? 1 : 0) != 0;
    }

    [SpecialName]
    internal static unsafe CComVariant* AssignVariant(CComVariant* a, CComVariant* varSrc)
    {
        *(short*)a = 0;
        int b = VariantCopy((tagVARIANT*)a, (tagVARIANT*)varSrc);
        // On failure the variant is left with type 10 and the failure code in its value field
        // before AtlThrow raises it.
        if (b < 0)
        {
            *(short*)a = 10;
            *(int*)((nint)a + 8) = b;
            AtlThrow(b);
        }
        return a;
    }

    internal static unsafe int CopyVariant(CComVariant* a, tagVARIANT* pSrc)
    {
        return VariantCopy((tagVARIANT*)a, pSrc);
    }

    internal static unsafe void CopyVariantChecked(CComVariant* a, tagVARIANT* pSrc)
    {
        int b = VariantCopy((tagVARIANT*)a, pSrc);
        if (b < 0)
        {
            *(short*)a = 10;
            *(int*)((nint)a + 8) = b;
            AtlThrow(b);
        }
    }

    /// <summary>
    /// Transfers ownership: the source handle is zeroed so only one object holds the value.
    /// </summary>
    [SpecialName]
    internal static unsafe CHandle* MoveHandleAssign(CHandle* a, CHandle* h)
    {
        void* b = (void*)(*(int*)h);
        *(int*)h = 0;
        *(int*)a = (int)b;
        return a;
    }

    internal static unsafe void AttachHandle(CHandle* a, void* h)
    {
        *(int*)a = (int)h;
    }

    internal static unsafe void* DetachHandle(CHandle* a)
    {
        int b = *(int*)a;
        *(int*)a = 0;
        return (void*)b;
    }

    internal static unsafe CAtlReleaseManagedClassFactories* GetClassFactoryReleaser(CAtlReleaseManagedClassFactories* a)
    {
        return a;
    }

    /// <summary>
    /// Registers ExitHandler with _atexit_m.
    /// </summary>
    internal static unsafe void RegisterExitHandler()
    {
        _atexit_m((delegate* <void>)(&ExitHandler));
    }

    /// <summary>
    /// Moves the key and clears the second field of both objects, so the source no longer refers to
    /// the key.
    /// </summary>
    [SpecialName]
    internal static unsafe CRegKey* AssignRegKey(CRegKey* a, CRegKey* key)
    {
        HKEY__* b = (HKEY__*)(*(int*)key);
        *(int*)key = 0;
        *(int*)((nint)key + 4) = 0;
        *(int*)a = (int)b;
        *(int*)((nint)a + 4) = 0;
        return a;
    }

    internal static unsafe HKEY__* DetachRegKey(CRegKey* a)
    {
        int b = *(int*)a;
        *(int*)a = 0;
        *(int*)((nint)a + 4) = 0;
        return (HKEY__*)b;
    }

    internal static unsafe void AttachRegKey(CRegKey* a, HKEY__* hKey)
    {
        *(int*)a = (int)hKey;
        *(int*)((nint)a + 4) = 0;
    }

    internal static unsafe uint GetElementCount(ElementVector* a)
    {
        return (uint)(((int)(*(int*)((nint)a + 16)) - (int)(*(int*)((nint)a + 12))) / 28);
    }

    /// <summary>
    /// Positions at or past the used end go to _invalid_parameter_noinfo; elements are 28 bytes
    /// apart.
    /// </summary>
    internal static unsafe Element* GetElementAt(ElementVector* a, uint _Pos)
    {
        if (_Pos >= (uint)(((int)(*(int*)((nint)a + 16)) - (int)(*(int*)((nint)a + 12))) / 28))
        {
            _invalid_parameter_noinfo();
        }

        return (Element*)((int)(_Pos * 28u) + *(int*)((nint)a + 12));
    }

    internal static unsafe void ReleaseContainerAux(ElementAuxHolder* a)
    {
        delete((void*)(*(int*)a));
    }

    internal static unsafe ElementAllocator* GetSelf(ElementAllocator* a)
    {
        return a;
    }

    [SpecialName]
    internal static unsafe ElementAllocator* AssignSelf(ElementAllocator* a, ElementAllocator* b)
    {
        return a;
    }

    /// <summary>
    /// Measures from begin to the capacity end at +20, not the used end at +16, and gives 0 when no
    /// buffer exists.
    /// </summary>
    internal static unsafe uint GetCount(ElementVector* a)
    {
        uint b = (uint)(*(int*)((nint)a + 12));
        int c;
        if (b == 0u)
        {
            c = 0;
        }
        else
        {
            c = ((int)(*(int*)((nint)a + 20)) - (int)b) / 28;
        }

        return (uint)c;
    }

    internal static unsafe ElementIterator* GetBeginIterator(ElementVector* a, ElementIterator* b)
    {
        Element* c = (Element*)(*(int*)((nint)a + 12));
        *(int*)b = 0;
        if (!((uint)c <= (uint)(*(int*)((nint)a + 16))))
        {
            _invalid_parameter_noinfo();
        }

        *(int*)b = *(int*)a;
        *(int*)((nint)b + 4) = (int)c;
        return b;
    }

    internal static unsafe ElementIterator* GetEndIterator(ElementVector* a, ElementIterator* b)
    {
        Element* c = (Element*)(*(int*)((nint)a + 16));
        *(int*)b = 0;
        if (!((uint)(*(int*)((nint)a + 12)) <= (uint)c))
        {
            _invalid_parameter_noinfo();
        }

        *(int*)b = *(int*)a;
        *(int*)((nint)b + 4) = (int)c;
        return b;
    }

    /// <summary>
    /// All three pointers are cleared first. A zero capacity returns false and allocates nothing;
    /// otherwise begin and end share the new buffer and the capacity end sits at begin + capacity *
    /// 28.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ReserveCapacity(ElementVector* a, uint _Capacity)
    {
        *(int*)((nint)a + 12) = 0;
        *(int*)((nint)a + 16) = 0;
        *(int*)((nint)a + 20) = 0;
        if (_Capacity == 0u)
        {
            return false;
        }
        // 153391689 is the largest count of 28-byte elements whose byte size fits in 32 bits
        // (153391689 * 28 = 4294967292).
        if (153391689u < _Capacity)
        {
            ThrowElementVectorTooLong();
        }

        Element* b = AllocateElements((ElementAllocator*)((nint)a + 8), _Capacity);
        *(int*)((nint)a + 12) = (int)b;
        *(int*)((nint)a + 16) = (int)b;
        *(int*)((nint)a + 20) = (int)((int)_Capacity * 28 + (nint)b);
        return true;
    }

    /// <summary>
    /// Every element is destroyed before the buffer is freed, and all three pointers are cleared
    /// afterwards even when no buffer existed.
    /// </summary>
    internal static unsafe void ReleaseElements(ElementVector* a)
    {
        Element* b;
        Element* c;
        uint d = (uint)(*(int*)((nint)a + 12));
        if (d != 0u)
        {
            c = (Element*)(*(int*)((nint)a + 16));
            b = (Element*)d;
            if (b != c)
            {
                do
                {
                    DestructElement(b);
                    b = (Element*)((nint)b + 28);
                } while (b != c);
            }

            delete((void*)(*(int*)((nint)a + 12)));
        }

        *(int*)((nint)a + 12) = 0;
        *(int*)((nint)a + 16) = 0;
        *(int*)((nint)a + 20) = 0;
    }

    /// <summary>
    /// Allocates a 4-byte proxy that points back to the container and stores it in the container's
    /// first field; a failed allocation stores null.
    /// </summary>
    internal static unsafe ElementAuxHolder* AllocateContainerAux(ElementAuxHolder* a, ElementAllocator* _Al)
    {
        void* b = @new(4u);
        _Aux_cont* c;
        _Aux_cont* d = (_Aux_cont*)b;
        bool e = false;
        try
        {
            if (b != null)
            {
                *(int*)b = (int)a;
                c = (_Aux_cont*)b;
            }
            else
            {
                c = null;
            }
            e = true;
        }
        finally
        {
            if (!e)
            {
                delete((void*)d, b);
            }
        }
        *(int*)a = (int)c;
        return a;
    }

    internal static unsafe void ReleaseProxy(ElementAuxHolderB* a)
    {
        delete((void*)(*(int*)a));
    }

    internal static unsafe void DeallocateElements(ElementAllocator* a, Element* _Ptr, uint __unnamed001)
    {
        delete((void*)_Ptr);
    }

    internal static unsafe uint GetMaxSize(ElementVector* a)
    {
        return 153391689u;
    }

    internal static unsafe void DestroyRange(ElementVector* a, Element* _First, Element* _Last)
    {
        Element* b = _First;
        if (_First != _Last)
        {
            do
            {
                DestructElement(b);
                b = (Element*)((nint)b + 28);
            } while (b != _Last);
        }
    }

    internal static unsafe ElementAuxHolderB* AllocateAuxContainer(ElementAuxHolderB* a, ElementAllocator* _Al)
    {
        void* b = @new(4u);
        _Aux_cont* c;
        _Aux_cont* d = (_Aux_cont*)b;
        bool e = false;
        try
        {
            if (b != null)
            {
                *(int*)b = (int)a;
                c = (_Aux_cont*)b;
            }
            else
            {
                c = null;
            }
            e = true;
        }
        finally
        {
            if (!e)
            {
                delete((void*)d, b);
            }
        }
        *(int*)a = (int)c;
        return a;
    }

    /// <summary>
    /// The pointer must lie in [begin, end], end included; the iterator records the container's
    /// proxy so later comparisons can check that both come from the same container.
    /// </summary>
    internal static unsafe ElementIterator* MakeIteratorFromPointer(ElementIterator* a, Element* _Ptr, _Container_base_aux* _Pvector)
    {
        *(int*)a = 0;
        if (_Pvector == null || (uint)(*(int*)((nint)_Pvector + 12)) > (uint)_Ptr || !((uint)_Ptr <= (uint)(*(int*)((nint)_Pvector + 16))))
        {
            _invalid_parameter_noinfo();
        }

        *(int*)a = *(int*)_Pvector;
        *(int*)((nint)a + 4) = (int)_Ptr;
        return a;
    }

    /// <summary>
    /// Both iterators must carry the same non-null proxy. The byte gap is divided by 28. Example:
    /// 56 bytes apart gives 2.
    /// </summary>
    internal static unsafe int GetIteratorDistance(ElementConstIterator* a, ElementConstIterator* _Right)
    {
        uint b = (uint)(*(int*)a);
        int c;
        if (b == 0u)
        {
            c = 0;
        }
        else
        {
            c = 1;
        }
        if ((sbyte)c == 0 || (sbyte)((int)b == *(int*)_Right ? 1 : 0) == 0)
        {
            _invalid_parameter_noinfo();
        }

        return ((int)(*(int*)((nint)a + 4)) - (int)(*(int*)((nint)_Right + 4))) / 28;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsIteratorNotEqual(ElementConstIterator* a, ElementConstIterator* _Right)
    {
        uint b = (uint)(*(int*)a);
        int c;
        if (b == 0u)
        {
            c = 0;
        }
        else
        {
            c = 1;
        }
        if ((sbyte)c == 0 || (sbyte)((int)b == *(int*)_Right ? 1 : 0) == 0)
        {
            _invalid_parameter_noinfo();
        }

        return (sbyte)((sbyte)(*(int*)((nint)a + 4) == *(int*)((nint)_Right + 4) ? 1 : 0) == 0 ? 1 : 0) != 0;
    }

    internal static unsafe uint GetMaxCount(ElementAllocator* a)
    {
        return 153391689u;
    }

    internal static unsafe ElementIterator* AdvanceIterator(ElementIterator* a, int _Off)
    {
        AdvanceConstIterator((ElementConstIterator*)a, _Off);
        return a;
    }

    internal static unsafe ElementConstIterator* MakeIterator(ElementConstIterator* a, Element* _Ptr, _Container_base_aux* _Pvector)
    {
        *(int*)a = 0;
        if (_Pvector == null || (uint)(*(int*)((nint)_Pvector + 12)) > (uint)_Ptr || !((uint)_Ptr <= (uint)(*(int*)((nint)_Pvector + 16))))
        {
            _invalid_parameter_noinfo();
        }

        *(int*)a = *(int*)_Pvector;
        *(int*)((nint)a + 4) = (int)_Ptr;
        return a;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsIteratorEqual(ElementConstIterator* a, ElementConstIterator* _Right)
    {
        uint b = (uint)(*(int*)a);
        int c;
        if (b == 0u)
        {
            c = 0;
        }
        else
        {
            c = 1;
        }
        if ((sbyte)c == 0 || (sbyte)((int)b == *(int*)_Right ? 1 : 0) == 0)
        {
            _invalid_parameter_noinfo();
        }

        return (sbyte)(*(int*)((nint)a + 4) == *(int*)((nint)_Right + 4) ? 1 : 0) != 0;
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
    /// Copies front to back, so the destination may overlap only if it starts before the source.
    /// Returns _Dest plus the count of elements * 28.
    /// </summary>
    internal static unsafe Element* CopyRangeForward(Element* _First, Element* _Last, Element* _Dest)
    {
        Element* a;
        Element* b;
        Element* c = (Element*)(((nint)_Last - (nint)_First) / 28 * 28 + (nint)_Dest);
        a = _First;
        if (_First != _Last)
        {
            b = (Element*)((nint)_Dest - (nint)_First);
            do
            {
                AssignElement((Element*)((nint)b + (nint)a), a);
                a = (Element*)((nint)a + 28);
            } while (a != _Last);
        }
        return c;
    }

    internal static unsafe void DestroyElements(Element* _First, Element* _Last, ElementAllocator* _Al)
    {
        Element* a = _First;
        if (_First != _Last)
        {
            do
            {
                DestructElement(a);
                a = (Element*)((nint)a + 28);
            } while (a != _Last);
        }
    }

    internal static unsafe void FillRange(Element* _First, Element* _Last, Element* _Val)
    {
        Element* a = _First;
        if (_First != _Last)
        {
            do
            {
                AssignElement(a, _Val);
                a = (Element*)((nint)a + 28);
            } while (a != _Last);
        }
    }

    /// <summary>
    /// Copies back to front, so the destination may overlap only if it ends after the source. The
    /// return value is the first element written.
    /// </summary>
    internal static unsafe Element* CopyRangeBackward(Element* _First, Element* _Last, Element* _Dest)
    {
        Element* a;
        Element* b;
        Element* c = (Element*)((nint)_Dest - ((nint)_Last - (nint)_First) / 28 * 28);
        a = _Last;
        if (_First != _Last)
        {
            b = (Element*)((nint)_Dest - (nint)_Last);
            do
            {
                a = (Element*)((nint)a - 28);
                AssignElement((Element*)((nint)b + (nint)a), a);
            } while (a != _First);
        }
        return c;
    }

    internal static unsafe PointerWrapper* GetSelfTag(PointerWrapper* a, ElementAllocator* b)
    {
        return a;
    }

    internal static unsafe Element* DereferenceIterator(Element** _It)
    {
        return *_It;
    }

    internal static unsafe random_access_iterator_tag* GetRandomAccessTagSelf(random_access_iterator_tag* a, Element** b, Element** c)
    {
        return a;
    }

    internal static unsafe _Nonscalar_ptr_iterator_tag CreateNonscalarTag(Element** a, Element** b)
    {
        _Nonscalar_ptr_iterator_tag c;
        return c;
    }

    internal static unsafe Element* CopyRangeWithTag(Element* _First, Element* _Last, Element* _Dest, random_access_iterator_tag __unnamed003, _Nonscalar_ptr_iterator_tag __unnamed004, _Range_checked_iterator_tag __unnamed005)
    {
        Element* a;
        Element* b;
        Element* c = (Element*)(((nint)_Last - (nint)_First) / 28 * 28 + (nint)_Dest);
        a = _First;
        if (_First != _Last)
        {
            b = (Element*)((nint)_Dest - (nint)_First);
            do
            {
                AssignElement((Element*)((nint)b + (nint)a), a);
                a = (Element*)((nint)a + 28);
            } while (a != _Last);
        }
        return c;
    }

    internal static unsafe void DestroyRangeWithTag(Element* _First, Element* _Last, ElementAllocator* _Al, _Nonscalar_ptr_iterator_tag __unnamed003)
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

    internal static unsafe _Swap_move_tag CreateSwapMoveTag(Element** a)
    {
        _Swap_move_tag b;
        return b;
    }

    /// <summary>
    /// Back to front like CopyRangeBackward, but each element goes through ExchangeElements rather
    /// than AssignElement.
    /// </summary>
    internal static unsafe Element* MoveRangeBackward(Element* _First, Element* _Last, Element* _Dest, random_access_iterator_tag __unnamed003, _Swap_move_tag _Move_cat, _Range_checked_iterator_tag __unnamed005)
    {
        Element* a;
        Element* b;
        Element* c = (Element*)((nint)_Dest - ((nint)_Last - (nint)_First) / 28 * 28);
        a = _Last;
        if (_First != _Last)
        {
            b = (Element*)((nint)_Dest - (nint)_Last);
            do
            {
                a = (Element*)((nint)a - 28);
                ExchangeElements((Element*)((nint)b + (nint)a), a);
            } while (a != _First);
        }
        return c;
    }

    /// <summary>
    /// A null _Ptr skips construction. If CopyConstructElement throws, the finally block calls the
    /// two-pointer delete on the same address.
    /// </summary>
    internal static unsafe void ConstructAt(ElementAllocator* a, Element* _Ptr, Element* _Val)
    {
        Element* b;
        void* c = _Ptr;
        b = _Ptr;
        bool d = false;
        try
        {
            if (_Ptr != null)
            {
                CopyConstructElement(_Ptr, _Val);
            }
            d = true;
        }
        finally
        {
            if (!d)
            {
                delete((void*)b, c);
            }
        }
    }

    internal static unsafe void DestroyAt(ElementAllocator* a, Element* _Ptr)
    {
        DestructElement(_Ptr);
    }

    internal static unsafe Element* DereferenceIteratorChecked(Element** _It, _Unchanged_checked_iterator_base_type_tag __unnamed001)
    {
        return *_It;
    }

    /// <summary>
    /// Returns the destination position just past the last element written.
    /// </summary>
    internal static unsafe Element* CopyRangeForwardWithTag(Element* _First, Element* _Last, Element* _Dest, forward_iterator_tag __unnamed003, _Nonscalar_ptr_iterator_tag __unnamed004, _Range_checked_iterator_tag __unnamed005)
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
    /// Returns the first destination element written.
    /// </summary>
    internal static unsafe Element* MoveRangeBackwardWithTag(Element* _First, Element* _Last, Element* _Dest, forward_iterator_tag __unnamed003, _Swap_move_tag __unnamed004, _Range_checked_iterator_tag __unnamed005)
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

    internal static unsafe void ConstructInPlace(Element* _Ptr, Element* _Val)
    {
        Element* a;
        void* b = _Ptr;
        a = _Ptr;
        bool c = false;
        try
        {
            if (_Ptr != null)
            {
                CopyConstructElement(_Ptr, _Val);
            }
            c = true;
        }
        finally
        {
            if (!c)
            {
                delete((void*)a, b);
            }
        }
    }

    internal static unsafe void DestroyInPlace(Element* _Ptr)
    {
        DestructElement(_Ptr);
    }

    /// <summary>
    /// Always destroys the element, but frees the memory only when bit 0 of b is set; the pointer
    /// is returned in both cases.
    /// </summary>
    internal static unsafe void* ReleaseAndReturn(Element* a, uint b)
    {
        DestructElement(a);
        if ((b & 1u) != 0u)
        {
            delete((void*)a);
        }

        return (void*)a;
    }

    internal static unsafe void SwapElements(Element* _Left, Element* _Right)
    {
        ExchangeElements(_Left, _Right);
    }

    internal static unsafe void SwapElementsChecked(Element* _Left, Element* _Right)
    {
        ExchangeElements(_Left, _Right);
    }

    /// <summary>
    /// An iterator counts as valid exactly when its first field is nonzero.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsIteratorValid(_Iterator_base_secure* a)
    {
        int b;
        if (*(int*)a == 0)
        {
            b = 0;
        }
        else
        {
            b = 1;
        }

        return (sbyte)b != 0;
    }

    internal static unsafe Variant* InitializeVariantType(Variant* a)
    {
        *(int*)a = 13;
        return a;
    }

    internal static unsafe void DestroyObject(ady* a)
    {
        DestructElement((Element*)a);
    }
}
