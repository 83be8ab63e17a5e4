using System;
using System.Runtime.InteropServices;

namespace DialogStore
{
/// <summary>
/// The id of the track selected in the host, or -1 when none is.
/// </summary>
[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
public delegate int GetTrackToMerge ();

/// <summary>
/// The array is marshaled with tracks_list_cnt elements of 4-byte integers.
/// </summary>
[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
public delegate void ShowMergedResults (
  [MarshalAs (UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4)] int[] tracks_list,
  int tracks_list_cnt);

public interface IMergeTracks
{
  [PreserveSig]
  int Init (
    [MarshalAs (UnmanagedType.FunctionPtr)] GetTrackToMerge get_track_to_merge_fce,
    [MarshalAs (UnmanagedType.FunctionPtr)] ShowMergedResults show_merged_results_fce);

  [PreserveSig]
  int ShowDialog (IntPtr hwnd);
}
}
