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
            int result = UI.Drive(() => move.ShowDialog(UI.Hwnd),
                UI.Fill("Latitude", "49.5"), UI.Fill("Longitude", "abc"), UI.Click("OK"), UI.Message,
                UI.Fill("Longitude", "16.25"), UI.Click("OK"));
            Assert.Equal(0, result);
            Assert.Equal(new[] { "49.5 16.25" }, moves);
        }
    }
}
