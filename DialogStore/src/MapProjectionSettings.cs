/*
 * Collects named projection settings from the host, shows them as editable text rows, and reports
 * back only the ones the user changed. Init stores the callback, InsertProjectionSetting appends
 * pairs, and the dialog compares each box with the stored value on OK.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace DialogStore {
  /// <summary>
  /// Each setting is reported as a name and value pair of strings.
  /// </summary>
  [UnmanagedFunctionPointer (CallingConvention.Cdecl)]
  public delegate void ProjectionSettingChanged ([MarshalAs (UnmanagedType.LPWStr)] string setting_name,
    [MarshalAs (UnmanagedType.LPWStr)] string setting_value);

  /// <summary>
  /// Settings are inserted one at a time after Init and before the dialog is shown.
  /// </summary>
  public interface IMapProjectionSettings {
    [PreserveSig]
    int Init ([MarshalAs (UnmanagedType.FunctionPtr)] ProjectionSettingChanged projection_setting_changed_fce);

    [PreserveSig]
    int InsertProjectionSetting ([MarshalAs (UnmanagedType.LPWStr)] string setting_name,
      [MarshalAs (UnmanagedType.LPWStr)] string setting_value);

    [PreserveSig]
    int ShowMapProjectionSettingsDialog (IntPtr hwnd);
  }

  public class MapProjectionSettings : IMapProjectionSettings {
    private ProjectionSettingChanged projection_setting_changed_fce;
    /// <summary>
    /// names and values are parallel lists: index i of one belongs to index i of the other.
    /// Duplicate names are kept as separate rows.
    /// </summary>
    private List<string> names = new List<string> ();
    private List<string> values = new List<string> ();

    public int Init (ProjectionSettingChanged projection_setting_changed_fce) {
      this.projection_setting_changed_fce = projection_setting_changed_fce;
      return 0;
    }

    public int InsertProjectionSetting (string setting_name, string setting_value) {
      names.Add (setting_name);
      values.Add (setting_value);
      return 0;
    }

    public int ShowMapProjectionSettingsDialog (IntPtr hwnd) {
      Dialog dialog = new Dialog ("Map projection settings");
      TextBox[] boxes = new TextBox[names.Count];
      for (int i = 0; i < names.Count; i++)
        boxes[i] = dialog.AddTextRow (names[i], values[i]);
      dialog.AddOkCancel (delegate {
        for (int i = 0; i < names.Count; i++) {
          // Only changed settings are reported. Storing the new value here means a later dialog
          // shows it, and a second OK with no edits reports nothing. Example: ("zone", "33")
          // edited to "34" calls the callback with ("zone", "34").
          if (boxes[i].Text != values[i]) {
            values[i] = boxes[i].Text;
            projection_setting_changed_fce (names[i], values[i]);
          }
        }
        return true;
      });
      return dialog.ShowModal (hwnd);
    }
  }
}
