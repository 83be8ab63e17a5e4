/*
 * Tests the track simplification dialog by loading a track and then working the dialog through the
 * UI helper as a user would: typing a tolerance, reading the "Points kept" label and saving. Give
 * must call Init, then InitializeTrackData with the point count, then SetTrackData once per point.
 * It reloads the track each time, so one test can try several tracks. The expected counts follow
 * from each point's distance to the line between the points already kept.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DialogStore;
using Xunit;

namespace Tests
{
    public class TrackSimplificationTests
    {
        TrackSimplification simplification = new TrackSimplification();

        /// <summary>
        /// The host's track, here on a plane where lat and lon are metres.
        /// </summary>
        void Give(params double[][] points)
        {
            // Plain Euclidean distance, so the distances behind each expected count can be worked
            // out by hand.
            simplification.Init((a, b) => Math.Sqrt(Math.Pow(a.lat - b.lat, 2) + Math.Pow(a.lon - b.lon, 2)));
            simplification.InitializeTrackData(points.Length);
            foreach (double[] point in points)
            {
                DialogStore.TrackItem item = new DialogStore.TrackItem();
                item.coord.lat = point[0];
                item.coord.lon = point[1];
                // Points given with only two values get a NaN height and a date of 0. The saved
                // GPX must then leave out their elevation and time.
                item.height = point.Length > 2 ? point[2] : double.NaN;
                item.date = point.Length > 3 ? (long)point[3] : 0;
                simplification.SetTrackData(item);
            }
        }

        static Action<Form> Kept(string expected)
        {
            return form => Assert.Equal(expected, UI.Find<Label>(form, "Points kept").Text);
        }

        /// <summary>
        /// Returns the label text whatever it holds, so an error message shows up here as well.
        /// </summary>
        string KeptAt(string tolerance)
        {
            string kept = null;
            UI.Drive(() => simplification.ManageTrackSimplification(UI.Hwnd),
                UI.Fill("Tolerance (m)", tolerance), form => kept = UI.Find<Label>(form, "Points kept").Text, UI.Click("Close"));
            return kept;
        }

        [Fact]
        public void SimplifiedTrackIsCountedAndSavedAsGpx()
        {
            // Against the line from (0,0) to (0,40), point (30,20) lies 30 away. Once (30,20) is
            // kept, point (1,10) lies about 7.8 from the line (0,0)–(30,20). So a tolerance of 5
            // keeps all four points and 10 keeps three.
            Give(new double[] { 0, 0, 100, 1577880000 }, new double[] { 1, 10 }, new double[] { 30, 20, 120.5, 1577880020 }, new double[] { 0, 40 });
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".gpx");
            Assert.Equal(0, UI.Drive(() => simplification.ManageTrackSimplification(UI.Hwnd),
                Kept("3 of 4"), UI.Fill("Tolerance (m)", "5"), Kept("4 of 4"), UI.Fill("Tolerance (m)", "10"),
                UI.Click("Save..."), UI.ChooseFile(file), UI.Click("Close")));
            Assert.Equal(file, simplification.SavedFile);

            var reader = new GPXReader(file);
            reader.Load();
            var points = reader.Tracks[0].Segments[0].Waypoints;
            // Tolerance 10 was in force at save time, so (1,10) is missing from the file.
            Assert.Equal(new[] { "0 0", "30 20", "0 40" }, points.ConvertAll(point => point.Lat + " " + point.Lon).ToArray());
            Assert.Equal(100, points[0].Ele);
            Assert.Equal(new DateTime(2020, 1, 1, 12, 0, 20, DateTimeKind.Utc), points[1].Time);
            Assert.False(points[2].hasSetAttribute(WaypointAttributes.Ele));
            Assert.False(points[2].hasSetAttribute(WaypointAttributes.Time));
        }

        [Fact]
        public void PointsAreKeptOnlyWhenFartherFromTheLineThanTheTolerance()
        {
            Give(new double[] { 0, 0 }, new double[] { 0, 10 }, new double[] { 0, 20 }, new double[] { 0, 30 });
            // The middle points lie on the line, 0 away, so any positive tolerance drops them.
            Assert.Equal("2 of 4", KeptAt("0.1"));
            Give(new double[] { 0, 0 }, new double[] { 3, 10 }, new double[] { 0, 20 });
            // Point (3,10) lies exactly 3 from the line (0,0)–(0,20), between the two tolerances
            // tried.
            Assert.Equal("3 of 3", KeptAt("2.9"));
            Assert.Equal("2 of 3", KeptAt("3.1"));
            // A track that comes back to its start measures from the start.
            Give(new double[] { 0, 0 }, new double[] { 3, 4 }, new double[] { 0, 0 });
            // Point (3,4) lies 5 from (0,0).
            Assert.Equal("3 of 3", KeptAt("4.9"));
            Assert.Equal("Tolerance must be a number.", KeptAt("x"));
        }

        [Fact]
        public void TracksOfOneOrTwoPointsKeepThemAll()
        {
            Give(new double[] { 0, 0 });
            Assert.Equal("1 of 1", KeptAt("10"));
            Give(new double[] { 0, 0 }, new double[] { 0, 0 });
            // Two identical points are both kept, since the endpoints always stay.
            Assert.Equal("2 of 2", KeptAt("10"));
        }
    }
}
