/*
 * Collects map import settings in a dialog and then calls the host's processing callbacks in a
 * fixed order: chopping, mipmapping, compression, packaging and cleaning. Init stores the
 * callbacks and a temporary folder and must come first, because every step calls a stored delegate
 * and builds its folder paths under temporary_dir. Steps hand results to each other only through
 * folders. The chopped folder feeds mipmapping and compression, the compressed folder feeds
 * packaging, and cleaning receives both together with temporary_dir.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;

namespace DialogStore {
/// <summary>
/// Every processing delegate is Cdecl so the host can pass native function pointers, and each
/// returns an int that ShowImportMapDialog reads as 0 for success and anything else as that step's
/// failure code.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate int ProcessChopper([MarshalAs(UnmanagedType.LPWStr)] string srcFilename,
  [MarshalAs(UnmanagedType.LPWStr)] string dstDir, int width, int height);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate int ProcessCleaning([MarshalAs(UnmanagedType.LPWStr)] string origDir,
  [MarshalAs(UnmanagedType.LPWStr)] string compressedDir,
  [MarshalAs(UnmanagedType.LPWStr)] string parentDir);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate int ProcessCompression([MarshalAs(UnmanagedType.LPWStr)] string srcDir,
  [MarshalAs(UnmanagedType.LPWStr)] string dstDir,
  [MarshalAs(UnmanagedType.LPWStr)] string firstLevelExtension,
  [MarshalAs(UnmanagedType.LPWStr)] string otherLevelsExtension);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate int ProcessIntegrityCheck(int id);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate int ProcessMipMap([MarshalAs(UnmanagedType.LPWStr)] string srcDir, int width, int height);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate int ProcessPackaging([MarshalAs(UnmanagedType.LPWStr)] string srcDir,
  [MarshalAs(UnmanagedType.LPWStr)] string dstDir, int width, int height,
  [MarshalAs(UnmanagedType.LPWStr)] string firstLevelExtension,
  [MarshalAs(UnmanagedType.LPWStr)] string otherLevelsExtension, int packagingType);

/// <summary>
/// PreserveSig keeps each int as the method's plain return value instead of turning it into an
/// HRESULT.
/// </summary>
public interface IImportMap {
  [PreserveSig]
  int Init ([MarshalAs(UnmanagedType.FunctionPtr)] ProcessChopper process_chopper_fce,
    [MarshalAs(UnmanagedType.FunctionPtr)] ProcessMipMap process_mipmap_fce,
    [MarshalAs(UnmanagedType.FunctionPtr)] ProcessCompression process_compression_fce,
    [MarshalAs(UnmanagedType.FunctionPtr)] ProcessPackaging process_packaging_fce,
    [MarshalAs(UnmanagedType.FunctionPtr)] ProcessCleaning process_cleaning_fce,
    [MarshalAs(UnmanagedType.LPWStr)] string temporary_dir);

  [PreserveSig]
  int ShowImportMapDialog(IntPtr hwnd);
}

public class ImportMap : IImportMap {
  private ProcessChopper process_chopper_fce;
  private ProcessMipMap process_mipmap_fce;
  private ProcessCompression process_compression_fce;
  private ProcessPackaging process_packaging_fce;
  private ProcessCleaning process_cleaning_fce;
  private string temporary_dir;

  /// <summary>
  /// Nothing is checked or used here; the stored values only come into play when the Import handler
  /// runs, and the method always returns 0.
  /// </summary>
  public int Init (ProcessChopper process_chopper_fce, ProcessMipMap process_mipmap_fce,
    ProcessCompression process_compression_fce, ProcessPackaging process_packaging_fce,
    ProcessCleaning process_cleaning_fce, string temporary_dir) {
    this.process_chopper_fce = process_chopper_fce;
    this.process_mipmap_fce = process_mipmap_fce;
    this.process_compression_fce = process_compression_fce;
    this.process_packaging_fce = process_packaging_fce;
    this.process_cleaning_fce = process_cleaning_fce;
    this.temporary_dir = temporary_dir;
    return 0;
  }

  /// <summary>
  /// Import runs the host's five steps in order and stops at the first that fails, whose value
  /// is returned; Cancel returns 1.
  /// </summary>
  public int ShowImportMapDialog (IntPtr hwnd) {
    // The defaults are 256 by 256 tiles, png for the first level, jpg for the other levels, and
    // packaging type 0.
    Dialog dialog = new Dialog ("Import map");
    TextBox source = dialog.AddBrowseRow ("Source image", "", new OpenFileDialog ());
    TextBox destination = dialog.AddBrowseRow ("Destination folder", "", new FolderBrowserDialog ());
    TextBox width_box = dialog.AddTextRow ("Tile width", "256");
    TextBox height_box = dialog.AddTextRow ("Tile height", "256");
    TextBox first_box = dialog.AddTextRow ("First level extension", "png");
    TextBox other_box = dialog.AddTextRow ("Other levels extension", "jpg");
    TextBox type_box = dialog.AddTextRow ("Packaging type", "0");
    // Captured by the Import handler and read after ShowModal; it stays 0 unless a step returns
    // non-zero.
    int result = 0;
    dialog.AddOkCancel (delegate {
      // The short-circuit || returns before any lambda is built unless all three numbers parsed,
      // so width, height and type are definitely assigned below.
      long width, height, type;
      if (!dialog.CheckFilled (source) || !dialog.CheckFilled (destination) || !dialog.CheckWholeNumber (width_box, out width)
        || !dialog.CheckWholeNumber (height_box, out height) || !dialog.CheckWholeNumber (type_box, out type))
        return false;
      // For a temporary_dir of tmp these are tmp/chopped and tmp/compressed, with the separator
      // Path.Combine uses.
      string chopped = Path.Combine (temporary_dir, "chopped");
      string compressed = Path.Combine (temporary_dir, "compressed");
      string first = first_box.Text, other = other_box.Text;
      // names[i] labels steps[i] in the failure message, so both arrays must keep the same length
      // and order.
      string[] names = { "chopping", "mipmapping", "compression", "packaging", "cleaning" };
      // The lambdas defer each call, so the loop decides whether a later step runs at all.
      Func<int>[] steps = {
        () => process_chopper_fce (source.Text, chopped, (int) width, (int) height),
        () => process_mipmap_fce (chopped, (int) width, (int) height),
        () => process_compression_fce (chopped, compressed, first, other),
        () => process_packaging_fce (compressed, destination.Text, (int) width, (int) height, first, other, (int) type),
        () => process_cleaning_fce (chopped, compressed, temporary_dir) };
      // Stops at the first non-zero code. If compression returns 3, result becomes 3, Refuse gets
      // the text naming compression, and packaging and cleaning are never called.
      for (int i = 0; i < steps.Length && result == 0; i++) {
        result = steps[i] ();
        if (result != 0)
          dialog.Refuse ("The map import stopped: " + names[i] + " failed (" + result + ").");
      }
      // Returns true once the steps have run, whether or not one failed; the failure travels in
      // result.
      return true;
    }, true, "Import");
    // A ShowModal value of 0 hands back result, which is 0 after all five steps or the failed
    // step's code. Any other value, such as after Cancel, gives 1, so a step that returns 1
    // reaches the host the same way.
    return dialog.ShowModal (hwnd) == 0 ? result : 1;
  }
}
}
