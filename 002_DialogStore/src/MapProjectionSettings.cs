using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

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
}
