using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using SpatialLibrarySharp;

namespace DialogStore {
	public interface IPOI {
		[PreserveSig]
		int Init(IPOIDatabase poi_database,
      [MarshalAs (UnmanagedType.FunctionPtr)]DrawCoordCross draw_fun);

    /// <summary>
    /// The map and move callbacks are given per call, while the database and drawing callback come
    /// from Init.
    /// </summary>
    [PreserveSig]
    int ManagePOIs (IntPtr hwnd, 
      [MarshalAs (UnmanagedType.FunctionPtr)] GetCoordinateFromMap map_fun,
      [MarshalAs (UnmanagedType.FunctionPtr)] MoveToCoord moveto_fun);

    [PreserveSig]
    int SelectFolder (IntPtr hwnd);

    [PreserveSig]
    int ShowPOIs(double lat1, double lon1, double lat2, double lon2);
	}
}
