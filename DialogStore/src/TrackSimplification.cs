using System;
using System.Windows.Forms;
using System.Globalization;
using System.Collections.Generic;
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

  /// <summary>
  /// Simplifies the host's track with Douglas-Peucker, measuring every distance with the host's
  /// distance_fun, and saves the points kept as GPX.
  /// </summary>
  public class TrackSimplification : ITrackSimplification {
    private GetDistance distance_fun;
    private List<TrackItem> track = new List<TrackItem> ();
    private string saved_file;

    /// <summary>
    /// The file the dialog last saved, or null.
    /// </summary>
    public string SavedFile {
      get { return saved_file; }
    }

    public int Init (GetDistance distance_fun) {
      this.distance_fun = distance_fun;
      return 0;
    }

    public int InitializeTrackData (int count) {
      track = new List<TrackItem> (count);
      return 0;
    }

    public int SetTrackData (TrackItem item) {
      track.Add (item);
      return 0;
    }

    /// <summary>
    /// The distance of p from the line through a and b: the height of the triangle over the side
    /// a-b, its area from the three sides (Heron's formula). When a and b meet, it is the
    /// distance from a.
    /// </summary>
    private double DistanceFromLine (GeoCoord a, GeoCoord b, GeoCoord p) {
      double ab = distance_fun (a, b), ap = distance_fun (a, p), bp = distance_fun (b, p);
      if (ab == 0)
        return ap;
      double s = (ab + ap + bp) / 2;
      double area = Math.Sqrt (Math.Max (0, s * (s - ab) * (s - ap) * (s - bp)));
      return 2 * area / ab;
    }

    /// <summary>
    /// The indexes of the points kept, in order: the first and the last, and between two kept
    /// points the farthest from the line joining them while it is farther than the tolerance.
    /// </summary>
    private List<int> KeptPoints (double tolerance) {
      List<int> kept = new List<int> ();
      if (track.Count == 0)
        return kept;
      bool[] keep = new bool[track.Count];
      keep[0] = keep[track.Count - 1] = true;
      Stack<int[]> spans = new Stack<int[]> ();
      spans.Push (new int[] { 0, track.Count - 1 });
      while (spans.Count > 0) {
        int[] span = spans.Pop ();
        int farthest = -1;
        double farthest_distance = tolerance;
        for (int i = span[0] + 1; i < span[1]; i++) {
          double distance = DistanceFromLine (track[span[0]].coord, track[span[1]].coord, track[i].coord);
          if (distance > farthest_distance) {
            farthest = i;
            farthest_distance = distance;
          }
        }
        if (farthest != -1) {
          keep[farthest] = true;
          spans.Push (new int[] { span[0], farthest });
          spans.Push (new int[] { farthest, span[1] });
        }
      }
      for (int i = 0; i < keep.Length; i++)
        if (keep[i])
          kept.Add (i);
      return kept;
    }

    /// <summary>
    /// The points kept as one track of one segment; ele only where the height is known, time only
    /// where the date is.
    /// </summary>
    private void Save (string filename, List<int> kept) {
      TrackSegment segment = new TrackSegment ();
      foreach (int i in kept) {
        Waypoint point = new Waypoint ();
        point.Lat = track[i].coord.lat;
        point.Lon = track[i].coord.lon;
        if (!double.IsNaN (track[i].height))
          point.Ele = track[i].height;
        if (track[i].date != 0)
          point.Time = HelperFunctions.FromUnixTime (track[i].date);
        segment.Waypoints.Add (point);
      }
      Track simplified = new Track ();
      simplified.Segments.Add (segment);
      GPXWriter writer = new GPXWriter (filename);
      writer.Tracks = new List<Track> { simplified };
      writer.Save ();
      saved_file = filename;
    }

    public int ManageTrackSimplification (IntPtr hwnd) {
      Dialog dialog = new Dialog ("Track simplification");
      TextBox tolerance_box = dialog.AddTextRow ("Tolerance (m)", "10");
      Label kept_label = dialog.AddRow ("Points kept", new Label { AutoSize = true });
      List<int> kept = null;
      EventHandler recompute = delegate {
        double tolerance;
        kept = null;
        if (double.TryParse (tolerance_box.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out tolerance))
          kept = KeptPoints (tolerance);
        kept_label.Text = kept == null ? "Tolerance must be a number." : kept.Count + " of " + track.Count;
      };
      tolerance_box.TextChanged += recompute;
      recompute (null, null);
      dialog.AddButton ("Save...", delegate {
        double tolerance;
        if (!dialog.CheckNumber (tolerance_box, out tolerance))
          return;
        SaveFileDialog chooser = new SaveFileDialog { Filter = "GPX files (*.gpx)|*.gpx" };
        if (chooser.ShowDialog (dialog) == DialogResult.OK)
          Save (chooser.FileName, kept);
      });
      dialog.AddOkCancel (() => true, false, "Close");
      dialog.ShowModal (hwnd);
      return 0;
    }
  }
}
