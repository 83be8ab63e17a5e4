/*
 * Declares the contract through which a host loads track points with their altitudes and opens a
 * modal dialog for a window handle and four callbacks. The callback delegates use the Cdecl
 * convention so they can be passed to DoModal as native function pointers, letting the dialog move
 * to a coordinate, draw a cross, report an index interval or signal its destruction.
 */
using System;
using System.Runtime.InteropServices;

namespace AltitudeProfile
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void DestroyDialog();

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void MoveToCoord(double lat, double lon);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void SetActiveInterval(Int32 start_idx, Int32 stop_idx);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void DrawCross(IntPtr hdc, double lat, double lon);


	public struct GeoCoord
	{
		public double lat;
		public double lon;
	};

	public struct TrackItem
	{
		public GeoCoord coord;
		public double height;
		public Int64 date;
		public double distance_to_prev;
	};
	
	public interface IAltitudeProfile
	{
		Int32 factorial(Int32 arg);

		Int32 InitializeTrackData(Int32 count, Int32 altitude_count);
		Int32 AllInitDataInserted();
		Int32 SetAdditionalAltitudes(double alt1);

		Int32 SetTrackData(TrackItem track);
		Int32 AppendTrackData(TrackItem track);
		Int32 ClearTrackData();
		/// <summary>
		/// Marshalled function pointers do not keep their delegates alive, so the caller must hold
		/// these delegates for as long as native code may invoke them.
		/// </summary>
		Int32 DoModal(IntPtr hwnd,
			[MarshalAs(UnmanagedType.FunctionPtr)] MoveToCoord moveto_fun,
			[MarshalAs(UnmanagedType.FunctionPtr)] DestroyDialog destroy_fun,
			[MarshalAs(UnmanagedType.FunctionPtr)] DrawCross draw_cross_fun,
			[MarshalAs(UnmanagedType.FunctionPtr)] SetActiveInterval set_active_interval_fun);
		Int32 SetIntervalFromExternal(Int32 start_idx, Int32 stop_idx);
		Int32 PaintEvent(IntPtr hdc);
	}
}
