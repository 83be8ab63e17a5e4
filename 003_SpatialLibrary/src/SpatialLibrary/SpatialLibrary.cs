using System;

namespace SpatialLibrary
{
    public partial class SpatialLibrary: ISpatialLibrary, System.IDisposable {
        private unsafe SpatialIndex.IStorageManager* diskfile;
        
        private unsafe SpatialIndex.StorageManager.IBuffer* file;
        
        private unsafe SpatialIndex.ISpatialIndex* tree;
        /// <summary>
        /// Does nothing unless a is true, so every call with false does no work.
        /// </summary>
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool a) {
            if (a) {
                ffl();
            }
        }
        public void Dispose() {
            this.Dispose(true);
            // Runs after Dispose(true), so finalization is skipped only once cleanup has
            // completed.
            System.GC.SuppressFinalize((object)this);
        }
    }    
}
