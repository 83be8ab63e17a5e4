using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace DialogStore {
  /// <summary>
  /// The dialogs are built in code: labelled rows one under another and a row of buttons at the
  /// bottom. Each control added by a row is named after its label.
  /// </summary>
  class Dialog : Form {
    private TableLayoutPanel rows = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, AutoSize = true };
    private FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };

    public Dialog (string title) {
      Text = title;
      AutoSize = true;
      AutoSizeMode = AutoSizeMode.GrowAndShrink;
      MinimizeBox = false;
      MaximizeBox = false;
      StartPosition = FormStartPosition.CenterScreen;
      Controls.Add (rows);
      Controls.Add (buttons);
    }

    public T AddRow<T> (string label, T control, Control extra = null) where T : Control {
      control.Name = label;
      if (control is TextBox || control is ListBox)
        control.Width = 300;
      rows.Controls.Add (new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
      rows.Controls.Add (control);
      rows.Controls.Add (extra ?? new Label ());
      return control;
    }

    public TextBox AddTextRow (string label, string text) {
      return AddRow (label, new TextBox { Text = text });
    }

    /// <summary>
    /// A text box with a Browse... button beside it; the chooser fills the box when the user picks
    /// something.
    /// </summary>
    public TextBox AddBrowseRow (string label, string text, CommonDialog chooser) {
      TextBox box = new TextBox { Text = text };
      Button browse = new Button { Text = "Browse...", AutoSize = true };
      browse.Click += delegate {
        if (chooser.ShowDialog (this) != DialogResult.OK)
          return;
        FileDialog file = chooser as FileDialog;
        box.Text = file != null ? file.FileName : ((FolderBrowserDialog) chooser).SelectedPath;
      };
      return AddRow (label, box, browse);
    }

    public Button AddButton (string text, EventHandler click) {
      Button button = new Button { Text = text, AutoSize = true };
      button.Click += click;
      buttons.Controls.Add (button);
      return button;
    }

    /// <summary>
    /// OK closes the dialog only when accept returns true; Cancel closes it at once.
    /// </summary>
    public void AddOkCancel (Func<bool> accept, bool has_cancel_button = true, string ok_text = "OK") {
      AcceptButton = AddButton (ok_text, delegate {
        if (accept ())
          DialogResult = DialogResult.OK;
      });
      if (has_cancel_button)
        CancelButton = AddButton ("Cancel", delegate { DialogResult = DialogResult.Cancel; });
    }

    /// <summary>
    /// Shows the dialog modally over the host's window: 0 when it was left with OK, else 1.
    /// </summary>
    public int ShowModal (IntPtr hwnd) {
      using (this)
        return ShowDialog (new WHandle (hwnd)) == DialogResult.OK ? 0 : 1;
    }

    /// <summary>
    /// Tells the user what is wrong; returns false, so that an OK handler can keep the dialog open.
    /// </summary>
    public bool Refuse (string message) {
      MessageBox.Show (this, message, Text);
      return false;
    }

    public bool CheckFilled (TextBox box) {
      return box.Text.Trim ().Length > 0 || Refuse (box.Name + " is empty.");
    }

    /// <summary>
    /// A number with a decimal point, whatever the machine's culture.
    /// </summary>
    public bool CheckNumber (TextBox box, out double value) {
      return double.TryParse (box.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
        || Refuse (box.Name + " must be a number.");
    }

    public bool CheckWholeNumber (TextBox box, out long value) {
      return long.TryParse (box.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)
        || Refuse (box.Name + " must be a whole number.");
    }
  }
}
