// Stand-in: the native value types that the helper code in NativeHelpers points at. They come
// from native libraries (the C++ runtime, ATL, libspatialindex) and are declared empty here only so
// that NativeHelpers compiles; nothing uses them.
namespace std
{
    /// <summary>
    /// Each of these empty structs has a size of one byte in C#, unlike the native types they name,
    /// which hold real fields, so sizeof or pointer arithmetic on them here does not match the
    /// native layout.
    /// </summary>
    internal struct _Range_checked_iterator_tag { }
    internal struct _Scalar_ptr_iterator_tag { }
    internal struct _Nonscalar_ptr_iterator_tag { }
    internal struct _Unchanged_checked_iterator_base_type_tag { }
    internal struct _Undefined_move_tag { }
    internal struct _Swap_move_tag { }
    internal struct _Container_base_aux { }
    internal struct _Iterator_base_secure { }
    internal struct _Aux_cont { }
    internal struct random_access_iterator_tag { }
    internal struct forward_iterator_tag { }
    internal struct AllocatorRef { }
    internal struct ContainerPtr { }
    internal struct IteratorRange { }
    internal struct ListCore { public struct iterator { } public struct const_iterator { } }
    internal struct ListValue { }
    internal struct LongAllocator { }
    internal struct NodeHolder { }
    internal struct NodeVector { }
    internal struct VectorBase { }
    internal struct PairPtr { }
    internal struct PairValue { }
    internal struct PointerWrapper { }
    internal struct RefCounter { }
    internal struct RefCounterB { }
    internal struct SizeRange { }
    internal struct StreamBuffer { public struct sentry { } }
    internal struct ListAllocator { }
    internal struct PQEntryAllocator { }
    internal struct OtherAllocator { }
    internal struct EntryAllocator { }
    internal struct NodePointerAllocator { }
    internal struct NodeRecordAllocator { }
    internal struct ElementAllocator { }
    internal struct VectorCore { }
    internal struct VectorIterator { }
}

namespace ATL
{
    internal struct CAtlException { }
    internal struct CAtlReleaseManagedClassFactories { }
    internal struct CComBSTR { }
    internal struct CComCriticalSection { }
    internal struct CComVariant { }
    internal struct CHandle { }
    internal struct CRegKey { }
}

namespace Tools
{
    internal struct IObjectStream { }
    internal struct TmpFile { }
    internal struct Variant { }
}

namespace Tools.ExternalSort
{
    internal struct PQEntry { }
}

namespace Tools.Geometry
{
    internal struct IShape { }
    internal struct LineSegment { }
    internal struct Point { }
    internal struct Region { }
}

namespace SpatialIndex
{
    internal struct IData { }
    internal struct ISpatialIndex { }
    internal struct IStorageManager { }
}

namespace SpatialIndex.RTree
{
    internal struct Node { }
}

namespace SpatialIndex.RTree.BulkLoader { }

namespace SpatialIndex.StorageManager
{
    internal struct Buffer { public struct Entry { } }
    internal struct IBuffer { }
    internal struct MemoryStorageManager { public struct Entry { } }
}

/// <summary>
/// These global types are empty one-byte structs too; offsets computed through pointers to them
/// here do not match their native sizes.
/// </summary>
internal struct Element { }
internal struct ady { }
internal struct ElementConstIterator { }
internal struct ElementVector { }
internal struct ElementAuxHolder { }
internal struct ElementIterator { }
internal struct ElementAuxHolderB { }
internal struct zo { }
internal struct zp { }
internal struct ObjectList { }
internal struct HKEY__ { }
internal struct LinkedNode { }
internal struct NodePool { }
internal struct NodeRecord { }
internal struct NodeSlot { }
internal struct PropertySet { }
internal struct RandomEvictionsBuffer { }
internal struct SHA1Context { }
internal struct tagVARIANT { }
internal struct _RTL_CRITICAL_SECTION { }
