/*
 * Host contract for the track selection note: Init passes a cancel callback, ShowDialog opens it
 * over a host window, and DestroyDialog closes it.
 */
using System;
using System.Runtime.InteropServices;

namespace DialogStore
{
  [UnmanagedFunctionPointer (CallingConvention.Cdecl)]
  public delegate void CancelRequest();

  public interface INearestTrackSelection
  {
    [PreserveSig]
    int Init ([MarshalAs (UnmanagedType.FunctionPtr)] CancelRequest cancel_request_fun);

    [PreserveSig]
    int ShowDialog(IntPtr hwnd);

    [PreserveSig]
    int DestroyDialog();
  }
}
