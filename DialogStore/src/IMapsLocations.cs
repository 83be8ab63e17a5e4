/*
 * Declares a locations manager. Init takes a path, ManageLocations runs with a host window handle,
 * and getItemCount with GetItem read back each entry's int local, server, path and name.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace DialogStore {
public interface IMapsLocations {
  [PreserveSig]
  int Init ([MarshalAs (UnmanagedType.LPWStr)] string path);

  [PreserveSig]
  int ManageLocations (IntPtr hwnd);

  [PreserveSig]
  int getItemCount();

  [PreserveSig]
  int GetItem (int item,
    [MarshalAs (UnmanagedType.I4)] out int local, [MarshalAs (UnmanagedType.LPWStr)] out string server,
    [MarshalAs (UnmanagedType.LPWStr)] out string path, [MarshalAs (UnmanagedType.LPWStr)] out string name);
}
}
