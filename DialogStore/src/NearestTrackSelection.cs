using System;
using System.Windows.Forms;

namespace DialogStore
{
  /// <summary>
  /// A modeless note that asks the user to pick a track on the map, until the host closes it with
  /// DestroyDialog or the user cancels.
  /// </summary>
  public class NearestTrackSelection : INearestTrackSelection
  {
    private CancelRequest cancel_request_fun;
    private Dialog dialog;

    public int Init (CancelRequest cancel_request_fun)
    {
      this.cancel_request_fun = cancel_request_fun;
      return 0;
    }

    public int ShowDialog (IntPtr hwnd)
    {
      dialog = new Dialog ("Nearest track selection");
      dialog.AddRow ("Click the track on the map.", new Label ());
      dialog.AddButton ("Cancel", delegate { dialog.Close (); });
      Dialog shown = dialog;
      shown.FormClosed += delegate {
        if (dialog == shown) {
          dialog = null;
          cancel_request_fun ();
        }
      };
      dialog.Show (new WHandle (hwnd));
      return 0;
    }

    public int DestroyDialog ()
    {
      Dialog shown = dialog;
      dialog = null;
      if (shown != null)
        shown.Close ();
      return 0;
    }
  }
}
