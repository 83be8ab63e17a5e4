/*
 * Host contract for point-of-interest handling over an ISpatialLibrary. Init also takes a callback
 * that draws a cross at a coordinate. ManagePOIs receives callbacks that read a coordinate from
 * the map and move to one. SelectFolder takes a host window, and ShowPOIs takes a
 * latitude/longitude box.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using SpatialLibrary;

namespace DialogStore {
	[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
	public delegate void DrawCoordCross(double lat, double lon);

	[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
	public delegate void GetCoordinateFromMap(out double lat, out double lon);

	public interface IPOI {
		[PreserveSig]
		int Init(ISpatialLibrary poi_database,
      [MarshalAs (UnmanagedType.FunctionPtr)]DrawCoordCross draw_fun);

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
