using System;

namespace AltitudeProfile
{
    /// <summary>
    /// One point of the profile as ProfileChart keeps it. height[0] is the main height and the
    /// slots after it the additional altitudes; the distances and times from the start are filled
    /// in by ProfileChart.
    /// </summary>
    public class InternalTrackItem
    {
        public GeoCoord coord;
        public double[] height;
        public long date;
        public double distance_to_prev;
        public double distance_from_start;
        public long time_from_start;

        /// <summary>
        /// additional_altitudes is null when the point has none; otherwise its slot 0 is left for
        /// the main height and the array is taken over.
        /// </summary>
        public InternalTrackItem(TrackItem track, double[] additional_altitudes)
        {
            coord = track.coord;
            height = additional_altitudes ?? new double[1];
            height[0] = track.height;
            date = track.date;
            distance_to_prev = track.distance_to_prev;
        }
    }
}
