/*
 * Builds a list of distinct track ids by asking the host for its current selection, then passes
 * the list to the host on OK. Init must come first, since Add and OK call the stored callbacks.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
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
  [MarshalAs (UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 1)] int[] tracks_list,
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

public class MergeTracks : IMergeTracks
{
  private GetTrackToMerge get_track_to_merge_fce;
  private ShowMergedResults show_merged_results_fce;

  public int Init (GetTrackToMerge get_track_to_merge_fce, ShowMergedResults show_merged_results_fce)
  {
    this.get_track_to_merge_fce = get_track_to_merge_fce;
    this.show_merged_results_fce = show_merged_results_fce;
    return 0;
  }

  public int ShowDialog (IntPtr hwnd)
  {
    // tracks and the list box items stay in the same order, so a list index also indexes tracks.
    // The list starts empty on every call.
    List<int> tracks = new List<int> ();
    Dialog dialog = new Dialog ("Merge tracks");
    ListBox list = dialog.AddRow ("Tracks to merge", new ListBox { Height = 120 });
    dialog.AddButton ("Add", delegate {
      int id = get_track_to_merge_fce ();
      // -1 means nothing is selected. An id already in the list is ignored, so adding track 5
      // twice still shows it once.
      if (id == -1)
        dialog.Refuse ("No track is selected in the map.");
      else if (!tracks.Contains (id)) {
        tracks.Add (id);
        list.Items.Add ("Track " + id);
      }
    });
    dialog.AddButton ("Remove", delegate {
      if (list.SelectedIndex < 0)
        return;
      // tracks is trimmed before the list box, because removing the selected item can change
      // SelectedIndex.
      tracks.RemoveAt (list.SelectedIndex);
      list.Items.RemoveAt (list.SelectedIndex);
    });
    dialog.AddOkCancel (delegate {
      // Fewer than two tracks is refused. Otherwise the ids go out as an array with its count, in
      // the order they were added.
      if (tracks.Count < 2)
        return dialog.Refuse ("Add at least two tracks to merge.");
      show_merged_results_fce (tracks.ToArray (), tracks.Count);
      return true;
    });
    return dialog.ShowModal (hwnd);
  }
}
}
