/*
 * Wires a ProfileChart to a window: every settings control writes its value into the profile and
 * then invalidates the picture box, whose Paint handler is the only place the chart is drawn.
 * Resizes pass the new client rectangle to the profile, and mouse presses and releases become
 * either a point selection or an interval. Mouse movement and the ValuesComputed handler fill the
 * two text lines under the chart, and closing the form tells the profile that its window is gone.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace AltitudeProfile
{
    /// <summary>
    /// The profile window: the chart area that ProfileChart draws into, its settings above it and
    /// the computed values and mouse readouts below it.
    /// </summary>
    public class AltProfileForm : Form
    {
        private ProfileChart profile;
        private PictureBox chart = new PictureBox();
        private ComboBox x_axis = new ComboBox();
        private NumericUpDown show_mode = new NumericUpDown();
        private NumericUpDown averaging = new NumericUpDown();
        private CheckBox altitude = new CheckBox();
        private CheckBox speed = new CheckBox();
        private Label values = new Label();
        private Label readouts = new Label();
        /// <summary>
        /// X where the mouse went down on the chart, or -1 when no press is pending; ChartMouseUp
        /// resets it after every release.
        /// </summary>
        private int mouse_down_x = -1;

        public AltProfileForm(ProfileChart profile)
        {
            this.profile = profile;
            Text = "Altitude profile";
            ClientSize = new Size(640, 360);
            MinimumSize = new Size(320, 240);

            FlowLayoutPanel settings = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            x_axis.DropDownStyle = ComboBoxStyle.DropDownList;
            x_axis.Items.AddRange(Enum.GetNames(typeof(ProfileChart.XAxisValues)));
            // An index and an enum value are used interchangeably here and in the handler below.
            // Enum.GetNames lists names in value order, so this holds while the values run 0, 1, 2
            // and so on.
            x_axis.SelectedIndex = (int)profile.XAxis;
            x_axis.SelectedIndexChanged += delegate { profile.XAxis = (ProfileChart.XAxisValues)x_axis.SelectedIndex; chart.Invalidate(); };
            // 0 seconds stands for the whole track.
            show_mode.Maximum = 86400 * 10;
            // The profile keeps a negative amount for the whole track, and this box shows that as
            // 0. The handler below maps 0 back to -1, so -1 becomes 0 in the box and returns to
            // the profile as -1.
            show_mode.Value = Math.Max(profile.ShowModeAmount, 0);
            show_mode.ValueChanged += delegate { profile.ShowModeAmount = show_mode.Value == 0 ? -1 : (int)show_mode.Value; chart.Invalidate(); };
            averaging.Maximum = 3600;
            // The profile's amount must lie between 0 and 3600 here, or setting Value throws
            // ArgumentOutOfRangeException.
            averaging.Value = profile.AveragingAmount;
            averaging.ValueChanged += delegate { profile.AveragingAmount = (int)averaging.Value; chart.Invalidate(); };
            altitude.Text = "Altitude";
            speed.Text = "Speed";
            // Both series are switched on at start whatever the profile held before. The handlers
            // are attached afterwards, so these assignments don't trigger an extra redraw.
            altitude.Checked = profile.isShownAltitude = true;
            speed.Checked = profile.isShownSpeed = true;
            altitude.CheckedChanged += delegate { profile.isShownAltitude = altitude.Checked; chart.Invalidate(); };
            speed.CheckedChanged += delegate { profile.isShownSpeed = speed.Checked; chart.Invalidate(); };
            settings.Controls.AddRange(new Control[] {
                new Label { Text = "X axis", AutoSize = true }, x_axis,
                new Label { Text = "Last seconds (0 = all)", AutoSize = true }, show_mode,
                new Label { Text = "Averaging (s)", AutoSize = true }, averaging,
                altitude, speed });

            values.Dock = DockStyle.Bottom;
            readouts.Dock = DockStyle.Bottom;
            chart.Dock = DockStyle.Fill;
            chart.BackColor = Color.White;
            // Docking is laid out in reverse order of adding. Readouts therefore takes the very
            // bottom, values sits above it, settings takes the top, and the chart, added first,
            // fills what is left.
            Controls.Add(chart);
            Controls.Add(settings);
            Controls.Add(values);
            Controls.Add(readouts);

            chart.Paint += delegate (object sender, PaintEventArgs e) { profile.DrawChart(e.Graphics); };
            // The new rectangle reaches the profile before the repaint, so the next DrawChart
            // works with the current size.
            chart.Resize += delegate { profile.SetWindowSize(chart.ClientRectangle); chart.Invalidate(); };
            chart.MouseDown += delegate (object sender, MouseEventArgs e) { mouse_down_x = e.X; };
            chart.MouseUp += ChartMouseUp;
            chart.MouseMove += delegate (object sender, MouseEventArgs e)
            {
                string x_text, spd_text, alt_text;
                profile.MousePositionChanged(e.X, e.Y, out x_text, out spd_text, out alt_text);
                readouts.Text = x_text + "   " + spd_text + "   " + alt_text;
            };
            FormClosed += delegate { profile.DestroyWindow(); };
            // Gives the profile a size before the first paint, even if no Resize event comes
            // first.
            profile.SetWindowSize(chart.ClientRectangle);
        }

        /// <summary>
        /// A release where the button was pressed is a click on one point; anywhere else it is a
        /// drag over an interval.
        /// </summary>
        private void ChartMouseUp(object sender, MouseEventArgs e)
        {
            // A release with no recorded press (the press started outside the chart) counts as a
            // click. For example, down at 120 and up at 120 calls ShowLocation, while down at 200
            // and up at 80 calls SetBoundary(80, 200).
            if (mouse_down_x == -1 || mouse_down_x == e.X)
            {
                profile.ShowLocation(e.X, e.Y);
            }
            else
            {
                profile.SetBoundary(Math.Min(mouse_down_x, e.X), Math.Max(mouse_down_x, e.X));
            }
            mouse_down_x = -1;
            chart.Invalidate();
        }

        /// <summary>
        /// Distance arrives in metres and is shown in km with up to three decimals, and span is in
        /// seconds. With the invariant culture, 12345.6 m prints as "12.346 km" and 3725 s as
        /// "01:02:05".
        /// </summary>
        public void ValuesComputed(object sender, ComputedValues e)
        {
            values.Text = string.Format(CultureInfo.InvariantCulture,
                "Ascent {0:0} m   Descent {1:0} m   Distance {2:0.###} km   Time {3}",
                e.ascent, e.descent, e.distance / 1000.0, TimeSpan.FromSeconds(e.span));
        }

        /// <summary>
        /// Handler for the profile's request to repaint outside the settings controls.
        /// </summary>
        public void NeedRedraw(object sender, EventArgs e)
        {
            chart.Invalidate();
        }
    }
}
