using System;
using System.Runtime.InteropServices;

namespace DialogStore {

/// <summary>
/// Coordinates are passed as doubles with latitude first.
/// </summary>
[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
public delegate void MoveToCoord(double lat, double lon);

public interface IMoveToLocation {
  [PreserveSig]
  int Init([MarshalAs (UnmanagedType.FunctionPtr)] MoveToCoord move_to_coord_fun);

  [PreserveSig]
  int ShowDialog(IntPtr hwnd);
}
}
