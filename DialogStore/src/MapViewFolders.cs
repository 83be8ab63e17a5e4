/*
 * Lets the user review and change three host folders in one modal dialog and hands the result back
 * through a callback. Nothing is stored between calls: the current paths come in as arguments and
 * leave only through results.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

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

public class MapViewFolders : IMapViewFolders {
  public int ManageFolders (IntPtr hwnd, bool has_cancel_button, string web_dir, string track_storage_dir,
    string poi_database_dir, MapViewFoldersResults results) {
    Dialog dialog = new Dialog ("Map view folders");
    TextBox web = dialog.AddBrowseRow ("Web folder", web_dir, new FolderBrowserDialog ());
    TextBox tracks = dialog.AddBrowseRow ("Track storage folder", track_storage_dir, new FolderBrowserDialog ());
    TextBox pois = dialog.AddBrowseRow ("POI database folder", poi_database_dir, new FolderBrowserDialog ());
    dialog.AddOkCancel (delegate {
      // Every folder must be filled. The checks short-circuit at the first unfilled row, and the
      // handler then returns false before results is called.
      if (!dialog.CheckFilled (web) || !dialog.CheckFilled (tracks) || !dialog.CheckFilled (pois))
        return false;
      results (web.Text, tracks.Text, pois.Text);
      return true;
    }, has_cancel_button);
    // The dialog's own status is passed straight back to the host.
    return dialog.ShowModal (hwnd);
  }
}
}
