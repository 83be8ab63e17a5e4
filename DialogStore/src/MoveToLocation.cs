/*
 * Asks the user for a latitude and a longitude and, on OK, moves the host map there through the
 * callback stored by Init.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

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

public class MoveToLocation : IMoveToLocation {
  private MoveToCoord move_to_coord_fun;

  public int Init (MoveToCoord move_to_coord_fun) {
    this.move_to_coord_fun = move_to_coord_fun;
    return 0;
  }

  public int ShowDialog (IntPtr hwnd) {
    Dialog dialog = new Dialog ("Move to location");
    TextBox lat_box = dialog.AddTextRow ("Latitude", "");
    TextBox lon_box = dialog.AddTextRow ("Longitude", "");
    dialog.AddOkCancel (delegate {
      double lat, lon;
      // Both boxes must hold numbers. If the latitude check fails, the longitude is not checked,
      // and the callback runs only after both pass, with latitude first.
      if (!dialog.CheckNumber (lat_box, out lat) || !dialog.CheckNumber (lon_box, out lon))
        return false;
      move_to_coord_fun (lat, lon);
      return true;
    });
    return dialog.ShowModal (hwnd);
  }
}
}
