/*
 * Tests an in-memory spatial point index through its insert, delete, rectangle and
 * nearest-neighbour calls, with the results gathered by callbacks. xUnit builds a fresh instance
 * for each test, so every test starts from the same four points that the constructor adds.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Tests
{
    public class SpatialLibraryTests
    {
        SpatialLibrary.SpatialLibrary index = new SpatialLibrary.SpatialLibrary();

        public SpatialLibraryTests()
        {
            // Every insert is expected to return 0. Points 1 to 4 are the only data any test sees.
            Assert.Equal(0, index.InsertPoint(49.2, 16.6, 1));
            Assert.Equal(0, index.InsertPoint(50.1, 14.4, 2));
            Assert.Equal(0, index.InsertPoint(48.1, 17.1, 3));
            Assert.Equal(0, index.InsertPoint(49.5, 16.0, 4));
        }

        List<string> Rectangle(double lat1, double lon1, double lat2, double lon2)
        {
            var found = new List<string>();
            // The returned count must equal the number of callbacks. Sorting makes the comparison
            // independent of the order in which the index visits points.
            int count = index.ItersectionQuery(lat1, lon1, lat2, lon2, (lat, lon, id) => found.Add(lat + " " + lon + " " + id));
            Assert.Equal(found.Count, count);
            found.Sort();
            return found;
        }

        List<long> Nearest(double lat, double lon, int count)
        {
            var found = new List<long>();
            // Only four points exist, so a request for more than four must return four.
            Assert.Equal(Math.Min(count, 4), index.NearestNeighbourQuery(lat, lon, count, (x, y, id) => found.Add(id)));
            return found;
        }

        [Fact]
        public void PointsAreInsertedFoundAndDeleted()
        {
            // Point 3, at latitude 48.1, lies below the rectangle and the other three lie inside
            // it. The double 16.0 prints as "16".
            Assert.Equal(new[] { "49.2 16.6 1", "49.5 16 4", "50.1 14.4 2" }, Rectangle(49, 14, 51, 17));
            Assert.Equal(new long[] { 3, 1 }, Nearest(48.0, 17.0, 2));
            Assert.Equal(0, index.DeletePoint(49.2, 16.6, 1));
            Assert.Equal(new[] { "49.5 16 4", "50.1 14.4 2" }, Rectangle(49, 14, 51, 17));
            index.Dispose();
        }

        [Fact]
        public void RectangleCornersMayComeInAnyOrder()
        {
            var expected = Rectangle(49, 14, 51, 17);
            Assert.Equal(expected, Rectangle(51, 17, 49, 14));
            Assert.Equal(expected, Rectangle(49, 17, 51, 14));
            Assert.Equal(expected, Rectangle(51, 14, 49, 17));
        }

        [Fact]
        public void NearestComeNearestFirstAndNoMoreThanAsked()
        {
            Assert.Equal(new long[] { 4, 1, 2, 3 }, Nearest(49.6, 15.9, 10));
            Assert.Equal(new long[] { 2 }, Nearest(50, 14, 1));
        }
    }
}
