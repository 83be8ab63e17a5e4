using System;
using System.Runtime.InteropServices;

namespace DialogStore {
/// <summary>
/// Top-most windows are added and removed in pairs so the host can keep its window stack in step.
/// </summary>
[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
public delegate void RemoveTopMostWindow (IntPtr top_most_window);

public interface IWindowHandleStack {
  [PreserveSig]
  int Init ([MarshalAs (UnmanagedType.FunctionPtr)]GetTopWindowHandleFce get_top_window_handle_fun,
    [MarshalAs (UnmanagedType.FunctionPtr)]AddTopMostWindowFce add_top_most_window_fun,
    [MarshalAs (UnmanagedType.FunctionPtr)] RemoveTopMostWindow remove_top_most_window_fun);
} 
}
