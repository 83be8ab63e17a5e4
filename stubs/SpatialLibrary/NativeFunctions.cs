// Stand-in: the native functions that the helper code in NativeHelpers calls (the C runtime, OLE
// automation, Win32 and the native half of the original mixed-mode module). Declared here only so
// that NativeHelpers compiles; nothing calls them, and on this machine there is nothing behind them.
using System.Runtime.InteropServices;
using Tools.Geometry;

internal unsafe partial class NativeHelpers
{
    private const string CRT = "msvcrt";
    private const string OLEAUT = "oleaut32";
    private const string KERNEL = "kernel32";
    private const string NATIVE = "spatiallibrary_native";

    /// <summary>
    /// The C++ runtime exports operator new and operator delete only under decorated names, so
    /// msvcrt has no entry point called plainly "new" or "delete" to bind to, and these
    /// declarations would not resolve there at run time.
    /// </summary>
    [DllImport(CRT, EntryPoint = "new")] internal static extern void* @new(uint size);
    [DllImport(CRT)] internal static extern void delete(void* memory);
    [DllImport(CRT)] internal static extern void delete(void* memory, void* place);
    [DllImport(CRT)] internal static extern int memmove_s(void* dest, uint dest_size, void* src, uint count);
    [DllImport(CRT)] internal static extern void _invalid_parameter_noinfo();
    [DllImport(CRT)] internal static extern double ldexp(double x, int exp);
    [DllImport(CRT)] internal static extern int _atexit_m(delegate*<void> function);
    [DllImport(OLEAUT)] internal static extern char* SysAllocStringByteLen(sbyte* psz, uint len);
    [DllImport(OLEAUT)] internal static extern uint SysStringByteLen(char* bstr);
    [DllImport(OLEAUT)] internal static extern int VariantCopy(tagVARIANT* dest, tagVARIANT* src);
    [DllImport(KERNEL)] internal static extern int DeleteFileW(char* file_name);
    [DllImport(KERNEL)] internal static extern void DeleteCriticalSection(_RTL_CRITICAL_SECTION* section);

    [DllImport(NATIVE)] internal static extern void SHA1ProcessMessageBlock(SHA1Context* context);
    [DllImport(NATIVE)] internal static extern void DestructBuffer(SpatialIndex.StorageManager.Buffer* buffer);
    [DllImport(NATIVE)] internal static extern RandomEvictionsBuffer* ConstructRandomEvictionsBuffer(RandomEvictionsBuffer* buffer, SpatialIndex.IStorageManager* storage, PropertySet* properties);
    [DllImport(NATIVE)] internal static extern void IncrementListIterator(std.ListCore.const_iterator* iterator);
    [DllImport(NATIVE)] internal static extern void AssignNodeVector(std.VectorBase* vector, SpatialIndex.RTree.Node** value);
    [DllImport(NATIVE)] internal static extern void DestructLinkedNode(LinkedNode* node);
    [DllImport(NATIVE)] internal static extern void DestructNodeSlot(NodeSlot* slot);
    [DllImport(NATIVE)] internal static extern void DestructObjectList(ObjectList* list);
    [DllImport(NATIVE)] internal static extern void DestructNodeRecord(NodeRecord* record);
    [DllImport(NATIVE)] internal static extern void ThrowNodeVectorTooLong();
    [DllImport(NATIVE)] internal static extern NodeRecord* AllocateNodeRecords(std.NodeRecordAllocator* allocator, uint count);
    [DllImport(NATIVE)] internal static extern LineSegment* CopyConstructLineSegment(LineSegment* target, LineSegment* source, int flag);
    [DllImport(NATIVE)] internal static extern Point* CopyConstructPoint(Point* target, Point* source, int flag);
    [DllImport(NATIVE)] internal static extern void AdvanceRand48State(ushort* xseed);
    [DllImport(NATIVE)] internal static extern Region* CopyConstructRegion(Region* target, Region* source, int flag);
    [DllImport(NATIVE)] internal static extern void AtlThrow(int hr);
    [DllImport(NATIVE)] internal static extern void ExitHandler();
    [DllImport(NATIVE)] internal static extern Element* AllocateElements(std.ElementAllocator* allocator, uint count);
    [DllImport(NATIVE)] internal static extern void ThrowElementVectorTooLong();
    [DllImport(NATIVE)] internal static extern void AdvanceConstIterator(ElementConstIterator* iterator, int offset);
    [DllImport(NATIVE)] internal static extern void CopyConstructElement(Element* target, Element* value);
    [DllImport(NATIVE)] internal static extern void DestructElement(Element* item);
    [DllImport(NATIVE)] internal static extern void DeleteArray(void* memory);
    [DllImport(NATIVE)] internal static extern void* NewArray(uint size);
    [DllImport(NATIVE)] internal static extern void AssignElement(Element* target, Element* source);
    [DllImport(NATIVE)] internal static extern void ExchangeElements(Element* left, Element* right);
}
