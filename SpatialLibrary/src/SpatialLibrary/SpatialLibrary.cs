/*
 * Wraps a native two-dimensional spatial index, reached through P/Invoke, that stores points and
 * answers rectangle and nearest-neighbour queries. The constructor builds the native index from a
 * temporary property object. Insert and delete pass each point as a rectangle whose min and max
 * corners coincide. Both queries receive a natively allocated item array and hand it to Report,
 * which calls the delegate per item and then releases all native memory. The tree pointer is
 * shared by every method and is released by Dispose(true) through DestroyTree.
 */
using System;

namespace SpatialLibrary
{
    public partial class SpatialLibrary: ISpatialLibrary, System.IDisposable {
        private unsafe SpatialIndex.IStorageManager* diskfile;
        
        private unsafe SpatialIndex.StorageManager.IBuffer* file;
        
        /// <summary>
        /// Native index handle kept as a typed pointer and cast to IntPtr for each native call.
        /// </summary>
        private unsafe SpatialIndex.ISpatialIndex* tree;

        private const string SIDX = "spatialindex_c";
        [System.Runtime.InteropServices.DllImport(SIDX)] private static extern System.IntPtr IndexProperty_Create();
        [System.Runtime.InteropServices.DllImport(SIDX)] private static extern void IndexProperty_Destroy(System.IntPtr prop);
        [System.Runtime.InteropServices.DllImport(SIDX)] private static extern int IndexProperty_SetIndexStorage(System.IntPtr prop, int storage);
        [System.Runtime.InteropServices.DllImport(SIDX)] private static extern int IndexProperty_SetDimension(System.IntPtr prop, uint dimension);
        [System.Runtime.InteropServices.DllImport(SIDX)] private static extern System.IntPtr Index_Create(System.IntPtr prop);
        [System.Runtime.InteropServices.DllImport(SIDX)] private static extern unsafe int Index_InsertData(System.IntPtr index, Int64 id, double* min, double* max, uint dimension, byte* data, System.UIntPtr length);
        [System.Runtime.InteropServices.DllImport(SIDX)] private static extern unsafe int Index_DeleteData(System.IntPtr index, Int64 id, double* min, double* max, uint dimension);
        /// <summary>
        /// items and count are out parameters: the native side allocates the item array and writes
        /// its length, and Report later releases it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(SIDX)] private static extern unsafe int Index_Intersects_obj(System.IntPtr index, double* min, double* max, uint dimension, System.IntPtr** items, ulong* count);
        /// <summary>
        /// count is in-out: it is read as the number of neighbours wanted and overwritten with the
        /// number actually returned.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(SIDX)] private static extern unsafe int Index_NearestNeighbors_obj(System.IntPtr index, double* min, double* max, uint dimension, System.IntPtr** items, ulong* count);
        [System.Runtime.InteropServices.DllImport(SIDX)] private static extern Int64 IndexItem_GetID(System.IntPtr item);
        [System.Runtime.InteropServices.DllImport(SIDX)] private static extern unsafe int IndexItem_GetBounds(System.IntPtr item, double** min, double** max, uint* dimension);
        [System.Runtime.InteropServices.DllImport(SIDX)] private static extern unsafe void Index_DestroyObjResults(System.IntPtr* items, uint count);
        [System.Runtime.InteropServices.DllImport(SIDX)] private static extern unsafe void Index_Free(void* p);
        [System.Runtime.InteropServices.DllImport(SIDX)] private static extern void Index_Destroy(System.IntPtr index);

        /// <summary>
        /// A two-dimensional R-tree held in memory; a point is stored as (lat, lon).
        /// </summary>
        public unsafe SpatialLibrary() {
            System.IntPtr prop = IndexProperty_Create();
            IndexProperty_SetIndexStorage(prop, 0);
            // Dimension 2 matches the two doubles, lat and lon, that every method below passes.
            IndexProperty_SetDimension(prop, 2);
            tree = (SpatialIndex.ISpatialIndex*)Index_Create(prop);
            // The property object is only needed to create the index, so it is released right
            // away.
            IndexProperty_Destroy(prop);
        }

        ~SpatialLibrary() {
            this.Dispose(false);
        }

        /// <summary>
        /// Nulls the pointer after destroying it, so a second call does nothing.
        /// </summary>
        private unsafe void DestroyTree() {
            if (tree != null) {
                Index_Destroy((System.IntPtr)tree);
                tree = null;
            }
        }

        public unsafe int InsertPoint(double lat, double lon, Int64 id) {
            double* point = stackalloc double[] { lat, lon };
            // The point serves as both min and max, a zero-area rectangle, and no payload is
            // attached (null data, zero length). The native status code is returned unchanged.
            return Index_InsertData((System.IntPtr)tree, id, point, point, 2, null, System.UIntPtr.Zero);
        }

        public unsafe int DeletePoint(double lat, double lon, Int64 id) {
            double* point = stackalloc double[] { lat, lon };
            // Uses the same zero-area rectangle as InsertPoint, together with the id; the native
            // status code is returned unchanged.
            return Index_DeleteData((System.IntPtr)tree, id, point, point, 2);
        }

        /// <summary>
        /// The corners may come in any order; every point inside the rectangle is reported.
        /// </summary>
        public unsafe int ItersectionQuery(double lat1, double lon1, double lat2, double lon2, FoundItemDelegate ffun) {
            // Taking the per-axis min and max orders the corners: (5, 1) and (2, 4) give min (2,
            // 1) and max (5, 4).
            double* min = stackalloc double[] { Math.Min(lat1, lat2), Math.Min(lon1, lon2) };
            double* max = stackalloc double[] { Math.Max(lat1, lat2), Math.Max(lon1, lon2) };
            System.IntPtr* items;
            ulong count;
            Index_Intersects_obj((System.IntPtr)tree, min, max, 2, &items, &count);
            // Every returned item is reported, so found and report are both count.
            return Report(items, count, count, ffun);
        }

        /// <summary>
        /// Reports the count points nearest to (lat, lon), nearest first.
        /// </summary>
        public unsafe int NearestNeighbourQuery(double lat, double lon, int count, FoundItemDelegate ffun) {
            double* point = stackalloc double[] { lat, lon };
            System.IntPtr* items;
            // Preset to the requested count, because the native call reads it before overwriting
            // it.
            ulong found = (ulong)count;
            Index_NearestNeighbors_obj((System.IntPtr)tree, point, point, 2, &items, &found);
            // If more items come back than were asked for, say count 3 and found 5, only 3 reach
            // ffun but all 5 are freed.
            return Report(items, found, Math.Min(found, (ulong)count), ffun);
        }

        /// <summary>
        /// Hands the first `report` of the `found` items to ffun, then frees them all.
        /// </summary>
        private static unsafe int Report(System.IntPtr* items, ulong found, ulong report, FoundItemDelegate ffun) {
            for (ulong i = 0; i < report; i++) {
                double* min, max;
                uint dimension;
                // The bounds arrays are allocated natively for each item and must be freed with
                // Index_Free after use.
                IndexItem_GetBounds(items[i], &min, &max, &dimension);
                // Points are stored with min equal to max, so min[0] and min[1] are the stored lat
                // and lon.
                ffun(min[0], min[1], IndexItem_GetID(items[i]));
                Index_Free(min);
                Index_Free(max);
            }
            // Releases the whole result array, including any items past report that were never
            // passed to ffun.
            Index_DestroyObjResults(items, (uint)found);
            return (int)report;
        }
        /// <summary>
        /// Does nothing unless disposing is true, so every call with false does no work.
        /// </summary>
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                DestroyTree();
            }
        }
        public void Dispose() {
            this.Dispose(true);
            // Runs after Dispose(true), so finalization is skipped only once cleanup has
            // completed.
            System.GC.SuppressFinalize(this);
        }
    }    
}
