/*
 * Takes the host's callbacks and POI database in Init, then shows a non-modal dialog that loads a
 * GPX file into parallel name and path lists plus a waypoint list. Every successful Load sends all
 * paths to the host marked temporary for preview. Import sends the same paths again as permanent
 * and inserts the waypoints into the POI database under the folder id the host returns. The host's
 * finished callback runs once, either from Import or when the dialog is closed any other way.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SpatialLibrary;

namespace DialogStore {
  /// <summary>
  /// Loads a GPX file, previews its tracks and routes in the host, and imports them together with
  /// its waypoints, which go to the POI database under the folder the host names.
  /// </summary>
  public class ImportGPX : IImportGPX {
    /// <summary>
    /// Set by Init. ManageImportGPX and ShowPOIs call these delegates, so Init must come first.
    /// </summary>
    private GetFolderIDFce get_folder_id_fce;
    private InsertTrackItemsCount insert_track_items_count_fun;
    private InsertTrackItemFce insert_track_item_fun;
    private DrawCoordCross draw_fun;
    private MoveToCoord moveto_fun;
    private DlgFinishedFce finished_fun;
    private ISpatialLibrary poi_database;

    /// <summary>
    /// names[i] and paths[i] describe the same track or route. Load replaces all three lists
    /// together and only after the whole file was read.
    /// </summary>
    private List<string> names = new List<string> ();
    private List<GPXTrackItem[]> paths = new List<GPXTrackItem[]> ();
    private List<GPXTrackItem> waypoints = new List<GPXTrackItem> ();

    public int Init (GetFolderIDFce get_folder_id_fce, InsertTrackItemsCount insert_track_items_count_fun,
      InsertTrackItemFce insert_track_item_fun, DrawCoordCross draw_fun, MoveToCoord moveto_fun,
      DlgFinishedFce finished_fun, ISpatialLibrary poi_database) {
      this.get_folder_id_fce = get_folder_id_fce;
      this.insert_track_items_count_fun = insert_track_items_count_fun;
      this.insert_track_item_fun = insert_track_item_fun;
      this.draw_fun = draw_fun;
      this.moveto_fun = moveto_fun;
      this.finished_fun = finished_fun;
      this.poi_database = poi_database;
      return 0;
    }

    /// <summary>
    /// Returns 0 as soon as the dialog is shown, because it is non-modal; the outcome reaches the
    /// host only through finished_fun.
    /// </summary>
    public int ManageImportGPX (IntPtr hwnd) {
      Dialog dialog = new Dialog ("Import GPX");
      TextBox path = dialog.AddBrowseRow ("File", "", new OpenFileDialog { Filter = "GPX files (*.gpx)|*.gpx|All files (*.*)|*.*" });
      ListBox entries = dialog.AddRow ("Tracks and routes", new ListBox { Height = 120 });
      Label waypoint_count = dialog.AddRow ("Waypoints", new Label { AutoSize = true });
      bool finished = false;
      dialog.AddButton ("Load", delegate {
        // After a failed load the lists and the list box keep what the previous successful load
        // put there.
        if (Load (dialog, path.Text)) {
          entries.Items.Clear ();
          for (int i = 0; i < names.Count; i++)
            entries.Items.Add (names[i] + " (" + paths[i].Length + " points)");
          waypoint_count.Text = waypoints.Count.ToString ();
          // Each new load sends its paths to the host again as a temporary preview.
          SendPaths (true);
        }
      });
      entries.SelectedIndexChanged += delegate {
        // Selecting an entry moves the map to its first point; an empty path is skipped.
        if (entries.SelectedIndex >= 0 && paths[entries.SelectedIndex].Length > 0)
          moveto_fun (paths[entries.SelectedIndex][0].lat, paths[entries.SelectedIndex][0].lon);
      };
      dialog.AddButton ("Import", delegate {
        // Import resends whatever the last successful load produced. Before any load the lists are
        // empty, so nothing is sent, and the folder id is requested only when there are waypoints
        // to store.
        SendPaths (false);
        if (waypoints.Count > 0) {
          Int64 folder_id = get_folder_id_fce ();
          foreach (GPXTrackItem waypoint in waypoints)
            poi_database.InsertPoint (waypoint.lat, waypoint.lon, folder_id);
        }
        // Set before Close, so the FormClosed handler doesn't call finished_fun a second time.
        finished = true;
        finished_fun ();
        dialog.Close ();
      });
      dialog.FormClosed += delegate {
        if (!finished)
          finished_fun ();
      };
      dialog.Show (new WHandle (hwnd));
      return 0;
    }

    /// <summary>
    /// Reads the file and turns every track (its segments one after another) and route into the
    /// points the host takes; nothing is kept from a file that can't be read.
    /// </summary>
    private bool Load (Dialog dialog, string filename) {
      // Built in locals so that an exception part way through leaves the previous content
      // untouched.
      List<string> new_names = new List<string> ();
      List<GPXTrackItem[]> new_paths = new List<GPXTrackItem[]> ();
      List<GPXTrackItem> new_waypoints;
      GPXReader reader = new GPXReader (filename);
      try {
        reader.Load ();
        for (int i = 0; i < reader.Tracks.Count; i++) {
          Track track = reader.Tracks[i];
          List<Waypoint> points = new List<Waypoint> ();
          // The segments of a track are joined into one path, so the end of one segment connects
          // directly to the start of the next.
          foreach (TrackSegment segment in track.Segments)
            points.AddRange (segment.Waypoints);
          // Unnamed items are numbered from 1 within their own kind, so the third track is "Track
          // 3" and the first route is "Route 1".
          new_names.Add (track.hasSetAttribute (TrackAttributes.Name) ? track.Name : "Track " + (i + 1));
          new_paths.Add (points.ConvertAll (ToTrackItem).ToArray ());
        }
        for (int i = 0; i < reader.Routes.Count; i++) {
          Route route = reader.Routes[i];
          new_names.Add (route.hasSetAttribute (TrackAttributes.Name) ? route.Name : "Route " + (i + 1));
          new_paths.Add (route.Waypoints.ConvertAll (ToTrackItem).ToArray ());
        }
        new_waypoints = reader.Waypoints.ConvertAll (ToTrackItem);
      } catch (Exception e) {
        // Refuse shows the message and returns false, so the Load button does nothing further.
        return dialog.Refuse ("The file can't be read as GPX: " + e.Message);
      }
      names = new_names;
      paths = new_paths;
      waypoints = new_waypoints;
      return true;
    }

    private static GPXTrackItem ToTrackItem (Waypoint point) {
      GPXTrackItem item = new GPXTrackItem ();
      item.lat = point.Lat;
      item.lon = point.Lon;
      // A missing elevation becomes NaN and a missing time becomes 0, and the host receives these
      // values as they are.
      item.ele = point.hasSetAttribute (WaypointAttributes.Ele) ? point.Ele : double.NaN;
      item.time = point.hasSetAttribute (WaypointAttributes.Time) ? HelperFunctions.ToUnixTime (point.Time) : 0;
      return item;
    }

    /// <summary>
    /// For each path, the host first gets its point count with the temporary flag, then every point
    /// tagged with the path's name.
    /// </summary>
    private void SendPaths (bool temporary) {
      for (int i = 0; i < paths.Count; i++) {
        insert_track_items_count_fun (paths[i].Length, temporary);
        foreach (GPXTrackItem item in paths[i])
          insert_track_item_fun (item, names[i]);
      }
    }

    /// <summary>
    /// Draws the POIs stored in the database that fall inside the rectangle given by the two
    /// corners, using the host's cross callback.
    /// </summary>
    public int ShowPOIs (double lat1, double lon1, double lat2, double lon2) {
      return POI.DrawPOIs (poi_database, draw_fun, lat1, lon1, lat2, lon2);
    }
  }
}
