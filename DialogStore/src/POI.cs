/*
 * Manages points of interest kept in a spatial database, grouped by a current folder id.
 * SelectFolder changes that id, ManagePOIs lists and edits the points of that folder, and ShowPOIs
 * draws the points of a map rectangle through the host's draw callback. Init must supply the
 * database and the callback before the other calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using SpatialLibrary;

namespace DialogStore {
  /// <summary>
  /// POIs are points of the POI database stored under the id of their folder; one folder is
  /// current at a time, 0 at first.
  /// </summary>
  public class POI : IPOI {
    private ISpatialLibrary poi_database;
    private DrawCoordCross draw_fun;
    private Int64 folder_id = 0;

    public int Init (ISpatialLibrary poi_database, DrawCoordCross draw_fun) {
      this.poi_database = poi_database;
      this.draw_fun = draw_fun;
      return 0;
    }

    public int SelectFolder (IntPtr hwnd) {
      Dialog dialog = new Dialog ("Select POI folder");
      // The id is shown and parsed as a whole number. folder_id changes only when OK is pressed
      // with a valid value.
      TextBox folder = dialog.AddTextRow ("Folder", folder_id.ToString (CultureInfo.InvariantCulture));
      dialog.AddOkCancel (delegate {
        long value;
        if (!dialog.CheckWholeNumber (folder, out value))
          return false;
        folder_id = value;
        return true;
      });
      return dialog.ShowModal (hwnd);
    }

    public int ManagePOIs (IntPtr hwnd, GetCoordinateFromMap map_fun, MoveToCoord moveto_fun) {
      Dialog dialog = new Dialog ("POIs of folder " + folder_id);
      ListBox list = dialog.AddRow ("POIs", new ListBox { Height = 150 });
      List<double[]> pois = new List<double[]> ();
      Action fill = delegate {
        pois.Clear ();
        // The query spans the whole globe, and the folder filter is applied in the callback. pois
        // and the list box are rebuilt together, so a list index also indexes pois.
        poi_database.ItersectionQuery (-90, -180, 90, 180, (lat, lon, id) => {
          if (id == folder_id)
            pois.Add (new double[] { lat, lon });
        });
        list.Items.Clear ();
        foreach (double[] poi in pois)
          list.Items.Add (string.Format (CultureInfo.InvariantCulture, "{0}, {1}", poi[0], poi[1]));
      };
      fill ();
      dialog.AddButton ("Add", delegate {
        double lat, lon;
        // The coordinates come from the host map. The new point goes into the current folder, and
        // the list is refilled to show it.
        map_fun (out lat, out lon);
        poi_database.InsertPoint (lat, lon, folder_id);
        fill ();
      });
      dialog.AddButton ("Delete", delegate {
        if (list.SelectedIndex < 0)
          return;
        poi_database.DeletePoint (pois[list.SelectedIndex][0], pois[list.SelectedIndex][1], folder_id);
        fill ();
      });
      dialog.AddButton ("Go to", delegate {
        if (list.SelectedIndex >= 0)
          moveto_fun (pois[list.SelectedIndex][0], pois[list.SelectedIndex][1]);
      });
      dialog.AddOkCancel (() => true, false);
      // ManagePOIs returns 0 whatever the dialog returns.
      dialog.ShowModal (hwnd);
      return 0;
    }

    public int ShowPOIs (double lat1, double lon1, double lat2, double lon2) {
      return DrawPOIs (poi_database, draw_fun, lat1, lon1, lat2, lon2);
    }

    /// <summary>
    /// Draws every point of the database in the rectangle, whatever its folder.
    /// </summary>
    internal static int DrawPOIs (ISpatialLibrary poi_database, DrawCoordCross draw_fun,
      double lat1, double lon1, double lat2, double lon2) {
      poi_database.ItersectionQuery (lat1, lon1, lat2, lon2, (lat, lon, id) => draw_fun (lat, lon));
      return 0;
    }
  }
}
