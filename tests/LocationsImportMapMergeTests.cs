/*
 * Tests three dialogs: MapsLocations, which loads map locations from a tab-separated file, edits
 * them and writes them back on OK; ImportMap, which runs five host steps in a fixed order through
 * a work folder; and MergeTracks, which collects selected track ids and passes them to a results
 * callback. Each ImportMap built by Importer records its steps in the shared steps list, and the
 * step whose index equals failing_step returns 5.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using DialogStore;
using Xunit;

namespace Tests
{
    public class LocationsImportMapMergeTests
    {
        /// <summary>
        /// Reads every item back with GetItem, asserting that each read returns 0, and formats it
        /// as local|server|path|name.
        /// </summary>
        static List<string> Items(MapsLocations locations)
        {
            var items = new List<string>();
            for (int i = 0; i < locations.getItemCount(); i++)
            {
                int local;
                string server, path, name;
                Assert.Equal(0, locations.GetItem(i, out local, out server, out path, out name));
                items.Add(local + "|" + server + "|" + path + "|" + name);
            }
            return items;
        }

        [Fact]
        public void LocationsAreLoadedManagedAndWrittenBackTheSame()
        {
            string file = Path.GetTempFileName();
            // One line per location: local flag, server, path and name; the second location has an
            // empty server.
            File.WriteAllText(file, "0\thttp://tiles\t/maps/a\tAlps\n1\t\t/data/b\tBrno\n");
            var locations = new MapsLocations();
            Assert.Equal(0, locations.Init(file));
            Assert.Equal(new[] { "0|http://tiles|/maps/a|Alps", "1||/data/b|Brno" }, Items(locations));

            // Remove followed by Cancel leaves both locations.
            Assert.Equal(1, UI.Drive(() => locations.ManageLocations(UI.Hwnd), UI.Select("Locations", 0), UI.Click("Remove"), UI.Click("Cancel")));
            Assert.Equal(2, locations.getItemCount());

            // Selecting entry 1 fills the boxes; an empty name is refused on Add; Add with a
            // server and a new name copies the rest; then Alps is removed.
            Assert.Equal(0, UI.Drive(() => locations.ManageLocations(UI.Hwnd),
                UI.Select("Locations", 1),
                form => Assert.Equal(new[] { "True", "", "/data/b", "Brno" }, new[] { UI.Find<System.Windows.Forms.CheckBox>(form, "Local").Checked.ToString(),
                    UI.Find<System.Windows.Forms.TextBox>(form, "Server").Text, UI.Find<System.Windows.Forms.TextBox>(form, "Path").Text, UI.Find<System.Windows.Forms.TextBox>(form, "Name").Text }),
                UI.Fill("Name", ""), UI.Click("Add"), UI.Message,
                UI.Fill("Server", "srv"), UI.Fill("Name", "Copy"), UI.Click("Add"),
                UI.Select("Locations", 0), UI.Click("Remove"), UI.Click("OK")));
            var expected = new[] { "1||/data/b|Brno", "1|srv|/data/b|Copy" };
            Assert.Equal(expected, Items(locations));

            // A fresh instance reads the same two items, so OK wrote the file back; reading a
            // missing file gives no items.
            var again = new MapsLocations();
            again.Init(file);
            Assert.Equal(expected, Items(again));
            again.Init(file + ".missing");
            Assert.Equal(0, again.getItemCount());
        }

        List<string> steps = new List<string>();
        /// <summary>
        /// Index, from 0, of the step whose callback returns 5; -1 lets every step succeed.
        /// </summary>
        int failing_step = -1;

        ImportMap Importer()
        {
            var import = new ImportMap();
            // Records the step and returns 5 only when it is call number failing_step; with 1 the
            // mipmap step fails.
            Func<string, int> step = what => { steps.Add(what); return steps.Count - 1 == failing_step ? 5 : 0; };
            import.Init((source, destination, width, height) => step("chopper " + source + " " + destination + " " + width + "x" + height),
                (source, width, height) => step("mipmap " + source + " " + width + "x" + height),
                (source, destination, first, other) => step("compression " + source + " " + destination + " " + first + " " + other),
                (source, destination, width, height, first, other, type) => step("packaging " + source + " " + destination + " " + width + "x" + height + " " + first + " " + other + " " + type),
                (chopped, compressed, parent) => step("cleaning " + chopped + " " + compressed + " " + parent),
                "/tmp/work");
            return import;
        }

        [Fact]
        public void ImportMapRunsTheFiveStepsInOrder()
        {
            // The first Import has no destination folder and is refused. The tile height 256, the
            // formats png and jpg, and the chopped and compressed folders under the work folder
            // are not typed here.
            Assert.Equal(0, UI.Drive(() => Importer().ShowImportMapDialog(UI.Hwnd),
                UI.Fill("Source image", "/img/map.png"), UI.Click("Import"), UI.Message,
                UI.Fill("Destination folder", "/out"), UI.Fill("Tile width", "128"), UI.Fill("Packaging type", "2"), UI.Click("Import")));
            Assert.Equal(new[] {
                "chopper /img/map.png /tmp/work/chopped 128x256",
                "mipmap /tmp/work/chopped 128x256",
                "compression /tmp/work/chopped /tmp/work/compressed png jpg",
                "packaging /tmp/work/compressed /out 128x256 png jpg 2",
                "cleaning /tmp/work/chopped /tmp/work/compressed /tmp/work" }, steps);
        }

        [Fact]
        public void AFailingStepStopsTheRestAndItsValueComesBack()
        {
            failing_step = 1;
            // The mipmap step fails: the steps stop after two, a message follows, and its 5 is
            // returned.
            Assert.Equal(5, UI.Drive(() => Importer().ShowImportMapDialog(UI.Hwnd),
                UI.Fill("Source image", "/img/map.png"), UI.Fill("Destination folder", "/out"), UI.Click("Import"), UI.Message));
            Assert.Equal(2, steps.Count);
            // Cancel returns 1 and runs no step.
            Assert.Equal(1, UI.Drive(() => Importer().ShowImportMapDialog(UI.Hwnd), UI.Click("Cancel")));
            Assert.Equal(2, steps.Count);
        }

        [Fact]
        public unsafe void MergeTracksListsEachSelectedTrackOnceAndNeedsTwo()
        {
            // The selection callback gives 4, then -1, then 4 again, then 9.
            var selected = new Queue<int>(new[] { 4, -1, 4, 9 });
            var merged = new List<string>();
            var merge = new MergeTracks();
            ShowMergedResults show = (ids, count) => merged.Add(string.Join(" ", ids) + " / " + count);
            merge.Init(() => selected.Dequeue(), show);
            // One track cannot be merged, -1 is refused, and the second 4 adds no entry, so the
            // list holds 4 and 9.
            Assert.Equal(0, UI.Drive(() => merge.ShowDialog(UI.Hwnd),
                UI.Click("Add"), UI.Click("OK"), UI.Message, UI.Click("Add"), UI.Message, UI.Click("Add"), UI.Click("Add"),
                form => Assert.Equal(2, UI.Find<System.Windows.Forms.ListBox>(form, "Tracks to merge").Items.Count), UI.Click("OK")));
            Assert.Equal(new[] { "4 9 / 2" }, merged);
            // Cancel returns 1 and calls nothing, and the queue is already empty by then.
            Assert.Equal(1, UI.Drive(() => merge.ShowDialog(UI.Hwnd), UI.Click("Cancel")));

            // Called from native code, the results callback gets as many ids as the count says.
            int[] three = { 4, 9, 11 };
            // fixed pins the array, so its address stays valid while the native call reads it.
            fixed (int* first = three)
                ((delegate* unmanaged[Cdecl]<int*, int, void>)Marshal.GetFunctionPointerForDelegate(show))(first, 3);
            Assert.Equal("4 9 11 / 3", merged[1]);
        }
    }
}
