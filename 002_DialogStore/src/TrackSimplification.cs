using System;
using System.Runtime.InteropServices;

namespace DialogStore {
  public struct GeoCoord {
    public double lat;
    public double lon;
  }

  /// <summary>
  /// The distance between two coordinates in metres.
  /// </summary>
  [UnmanagedFunctionPointer (CallingConvention.Cdecl)]
  public delegate double GetDistance(GeoCoord coord1, GeoCoord coord2);

  /// <summary>
  /// Sequential layout keeps the field order the same as the native struct; date is 64-bit.
  /// </summary>
  [StructLayout (LayoutKind.Sequential)]
  public struct TrackItem {
    public GeoCoord coord;
    public double height;
    public long date;
    public double distance_to_prev;
  }

  public interface ITrackSimplification {
    [PreserveSig]
    int Init([MarshalAs(UnmanagedType.FunctionPtr)] GetDistance distance_fun);

    /// <summary>
    /// The count is set first, then SetTrackData is called once per item in order.
    /// </summary>
    [PreserveSig]
    int InitializeTrackData(int count);

    [PreserveSig]
    int SetTrackData(TrackItem track);

    [PreserveSig]
    int ManageTrackSimplification(IntPtr hwnd);
  }
}
