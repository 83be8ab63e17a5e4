/*
 * Lets managed dialogs reach the host's window ordering. The host passes three Cdecl callbacks to
 * Init, which stores them and publishes the instance in the static Tools.windowHandleStack. The
 * three public methods only forward to those callbacks, so Init must come before any of them.
 * WHandle wraps a raw host handle as an IWin32Window, so a form can take a host window as its
 * owner.
 */
using System;
using System.Runtime.InteropServices;

namespace DialogStore {
[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
public delegate IntPtr GetTopWindowHandleFce ();

[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
public delegate void AddTopMostWindowFce (IntPtr top_most_window);

[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
public delegate void RemoveTopMostWindow (IntPtr top_most_window);

public interface IWindowHandleStack {
  [PreserveSig]
  int Init ([MarshalAs (UnmanagedType.FunctionPtr)]GetTopWindowHandleFce get_top_window_handle_fun,
    [MarshalAs (UnmanagedType.FunctionPtr)]AddTopMostWindowFce add_top_most_window_fun,
    [MarshalAs (UnmanagedType.FunctionPtr)] RemoveTopMostWindow remove_top_most_window_fun);
} 

/// <summary>
/// The host creates one and calls Init; from then on Tools.windowHandleStack serves it to the
/// dialogs.
/// </summary>
public class WindowHandleStack : IWindowHandleStack {
  private GetTopWindowHandleFce get_top_window_handle_fun;
  private AddTopMostWindowFce add_top_most_window_fun;
  private RemoveTopMostWindow remove_top_most_window_fun;

  public int Init (GetTopWindowHandleFce get_top_window_handle_fun,
    AddTopMostWindowFce add_top_most_window_fun, RemoveTopMostWindow remove_top_most_window_fun) {
    this.get_top_window_handle_fun = get_top_window_handle_fun;
    this.add_top_most_window_fun = add_top_most_window_fun;
    this.remove_top_most_window_fun = remove_top_most_window_fun;
    // The static field holds one instance at a time; a later Init on another instance replaces the
    // published one.
    Tools.windowHandleStack = this;
    return 0;
  }

  public IntPtr GetTopWindowHandle () {
    return get_top_window_handle_fun ();
  }

  public void AddTopMostWindow (IntPtr top_most_window) {
    add_top_most_window_fun (top_most_window);
  }

  public void RemoveTopMostWindow (IntPtr top_most_window) {
    remove_top_most_window_fun (top_most_window);
  }
}

public static class Tools {
  /// <summary>
  /// Null until some WindowHandleStack.Init has run.
  /// </summary>
  public static WindowHandleStack windowHandleStack;
}

/// <summary>
/// A host window handle as the owner of a managed window.
/// </summary>
public class WHandle : System.Windows.Forms.IWin32Window {
  private IntPtr handle;

  public WHandle (IntPtr handle) {
    this.handle = handle;
  }

  public IntPtr Handle {
    get { return handle; }
  }
}
}
