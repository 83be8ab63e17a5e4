/*
 * Tests ProfileChart, the altitude profile of a track: points are loaded, the chart form is opened
 * with callbacks that record what the chart asks of the host, and the chart is drawn into a bitmap
 * to get the ComputedValues of the shown part. Each point's lon is its date / 1000, so the crosses
 * and moves name the point by its date. Distances are in metres and dates in seconds. xUnit makes
 * a new chart for each test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using AltitudeProfile;
using Xunit;

namespace Tests
{
    public class ProfileChartTests
    {
        ProfileChart chart = new ProfileChart();
        List<string> calls = new List<string>();
        /// <summary>
        /// Set by the ValuesComputed handler; Draw reads it after drawing.
        /// </summary>
        ComputedValues values;

        static AltitudeProfile.TrackItem Point(double height, long date, double distance_to_prev)
        {
            AltitudeProfile.TrackItem item = new AltitudeProfile.TrackItem();
            // The lon encodes the date: a date of 1020 gives 1.02.
            item.coord.lat = 49;
            item.coord.lon = date / 1000.0;
            item.height = height;
            item.date = date;
            item.distance_to_prev = distance_to_prev;
            return item;
        }

        /// <summary>
        /// Shows the chart as the host does, with callbacks that record what the chart asks of the
        /// host; a move or an interval makes the host repaint its map, which draws the crosses.
        /// </summary>
        AltProfileForm Show(params AltitudeProfile.TrackItem[] track)
        {
            return UI.Run(() =>
            {
                // The count is given first, then every point, then AllInitDataInserted once.
                chart.InitializeTrackData(track.Length, 1);
                foreach (AltitudeProfile.TrackItem item in track)
                {
                    chart.SetTrackData(item);
                }
                chart.AllInitDataInserted();
                chart.DoModal(UI.Hwnd,
                    (lat, lon) => { calls.Add(Text("moveto", lat, lon)); chart.PaintEvent(IntPtr.Zero); },
                    () => calls.Add("destroy"),
                    (hdc, lat, lon) => calls.Add(Text("cross", lat, lon)),
                    (start, stop) => { calls.Add(Text("interval", start, stop)); chart.PaintEvent(IntPtr.Zero); });
                // DoModal returns while the form stays open, so the handler can be attached
                // afterwards and the form fetched.
                chart.ValuesComputed += (sender, e) => values = e;
                return (AltProfileForm)UI.Newest();
            });
        }

        static string Text(string what, params object[] values)
        {
            foreach (object value in values)
            {
                what += " " + Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return what;
        }

        /// <summary>
        /// Draws the chart into a bitmap of 440 x 220 pixels.
        /// </summary>
        Bitmap Paint()
        {
            return UI.Run(() =>
            {
                Bitmap bitmap = new Bitmap(440, 220);
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    chart.SetWindowSize(new Rectangle(0, 0, 440, 220));
                    chart.DrawChart(graphics);
                }
                return bitmap;
            });
        }

        /// <summary>
        /// Relies on drawing to raise ValuesComputed, which sets values.
        /// </summary>
        ComputedValues Draw()
        {
            Paint().Dispose();
            return values;
        }

        void Close(Form form)
        {
            UI.Run(() => form.Close());
        }

        /// <summary>
        /// Calls the protected mouse handler by reflection; only x matters, y is fixed at 50.
        /// </summary>
        static void Mouse(Control control, string handler, int x)
        {
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, 50, 0) });
        }

        static AltitudeProfile.TrackItem[] Regular(params double[] heights)
        {
            AltitudeProfile.TrackItem[] track = new AltitudeProfile.TrackItem[heights.Length];
            for (int i = 0; i < heights.Length; i++)
            {
                // Dates 1000, 1010, ... and 100 m between points, so point i lies 10 * i seconds
                // into the track.
                track[i] = Point(heights[i], 1000 + 10 * i, i == 0 ? 0 : 100);
            }
            return track;
        }

        [Fact]
        public void ProfileShowsItsValuesMovesTheHostOnAClickSelectsOnADragAndCloses()
        {
            AltProfileForm form = Show(Regular(100, 110, 105, 120, 115));
            PictureBox picture = null;
            Label label = null;
            UI.Run(() =>
            {
                foreach (Control control in form.Controls)
                {
                    picture = control as PictureBox ?? picture;
                }
                picture.Refresh();
                foreach (Control control in form.Controls)
                {
                    if (control is Label && control.Text.StartsWith("Ascent"))
                    {
                        label = (Label)control;
                    }
                }
            });
            // Heights 100, 110, 105, 120, 115 rise by 10 + 15 = 25 and fall by 5 + 5 = 10; four
            // 100 m steps give 0.4 km, four 10 s steps 40 s.
            Assert.Equal("Ascent 25 m   Descent 10 m   Distance 0.4 km   Time 00:00:40", label.Text);

            // Pixels per second across the chart, whose plot starts 20 px from its left edge.
            double step = (picture.ClientSize.Width - 20) / 40.0;
            Func<int, int> x_of = i => 20 + (int)(10 * i * step);
            UI.Run(() =>
            {
                // A click at point 2 moves the host and its repaint draws one cross; a drag from 1
                // to 3 sets the interval, and crosses are drawn at both ends.
                Mouse(picture, "OnMouseDown", x_of(2));
                Mouse(picture, "OnMouseUp", x_of(2));
                Mouse(picture, "OnMouseDown", x_of(1));
                Mouse(picture, "OnMouseUp", x_of(3));
                picture.Refresh();
            });
            Assert.Equal(new[] { "moveto 49 1.02", "cross 49 1.02", "interval 1 3", "cross 49 1.01", "cross 49 1.03" }, calls);
            // The label now covers points 1 to 3: two 100 m and two 10 s steps.
            Assert.Equal("Ascent 25 m   Descent 5 m   Distance 0.2 km   Time 00:00:20", label.Text);

            Close(form);
            // Closing the form calls destroy last.
            Assert.Equal("destroy", calls[calls.Count - 1]);
        }

        [Fact]
        public void ANewTrackDropsTheOldSelectionAndAClosedChartStillTakesAnInterval()
        {
            AltProfileForm form = Show(Regular(100, 110, 105, 120, 115));
            UI.Run(() =>
            {
                chart.SetIntervalFromExternal(1, 4);
                chart.ClearTrackData();
                chart.InitializeTrackData(2, 1);
                foreach (AltitudeProfile.TrackItem item in Regular(100, 110))
                {
                    chart.SetTrackData(item);
                }
                chart.AllInitDataInserted();
                calls.Clear();
                // Nothing is reported on the repaint, so the interval 1 to 4 set on the old track
                // is gone.
                chart.PaintEvent(IntPtr.Zero);
            });
            Assert.Empty(calls);
            // The whole new track: one 100 m step.
            Assert.Equal(100, Draw().distance);
            Close(form);
            calls.Clear();
            // After the form closes, an interval from outside still reaches the host, and its
            // repaint draws both crosses.
            UI.Run(() => chart.SetIntervalFromExternal(0, 1));
            Assert.Equal(new[] { "interval 0 1", "cross 49 1", "cross 49 1.01" }, calls);
        }

        [Fact]
        public void LiveTrackGrowsPointByPoint()
        {
            AltProfileForm form = Show();
            foreach (AltitudeProfile.TrackItem item in Regular(100, 110, 130))
            {
                UI.Run(() => chart.AppendTrackData(item));
                // The span grows 0, 10, 20 as each point is appended.
                Assert.Equal(item.date - 1000, Draw().span);
            }
            Assert.Equal(200, values.distance);
            Assert.Equal(30, values.ascent);

            // A window of the last seconds follows the newest point.
            UI.Run(() => chart.ShowModeAmount = 10);
            // The window 1020 to 1030 holds one 100 m step.
            UI.Run(() => chart.AppendTrackData(Point(90, 1030, 100)));
            Assert.Equal(100, Draw().distance);
            Close(form);
        }

        [Fact]
        public void MissingDatesAndHeightsAreInterpolatedByDistance()
        {
            AltProfileForm form = Show(Point(100, 1000, 0), Point(double.NaN, 0, 100), Point(double.NaN, 0, 100), Point(130, 1030, 100));
            // The dates 1010 and 1020 are filled in: the last 15 s start at the second point.
            UI.Run(() => chart.ShowModeAmount = 15);
            Assert.Equal(200, Draw().distance);
            // The heights 110 and 120 are filled in: the second point is 10 m above the first.
            UI.Run(() => chart.ShowModeAmount = -1);
            // The interval covers only points 0 and 1.
            UI.Run(() => chart.SetBoundaryByIdx(1, 1));
            Assert.Equal(10, Draw().ascent, 6);
            Close(form);
        }

        [Fact]
        public void WindowOfTheLastSecondsStartsAtTheLastPointNotPastItAndSkipsBreaksOnTheNoBreaksAxis()
        {
            // Gaps of 10 s, then a break of 980 s between dates 21 and 1001.
            AltProfileForm form = Show(Point(100, 1, 0), Point(100, 11, 100), Point(100, 21, 100), Point(100, 1001, 100), Point(100, 1011, 100));
            UI.Run(() => chart.ShowModeAmount = 15);
            // The window should start at 1011 - 15 = 996; the last point not past that is date 21,
            // so the span is 1011 - 21 = 990 and the distance two 100 m steps.
            ComputedValues shown = Draw();
            Assert.Equal(200, shown.distance);
            Assert.Equal(990, shown.span);

            // On this axis the break counts as no time: elapsed times are 0, 10, 20, 20, 30. The
            // window reaches back to 10, point 1: three steps of 100 m and 20 s.
            UI.Run(() => chart.XAxis = ProfileChart.XAxisValues.ElapsedTimeNoBreaks);
            UI.Run(() => chart.ShowModeAmount = 15);
            shown = Draw();
            Assert.Equal(300, shown.distance);
            Assert.Equal(20, shown.span);

            UI.Run(() => chart.ShowModeAmount = -1);
            // -1 shows the whole track, four steps of 100 m.
            Assert.Equal(400, Draw().distance);
            Close(form);
        }

        [Fact]
        public void IntervalBoundsOpenAtOneEndReachTheVisibleStartOrTheTrackEnd()
        {
            AltProfileForm form = Show(Regular(100, 100, 100, 100, 100, 100));
            UI.Run(() =>
            {
                // The visible part starts at 1050 - 25 = 1025, so at point 2 (1020), the last
                // point not past it.
                chart.ShowModeAmount = 25;
                // An open start goes to the visible start, giving 2 to 4; an open end goes to the
                // track end, giving 1 to 5; clearing both adds no call here.
                chart.SetBoundaryByIdx(-1, 4);
                chart.SetBoundaryByIdx(1, -1);
                chart.SetBoundaryByIdx(-1, -1);
            });
            Assert.Equal(new[] { "interval 2 4", "cross 49 1.02", "cross 49 1.04", "interval 1 5", "cross 49 1.01", "cross 49 1.05" }, calls);
            Close(form);
        }

        [Fact]
        public void ClearingBothBoundsAfterAClickReportsTheWholeTrack()
        {
            AltProfileForm form = Show(Regular(100, 100, 100, 100, 100));
            Draw();
            UI.Run(() =>
            {
                // Draw set the width to 440, so the plot is 420 px over 40 s, 10.5 px per second;
                // 210 px is 20 s, point 2.
                chart.ShowLocation(20 + 210, 50);
                calls.Clear();
                // Clearing both bounds reports 0 to -1 for the whole track and keeps the cross at
                // the clicked point 2.
                chart.SetBoundaryByIdx(-1, -1);
            });
            Assert.Equal(new[] { "interval 0 -1", "cross 49 1.02" }, calls);
            Close(form);
        }

        [Fact]
        public void AscentAndDescentAreCountedOnTheAveragedHeights()
        {
            AltProfileForm form = Show(Regular(100, 200, 100, 200, 100));
            ComputedValues raw = Draw();
            // Each 100 m step rises or falls by 100 m: 200 up, 200 down, 400 m and 40 s.
            Assert.Equal(new double[] { 200, 200, 400, 40 }, new[] { raw.ascent, raw.descent, raw.distance, raw.span });
            UI.Run(() => chart.AveragingAmount = 20);
            ComputedValues averaged = Draw();
            // With averaging set to 20, ascent and descent come from smoothed heights and drop to
            // 250/3 and 100/3.
            Assert.Equal(250 / 3.0, averaged.ascent, 6);
            Assert.Equal(100 / 3.0, averaged.descent, 6);
            Close(form);
        }

        [Fact]
        public void SpeedIsDrawnWithoutAveragingOverTheTimeOfEachSegment()
        {
            // The steps are 100, 200 and 100 m, each in 10 s, so the speed changes from segment to
            // segment.
            AltProfileForm form = Show(Point(100, 1000, 0), Point(100, 1010, 100), Point(100, 1020, 200), Point(100, 1030, 100));
            UI.Run(() => chart.isShownAltitude = false);
            int blue = 0;
            using (Bitmap bitmap = Paint())
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        blue += bitmap.GetPixel(x, y).ToArgb() == Color.Blue.ToArgb() ? 1 : 0;
                    }
                }
            }
            // With the altitude hidden, more than 300 pure blue pixels show that a speed line was
            // drawn.
            Assert.True(blue > 300);
            Close(form);
        }
    }
}
