/*
 * Declares what the host and a GPX import dialog exchange. Init takes host callbacks and a spatial
 * library, ManageImportGPX runs with a host window handle, and ShowPOIs takes a latitude/longitude
 * box. The Cdecl delegates let managed code call back into the host: reporting a point count with
 * a temporary flag, passing each point as a GPXTrackItem with a name, asking for a folder id and
 * signalling that the dialog finished. Two flag enums give each GPX waypoint and track attribute
 * its own bit.
 */
using System;
using SpatialLibrary;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace DialogStore {
  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  public delegate void InsertTrackItemFce(GPXTrackItem item, [MarshalAs(UnmanagedType.LPWStr)] string name);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  public delegate void InsertTrackItemsCount(int count, bool temporary);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  public delegate Int64 GetFolderIDFce();

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  public delegate void DlgFinishedFce();

  /// <summary>
  /// One imported point as the host takes it: ele is NaN when the point has none, time is in
  /// seconds since 1970 UTC and 0 when the point has none.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct GPXTrackItem {
    /// <summary>
    /// The layout is sequential, so the declared field order is the order the host reads through
    /// InsertTrackItemFce; reordering or adding fields changes what native code sees.
    /// </summary>
    public double lat;
    public double lon;
    public double ele;
    public Int64 time;
  }

  public interface IImportGPX {
    [PreserveSig]
    int Init([MarshalAs(UnmanagedType.FunctionPtr)] GetFolderIDFce get_folder_id_fce,
      [MarshalAs(UnmanagedType.FunctionPtr)] InsertTrackItemsCount insert_track_items_count_fun,
      [MarshalAs(UnmanagedType.FunctionPtr)] InsertTrackItemFce insert_track_item_fun,
      [MarshalAs(UnmanagedType.FunctionPtr)] DrawCoordCross draw_fun,
      [MarshalAs(UnmanagedType.FunctionPtr)] MoveToCoord moveto_fun,
      [MarshalAs(UnmanagedType.FunctionPtr)] DlgFinishedFce finished_fun,
      ISpatialLibrary poi_database);

    [PreserveSig]
    int ManageImportGPX (IntPtr hwnd);

    [PreserveSig]
    int ShowPOIs(double lat1, double lon1, double lat2, double lon2);
  };

  /// <summary>
  /// Twenty single-bit members from 1 up to 1 &lt;&lt; 19, so any set of attributes combines with |
  /// and tests with &amp;.
  /// </summary>
  [Flags] public enum WaypointAttributes {
    Lat  = 1 << 0, Lon  = 1 << 1, Ele  = 1 << 2, Time    = 1 << 3,
    MagVar = 1 << 4, GeoidHeight = 1 << 5, Name = 1 << 6, Cmt = 1 << 7,
    Desc = 1 << 8, Src  = 1 << 9, Links   = 1 << 10,
    Sym  = 1 << 11,  Type = 1 << 12, Fix = 1 << 13, Sat = 1 << 14,
    HDOP = 1 << 15,  VDOP = 1 << 16, PDOP  = 1 << 17,
    AgeOfDGPSData = 1 << 18, DGPSID = 1 << 19
  };

  /// <summary>
  /// Unlike WaypointAttributes, the empty set has the name None.
  /// </summary>
  [Flags] public enum TrackAttributes {
    None = 0, Name = 1 << 0, Cmt = 1 << 1, Desc = 1 << 2, Src = 1 << 3, Links = 1 << 4,
    Number = 1 << 5, Type = 1 << 6
  };
}
