using System;
using System.Runtime.InteropServices;

namespace DialogStore {
/// <summary>
/// The three folders are returned in the same order as ManageFolders takes them.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void MapViewFoldersResults([MarshalAs(UnmanagedType.LPWStr)] string web_dir,
  [MarshalAs(UnmanagedType.LPWStr)] string track_storage_dir,
  [MarshalAs(UnmanagedType.LPWStr)] string poi_database_dir);

public interface IMapViewFolders {
  [PreserveSig]
  int ManageFolders(IntPtr hwnd, 
    [MarshalAs(UnmanagedType.Bool)] bool has_cancel_button,
    [MarshalAs(UnmanagedType.LPWStr)] string web_dir,
    [MarshalAs(UnmanagedType.LPWStr)] string track_storage_dir,
    [MarshalAs(UnmanagedType.LPWStr)] string poi_database_dir,
    [MarshalAs(UnmanagedType.FunctionPtr)] MapViewFoldersResults results);
}
}
