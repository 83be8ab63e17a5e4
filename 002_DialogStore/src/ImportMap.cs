using System;
using System.Runtime.InteropServices;

namespace DialogStore {
/// <summary>
/// Each Process delegate returns an int status to the managed dialog and works on paths passed as
/// UTF-16 strings.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate int ProcessChopper([MarshalAs(UnmanagedType.LPWStr)] string srcFilename,
  [MarshalAs(UnmanagedType.LPWStr)] string dstDir, int width, int height);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate int ProcessCleaning([MarshalAs(UnmanagedType.LPWStr)] string origDir,
  [MarshalAs(UnmanagedType.LPWStr)] string compressedDir,
  [MarshalAs(UnmanagedType.LPWStr)] string parentDir);

/// <summary>
/// The first pyramid level and the other levels can use different file extensions.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate int ProcessCompression([MarshalAs(UnmanagedType.LPWStr)] string srcDir,
  [MarshalAs(UnmanagedType.LPWStr)] string dstDir,
  [MarshalAs(UnmanagedType.LPWStr)] string firstLevelExtension,
  [MarshalAs(UnmanagedType.LPWStr)] string otherLevelsExtension);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate int ProcessIntegrityCheck(int id);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate int ProcessMipMap([MarshalAs(UnmanagedType.LPWStr)] string srcDir, int width, int height);

/// <summary>
/// This takes the same extension pair as ProcessCompression, plus packagingType to choose the
/// package format.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate int ProcessPackaging([MarshalAs(UnmanagedType.LPWStr)] string srcDir,
  [MarshalAs(UnmanagedType.LPWStr)] string dstDir, int width, int height,
  [MarshalAs(UnmanagedType.LPWStr)] string firstLevelExtension,
  [MarshalAs(UnmanagedType.LPWStr)] string otherLevelsExtension, int packagingType);

/// <summary>
/// The delegates given to Init must be kept referenced on the native side for as long as the dialog
/// may call them.
/// </summary>
public interface IImportMap {
  /// <summary>
  /// temporary_dir is the working folder handed to the processing callbacks.
  /// </summary>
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
}
