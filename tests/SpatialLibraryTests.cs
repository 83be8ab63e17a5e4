using System;
using System.Collections.Generic;
using Xunit;

namespace Tests
{
    public class SpatialLibraryTests
    {
        [Fact]
        public void InsertQueryDelete()
        {
            using (var index = new SpatialLibrary.SpatialLibrary())
            {
                Assert.Equal(0, index.InsertPoint(49.2, 16.6, 1));
                Assert.Equal(0, index.InsertPoint(50.1, 14.4, 2));
                Assert.Equal(0, index.InsertPoint(48.1, 17.1, 3));
                var found = new List<long>();
                Assert.Equal(2, index.ItersectionQuery(51, 17, 49, 14, (lat, lon, id) => found.Add(id)));
                var near = new List<long>();
                Assert.Equal(2, index.NearestNeighbourQuery(48.0, 17.0, 2, (lat, lon, id) => near.Add(id)));
                Assert.Equal(new long[] { 3, 1 }, near.ToArray());
            }
        }
    }
}
