/*
 * Drives the DialogStore dialogs through UI steps that fill named boxes and click buttons, then
 * checks the integer each dialog returns and what reached the host callbacks. In these tests 0
 * follows OK and 1 follows Cancel. Each refused input is followed by a UI.Message step before the
 * test goes on. The last test checks HelperFunctions.DateTimeToUnix on a valid date and on dates
 * that do not exist.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DialogStore;
using Xunit;

namespace Tests
{
    public class DialogTests
    {
        [Fact]
        public void MoveToLocationMovesTheHostToTheTypedCoordinate()
        {
            var moves = new List<string>();
            var move = new MoveToLocation();
            move.Init((lat, lon) => moves.Add(lat + " " + lon));
            // Longitude "abc" is refused, so only the second OK, with 16.25, reaches the host: one
            // move, "49.5 16.25".
            int result = UI.Drive(() => move.ShowDialog(UI.Hwnd),
                UI.Fill("Latitude", "49.5"), UI.Fill("Longitude", "abc"), UI.Click("OK"), UI.Message,
                UI.Fill("Longitude", "16.25"), UI.Click("OK"));
            Assert.Equal(0, result);
            Assert.Equal(new[] { "49.5 16.25" }, moves);
        }

        [Fact]
        public void MoveToLocationRefusesAnEmptyBoxAndCancelMovesNothing()
        {
            var moves = new List<string>();
            var move = new MoveToLocation();
            move.Init((lat, lon) => moves.Add(lat + " " + lon));
            // Latitude is left empty, so OK is refused; Cancel then returns 1 and no move is
            // recorded.
            Assert.Equal(1, UI.Drive(() => move.ShowDialog(UI.Hwnd),
                UI.Fill("Longitude", "16"), UI.Click("OK"), UI.Message, UI.Click("Cancel")));
            Assert.Empty(moves);
        }

        [Fact]
        public void MapViewFoldersReturnsTheThreeFoldersInOrder()
        {
            var results = new List<string>();
            MapViewFoldersResults record = (web, tracks, pois) => results.Add(web + "|" + tracks + "|" + pois);
            // The third argument is true here; clearing the track folder is refused, and the
            // second OK reports only that folder changed, "/w|/tracks|/p".
            Assert.Equal(0, UI.Drive(() => new MapViewFolders().ManageFolders(UI.Hwnd, true, "/w", "/t", "/p", record),
                UI.Fill("Track storage folder", ""), UI.Click("OK"), UI.Message,
                UI.Fill("Track storage folder", "/tracks"), UI.Click("OK")));
            Assert.Equal(new[] { "/w|/tracks|/p" }, results);

            // Cancel returns 1 and adds no result.
            Assert.Equal(1, UI.Drive(() => new MapViewFolders().ManageFolders(UI.Hwnd, true, "/w", "/t", "/p", record), UI.Click("Cancel")));
            // With false the form has no Cancel button, and OK still reports the folders, which
            // makes two results in all.
            Assert.Equal(0, UI.Drive(() => new MapViewFolders().ManageFolders(UI.Hwnd, false, "/w", "/t", "/p", record),
                form => Assert.Null(form.CancelButton), UI.Click("OK")));
            Assert.Equal(2, results.Count);
        }

        [Fact]
        public void ProjectionSettingsReportOnlyTheChangedOnesAndKeepThem()
        {
            var changes = new List<string>();
            var settings = new MapProjectionSettings();
            settings.Init((name, value) => changes.Add(name + "=" + value));
            // Both settings are inserted before the dialog opens; the dialog finds each of their
            // text boxes by the setting name.
            settings.InsertProjectionSetting("zone", "33");
            settings.InsertProjectionSetting("datum", "WGS84");
            // Cancel discards the typed "1", so nothing is reported.
            Assert.Equal(1, UI.Drive(() => settings.ShowMapProjectionSettingsDialog(UI.Hwnd), UI.Fill("zone", "1"), UI.Click("Cancel")));
            // Only zone changes, so only "zone=34" is reported; datum is left out.
            Assert.Equal(0, UI.Drive(() => settings.ShowMapProjectionSettingsDialog(UI.Hwnd), UI.Fill("zone", "34"), UI.Click("OK")));
            // On the third opening the box shows the kept 34, and OK without a change adds no
            // further report.
            Assert.Equal(0, UI.Drive(() => settings.ShowMapProjectionSettingsDialog(UI.Hwnd),
                form => Assert.Equal("34", UI.Find<TextBox>(form, "zone").Text), UI.Click("OK")));
            Assert.Equal(new[] { "zone=34" }, changes);
        }

        [Fact]
        public void NearestTrackSelectionReportsACancelButNotItsDestruction()
        {
            int cancels = 0;
            var selection = new NearestTrackSelection();
            selection.Init(() => cancels++);
            // ShowDialog returns while the dialog stays open, so the form is taken as the newest
            // one and clicked afterwards.
            Form dialog = UI.Run(() => { selection.ShowDialog(UI.Hwnd); return UI.Newest(); });
            UI.Run(() => UI.Click("Cancel")(dialog));
            Assert.Equal(1, cancels);
            Assert.False(dialog.Visible);

            dialog = UI.Run(() => { selection.ShowDialog(UI.Hwnd); return UI.Newest(); });
            // DestroyDialog returns 0 and hides the form without calling the cancel callback, so
            // the count stays at 1.
            Assert.Equal(0, UI.Run(() => selection.DestroyDialog()));
            Assert.False(dialog.Visible);
            Assert.Equal(1, cancels);
        }

        [Fact]
        public void DateTimeToUnixCountsUtcSecondsAndRefusesADateThatDoesNotExist()
        {
            long time;
            var helper = new HelperFunctions();
            // 2020-01-01 00:00 UTC is 1577836800, plus 12 hours (43200 s) gives 1577880000.
            Assert.Equal(0, helper.DateTimeToUnix(2020, 1, 1, 12, 0, 0, out time));
            Assert.Equal(1577880000, time);
            // February 30 does not exist: the call returns 1 and sets the time to 0.
            Assert.Equal(1, helper.DateTimeToUnix(2021, 2, 30, 0, 0, 0, out time));
            Assert.Equal(0, time);
            Assert.Equal(1, helper.DateTimeToUnix(2021, 13, 1, 0, 0, 0, out time));
        }
    }
}
