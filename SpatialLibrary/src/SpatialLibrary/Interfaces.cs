/*
 * Declares a callback type that takes a latitude, longitude and Int64 id, and an interface whose
 * two query methods take that callback, alongside point insertion and deletion.
 */
using System;

namespace SpatialLibrary
{
    public delegate void FoundItemDelegate(double lat, double lon, Int64 id);

    public interface ISpatialLibrary
    {
        int     ItersectionQuery(double lat1, double lon1, double lat2, double lon2, FoundItemDelegate ffun);
        int     NearestNeighbourQuery(double lat, double lon, int count, FoundItemDelegate ffun);
        int     InsertPoint(double lat, double lon, Int64 id);
        int     DeletePoint(double lat, double lon, Int64 id);
    }   
}
