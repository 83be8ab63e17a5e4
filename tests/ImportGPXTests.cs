/*
 * Tests the GPX import dialog and the GPX reader and writer on one document holding two waypoints,
 * a route, and a track with nested extensions and an empty segment. xUnit makes a new instance for
 * each test, so the constructor passes fresh recording callbacks to Init and opens the import
 * dialog each time. The dialog is expected to send a temporary preview of each track and route
 * when a file is loaded, and a permanent copy on Import. The later tests read the file straight
 * with GPXReader, or write it with GPXWriter and read it back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using DialogStore;
using Xunit;

namespace Tests
{
    public class ImportGPXTests
    {
        /// <summary>
        /// The second waypoint and the route have no name. The trkpt and trkseg inside extensions
        /// are expected to be skipped whole. The empty trkseg still counts as a segment. The +02:00
        /// time is 12:00:10 UTC.
        /// </summary>
        const string Gpx = @"<?xml version='1.0'?>
<gpx version='1.1' creator='test'>
  <metadata><name>m</name></metadata>
  <wpt lat='49.1' lon='16.1'><name>A</name><link href='https://a.example/'><text>A</text></link></wpt>
  <wpt lat='49.2' lon='16.2'/>
  <rte><link href='https://r.example/'><text>R</text></link><rtept lat='50' lon='14'/><rtept lat='50.5' lon='14.5'><ele>300</ele></rtept></rte>
  <trk><name>Walk</name><link href='https://t.example/'><text>T</text><type>text/html</type></link>
    <trkseg>
      <trkpt lat='48' lon='17'><ele>200.5</ele><link href='https://p.example/'><text>P</text></link><time>2020-01-01T12:00:00Z</time></trkpt>
      <trkpt lat='48.1' lon='17.1'><extensions><trkpt lat='1' lon='1'/></extensions></trkpt>
    </trkseg>
    <extensions><trkseg><trkpt lat='2' lon='2'/></trkseg></extensions>
    <trkseg/>
    <trkseg><trkpt lat='48.2' lon='17.2'><time>2020-01-01T14:00:10+02:00</time></trkpt></trkseg>
  </trk>
</gpx>";

        /// <summary>
        /// Gives the path of a new temporary file holding the text.
        /// </summary>
        static string Write(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Joins the values with the invariant culture, so 48.1 prints with a point in any locale
        /// and a missing height prints as NaN.
        /// </summary>
        static string Text(string what, params object[] values)
        {
            foreach (object value in values)
            {
                what += " " + Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return what;
        }

        /// <summary>
        /// Every callback passed to Init appends to this list, and the tests compare it with the
        /// order they expect.
        /// </summary>
        List<string> calls = new List<string>();
        SpatialLibrary.SpatialLibrary database = new SpatialLibrary.SpatialLibrary();
        ImportGPX import = new ImportGPX();
        Form dialog;

        /// <summary>
        /// The folder callback returns 7; the last test expects both stored waypoints to carry that
        /// id in the database.
        /// </summary>
        public ImportGPXTests()
        {
            import.Init(() => { calls.Add("folder"); return 7; },
                (count, temporary) => calls.Add(Text("count", count, temporary)),
                (item, name) => calls.Add(Text("point " + name, item.lat, item.lon, item.ele, item.time)),
                (lat, lon) => calls.Add(Text("cross", lat, lon)),
                (lat, lon) => calls.Add(Text("moveto", lat, lon)),
                () => calls.Add("finished"),
                database);
            // The dialog is opened without blocking and kept, so each test can fill and click it
            // later.
            dialog = UI.Run(() => { import.ManageImportGPX(UI.Hwnd); return UI.Newest(); });
        }

        /// <summary>
        /// Track first, then route, each preceded by its point count. The track has 2 + 0 + 1 = 3
        /// points. A missing height gives NaN and a missing time gives 0. The unnamed route is sent
        /// as "Route 1".
        /// </summary>
        static string[] Sent(bool temporary)
        {
            return new[] {
                "count 3 " + temporary,
                "point Walk 48 17 200.5 1577880000",
                "point Walk 48.1 17.1 NaN 0",
                "point Walk 48.2 17.2 NaN 1577880010",
                "count 2 " + temporary,
                "point Route 1 50 14 NaN 0",
                "point Route 1 50.5 14.5 300 0" };
        }

        [Fact]
        public void ImportPreviewsTracksAndRoutesThenSendsThemAndStoresWaypointsInTheFolder()
        {
            UI.Run(() =>
            {
                UI.Fill("File", Write(Gpx))(dialog);
                UI.Click("Load")(dialog);
                // The entries are labelled with their point counts, and the label shows the two
                // waypoints.
                Assert.Equal(new[] { "Walk (3 points)", "Route 1 (2 points)" }, Items(UI.Find<ListBox>(dialog, "Tracks and routes")));
                Assert.Equal("2", UI.Find<Label>(dialog, "Waypoints").Text);
                UI.Select("Tracks and routes", 1)(dialog);
                // After Load and the selection, the calls hold the temporary preview plus one move
                // to the selected entry.
                Assert.Equal(Sent(true).Length + 1, calls.Count);
                calls.Clear();
                UI.Click("Import")(dialog);
            });
            // Import sends the tracks again as not temporary, then asks for the folder, then
            // finishes and hides the dialog.
            var expected = new List<string>(Sent(false)) { "folder", "finished" };
            Assert.Equal(expected, calls);
            Assert.False(dialog.Visible);

            calls.Clear();
            // Both waypoints lie inside the box, and a cross is drawn for each; the calls are
            // sorted because the query order is not fixed.
            Assert.Equal(0, import.ShowPOIs(51, 18, 48, 13));
            calls.Sort();
            Assert.Equal(new[] { "cross 49.1 16.1", "cross 49.2 16.2" }, calls);
            var ids = new List<long>();
            // A query over the whole world returns the stored waypoints, each with the folder id
            // 7.
            database.ItersectionQuery(-90, -180, 90, 180, (lat, lon, id) => ids.Add(id));
            Assert.Equal(new long[] { 7, 7 }, ids);
        }

        static List<string> Items(ListBox list)
        {
            var items = new List<string>();
            foreach (object item in list.Items)
            {
                items.Add(item.ToString());
            }
            return items;
        }

        [Fact]
        public void PreviewIsSentOnLoadAndSelectingAnEntryMovesToItsFirstPoint()
        {
            string file = Write(Gpx);
            UI.Run(() =>
            {
                UI.Fill("File", file)(dialog);
                UI.Click("Load")(dialog);
                // The loaded file is closed again: it can be written at once.
                File.WriteAllText(file, Gpx);
                UI.Select("Tracks and routes", 1)(dialog);
                dialog.Close();
            });
            // Closing without Import still calls finished; selecting the route moves to its first
            // point, 50 14.
            var expected = new List<string>(Sent(true)) { "moveto 50 14", "finished" };
            Assert.Equal(expected, calls);
        }

        [Fact]
        public void AFileThatIsNotGpxShowsAMessageAndSendsNothing()
        {
            UI.Run(() => UI.Fill("File", Write("not xml at all"))(dialog));
            // The click runs inside Drive so that the message it raises can be handled.
            UI.Drive(() => { UI.Click("Load")(dialog); return 0; }, UI.Message);
            // A waypoint without lat is expected to be refused just as a file that is not XML is.
            UI.Run(() => UI.Fill("File", Write("<gpx><wpt lon='1'/></gpx>"))(dialog));
            UI.Drive(() => { UI.Click("Load")(dialog); return 0; }, UI.Message);
            Assert.Empty(calls);
            UI.Run(() => dialog.Close());
            Assert.Equal(new[] { "finished" }, calls);
        }

        [Fact]
        public void ReaderKeepsDocumentOrderSkipsUnknownElementsWholeAndReadsTimesAsUtc()
        {
            var reader = new GPXReader(Write(Gpx));
            reader.Load();
            Assert.Equal(2, reader.Waypoints.Count);
            Assert.True(reader.Waypoints[0].hasSetAttribute(WaypointAttributes.Name));
            Assert.False(reader.Waypoints[1].hasSetAttribute(WaypointAttributes.Name));
            // Reading a name that was never set throws instead of giving an empty value.
            Assert.Throws<Exception>(() => reader.Waypoints[1].Name);

            Track track = reader.Tracks[0];
            // Two points in the first segment, none in the empty one, one in the last; the
            // extension points and the segment inside extensions add nothing.
            Assert.Equal(new[] { 2, 0, 1 }, track.Segments.ConvertAll(segment => segment.Waypoints.Count).ToArray());
            Waypoint last = track.Segments[2].Waypoints[0];
            Assert.Equal(new DateTime(2020, 1, 1, 12, 0, 10, DateTimeKind.Utc), last.Time);
            Assert.Equal(DateTimeKind.Utc, last.Time.Kind);
            // The reader leaves the route name unset; "Route 1" in the import test comes from the
            // dialog.
            Assert.False(reader.Routes[0].hasSetAttribute(TrackAttributes.Name));
            // The first link of a waypoint, a route, a track and a track point, each read from its
            // own element.
            Assert.Equal(new[] { "https://a.example/", "https://r.example/", "https://t.example/", "https://p.example/" },
                new[] { reader.Waypoints[0].Links[0], reader.Routes[0].Links[0], track.Links[0], track.Segments[0].Waypoints[0].Links[0] });
        }

        [Fact]
        public void WriterWritesLinksAndZeroValuesSoThatTheReaderReadsThemBack()
        {
            // Writing "" only creates an empty file whose path the writer then fills.
            string file = Write("");
            var point = new Waypoint { Lat = 49, Lon = 16, Ele = 0, HDOP = 0, AgeOfDGPSData = 0, Links = new List<string> { "https://a.example/" } };
            new GPXWriter(file) { Waypoints = new List<Waypoint> { point } }.Save();
            var reader = new GPXReader(file);
            reader.Load();
            Waypoint read = reader.Waypoints[0];
            // Zero height, HDOP and DGPS age must be written and read back as 0.0, not dropped as
            // unset.
            Assert.Equal(new object[] { 0.0, 0.0, 0.0, "https://a.example/" },
                new object[] { read.Ele, read.HDOP, read.AgeOfDGPSData, read.Links[0] });
        }
    }
}
