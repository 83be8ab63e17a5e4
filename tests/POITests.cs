/*
 * Tests POI on a database that already holds a point at 10, 10 in folder 0: the selected folder is
 * changed, points picked on the map are added to it, one is deleted, the host moves to one, and
 * crosses are drawn for all of them. The ids the database returns are the folders of the points.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DialogStore;
using Xunit;

namespace Tests
{
    public class POITests
    {
        [Fact]
        public void POIsAreAddedFromTheMapToTheSelectedFolderDeletedAndShown()
        {
            var database = new SpatialLibrary.SpatialLibrary();
            database.InsertPoint(10, 10, 0);
            var calls = new List<string>();
            var poi = new POI();
            poi.Init(database, (lat, lon) => calls.Add("cross " + lat.ToString(CultureInfo.InvariantCulture) + " " + lon.ToString(CultureInfo.InvariantCulture)));

            // Cancel drops the 5; the stored folder ids are later only 0 and 3.
            Assert.Equal(1, UI.Drive(() => poi.SelectFolder(UI.Hwnd), UI.Fill("Folder", "5"), UI.Click("Cancel")));
            // "x" is refused; 3 becomes the folder for new POIs.
            Assert.Equal(0, UI.Drive(() => poi.SelectFolder(UI.Hwnd),
                UI.Fill("Folder", "x"), UI.Click("OK"), UI.Message, UI.Fill("Folder", "3"), UI.Click("OK")));

            // Each Add calls the pick callback, which takes the next coordinate from this queue.
            var picked = new Queue<double[]>(new[] { new[] { 49.5, 16.5 }, new[] { 50.5, 14.5 } });
            Assert.Equal(0, UI.Drive(() => poi.ManagePOIs(UI.Hwnd, (out double lat, out double lon) =>
                {
                    double[] next = picked.Dequeue();
                    lat = next[0];
                    lon = next[1];
                }, (lat, lon) => calls.Add("moveto " + lat.ToString(CultureInfo.InvariantCulture))),
                UI.Click("Add"), UI.Click("Add"), UI.Select("POIs", 0), UI.Click("Delete"),
                UI.Select("POIs", 0), UI.Click("Go to"), UI.Click("OK")));
            Assert.Equal(new[] { "moveto 50.5" }, calls);

            calls.Clear();
            // Sorted because the crosses come in query order.
            poi.ShowPOIs(-90, -180, 90, 180);
            calls.Sort();
            Assert.Equal(new[] { "cross 10 10", "cross 50.5 14.5" }, calls);
            var folders = new List<long>();
            database.ItersectionQuery(-90, -180, 90, 180, (lat, lon, id) => folders.Add(id));
            folders.Sort();
            Assert.Equal(new long[] { 0, 3 }, folders);
        }
    }
}
