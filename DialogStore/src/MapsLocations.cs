/*
 * Keeps map locations as four-string arrays read from a tab-separated file. Init reloads them from
 * that file, and getItemCount and GetItem read them by index. ManageLocations edits a copy in a
 * dialog; on OK it replaces the list and rewrites the file given to Init.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace DialogStore {
/// <summary>
/// The locations are kept in a plain text file, one a line: local (0 or 1), server, path and name,
/// separated by tabs.
/// </summary>
public class MapsLocations : IMapsLocations {
  private string path;
  private List<string[]> locations = new List<string[]> ();

  public int Init (string path) {
    this.path = path;
    locations.Clear ();
    if (File.Exists (path)) {
      foreach (string line in File.ReadAllLines (path)) {
        string[] fields = line.Split ('\t');
        // Any line that doesn't split into exactly four fields, an empty line among them, is
        // skipped without notice.
        if (fields.Length == 4)
          locations.Add (fields);
      }
    }
    return 0;
  }

  public int getItemCount () {
    return locations.Count;
  }

  /// <summary>
  /// Returns 1 for an index outside the list, with local 0 and the strings null. A local field
  /// holding anything other than "1" reads as 0.
  /// </summary>
  public int GetItem (int item, out int local, out string server, out string path, out string name) {
    local = 0;
    server = path = name = null;
    if (item < 0 || item >= locations.Count)
      return 1;
    local = locations[item][0] == "1" ? 1 : 0;
    server = locations[item][1];
    path = locations[item][2];
    name = locations[item][3];
    return 0;
  }

  /// <summary>
  /// The changes are made to a copy, which OK writes to the file and Cancel drops.
  /// </summary>
  public int ManageLocations (IntPtr hwnd) {
    // Only the list is copied and the arrays are shared. The dialog only adds and removes whole
    // arrays and never changes one, so Cancel leaves locations as it was.
    List<string[]> edited = new List<string[]> (locations);
    Dialog dialog = new Dialog ("Map locations");
    ListBox list = dialog.AddRow ("Locations", new ListBox { Height = 120 });
    CheckBox local = dialog.AddRow ("Local", new CheckBox ());
    TextBox server = dialog.AddTextRow ("Server", "");
    TextBox location_path = dialog.AddTextRow ("Path", "");
    TextBox name = dialog.AddTextRow ("Name", "");
    Action fill = delegate {
      list.Items.Clear ();
      foreach (string[] location in edited)
        list.Items.Add (location[3]);
    };
    fill ();
    list.SelectedIndexChanged += delegate {
      if (list.SelectedIndex < 0)
        return;
      string[] location = edited[list.SelectedIndex];
      local.Checked = location[0] == "1";
      server.Text = location[1];
      location_path.Text = location[2];
      name.Text = location[3];
    };
    dialog.AddButton ("Add", delegate {
      if (!dialog.CheckFilled (name))
        return;
      // Add always appends a new entry, even when the boxes were filled by selecting an existing
      // one. Only the name is required.
      edited.Add (new string[] { local.Checked ? "1" : "0", server.Text, location_path.Text, name.Text });
      fill ();
    });
    dialog.AddButton ("Remove", delegate {
      if (list.SelectedIndex < 0)
        return;
      edited.RemoveAt (list.SelectedIndex);
      fill ();
    });
    dialog.AddOkCancel (delegate {
      locations = edited;
      File.WriteAllLines (path, locations.ConvertAll (location => string.Join ("\t", location)));
      return true;
    });
    // 0 when the dialog was closed with OK, else 1.
    return dialog.ShowModal (hwnd);
  }
}
}
