// Stand-in: the native functions that the decompiled helper code in Module1 calls (the C runtime,
// OLE automation, Win32 and the native half of the original mixed-mode module). Declared here only
// so that Module1 compiles; no job calls them, and on this machine there is nothing behind them.
using System.Runtime.InteropServices;
using Tools.Geometry;

internal unsafe partial class Module1
{
    private const string CRT = "msvcrt";
    private const string OLEAUT = "oleaut32";
    private const string KERNEL = "kernel32";
    private const string NATIVE = "spatiallibrary_native";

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
    [DllImport(NATIVE)] internal static extern void bsz(SpatialIndex.StorageManager.Buffer* buffer);
    [DllImport(NATIVE)] internal static extern RandomEvictionsBuffer* cxf(RandomEvictionsBuffer* buffer, SpatialIndex.IStorageManager* storage, PropertySet* properties);
    [DllImport(NATIVE)] internal static extern void cxt(std.ListCore.const_iterator* iterator);
    [DllImport(NATIVE)] internal static extern void dao(std.ObRange* range, SpatialIndex.RTree.Node** value);
    [DllImport(NATIVE)] internal static extern void dap(LinkedNode* node);
    [DllImport(NATIVE)] internal static extern void dau(NodeSlot* slot);
    [DllImport(NATIVE)] internal static extern void daw(BufferLayout* list);
    [DllImport(NATIVE)] internal static extern void dbi(NodeRecord* record);
    [DllImport(NATIVE)] internal static extern void dby();
    [DllImport(NATIVE)] internal static extern NodeRecord* dcb(std.SwapHelperMu* allocator, uint count);
    [DllImport(NATIVE)] internal static extern LineSegment* eiv(LineSegment* target, LineSegment* source, int flag);
    [DllImport(NATIVE)] internal static extern Point* ekg(Point* target, Point* source, int flag);
    [DllImport(NATIVE)] internal static extern void elm(ushort* xseed);
    [DllImport(NATIVE)] internal static extern Region* eln(Region* target, Region* source, int flag);
    [DllImport(NATIVE)] internal static extern void enl(int hr);
    [DllImport(NATIVE)] internal static extern void epj();
    [DllImport(NATIVE)] internal static extern ay* eqt(std.SwapHelperPsi* allocator, uint count);
    [DllImport(NATIVE)] internal static extern void eqy();
    [DllImport(NATIVE)] internal static extern void erk(xw* iterator, int offset);
    [DllImport(NATIVE)] internal static extern void fct(ay* target, ay* value);
    [DllImport(NATIVE)] internal static extern void fcu(ay* item);
    [DllImport(NATIVE)] internal static extern void fcw(void* memory);
    [DllImport(NATIVE)] internal static extern void* fde(uint size);
    [DllImport(NATIVE)] internal static extern void feq(ay* target, ay* source);
    [DllImport(NATIVE)] internal static extern void fer(ay* left, ay* right);
}
