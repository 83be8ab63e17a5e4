/*
 * Writes waypoints, routes and tracks to a GPX 1.1 file. Callers assign the lists through the
 * set-only properties and then call Save. Save opens the file, writes the root and a metadata
 * block, then every waypoint, route and track, in that order. The write helpers all share the xml
 * field, which holds an open writer only while Save runs, so they work only when called from
 * inside Save. WriteWaypoint writes just the inside of a point, so each caller opens and closes
 * the wpt, rtept or trkpt element around it.
 */
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

namespace DialogStore
{
    class GPXWriter
    {
        /// <summary>
        /// Target path: Save creates or overwrites this file and also writes the path as the
        /// metadata name.
        /// </summary>
        private string filename;

        /// <summary>
        /// Assigned and disposed inside Save, and null before the first Save.
        /// </summary>
        XmlWriter xml;

        private List<Waypoint> waypoints;
        private List<Route> routes;
        private List<Track> tracks;

        /// <summary>
        /// Assigning replaces the list that Save writes; there are no getters, and a null list
        /// makes Save throw when it reaches that list's loop.
        /// </summary>
        public List<Waypoint> Waypoints
        {
            set
            {
                waypoints = value;
            }
        }
        public List<Route> Routes
        {
            set
            {
                routes = value;
            }
        }
        public List<Track> Tracks
        {
            set
            {
                tracks = value;
            }
        }

        /// <summary>
        /// Each list starts empty, so any list that is never assigned writes nothing.
        /// </summary>
        public GPXWriter(string filename)
        {
            waypoints = new List<Waypoint>();
            routes = new List<Route>();
            tracks = new List<Track>();

            this.filename = filename;
        }

        /// <summary>
        /// Attributes are written first because XML attributes must come before any child element,
        /// so the caller must have just started the point element. Each optional child is written
        /// only when its flag is set on the point, always in this fixed order.
        /// </summary>
        public void WriteWaypoint(
            Waypoint point
            )
        {
            // The "0.#" pattern drops trailing zeros and keeps up to eight decimals, e.g. 49.5
            // writes "49.5"; the units digit is forced, so a value of 0 writes "0".
            xml.WriteAttributeString("lat", 
                point.Lat.ToString("0.########", CultureInfo.InvariantCulture));
            xml.WriteAttributeString("lon", 
                point.Lon.ToString("0.########", CultureInfo.InvariantCulture));

            // The 0.# pattern rounds to one decimal, e.g. 123.46 writes 123.5 and 100.0 writes
            // 100.
            if (point.hasSetAttribute(WaypointAttributes.Ele))
                xml.WriteElementString("ele", 
                    point.Ele.ToString("0.#", CultureInfo.InvariantCulture));

            // The s pattern writes a sortable date and time to the second, with no time zone
            // suffix.
            if (point.hasSetAttribute(WaypointAttributes.Time))
                xml.WriteElementString("time", point.Time.ToString("s"));

            if (point.hasSetAttribute(WaypointAttributes.GeoidHeight))
                xml.WriteElementString("geoidheight", 
                    point.GeoidHeight.ToString("0.#", CultureInfo.InvariantCulture));

            if (point.hasSetAttribute(WaypointAttributes.Name))
                xml.WriteElementString("name", point.Name);

            if (point.hasSetAttribute(WaypointAttributes.Cmt))
                xml.WriteElementString("cmt", point.Cmt);

            if (point.hasSetAttribute(WaypointAttributes.Desc))
                xml.WriteElementString("desc", point.Desc);

            if (point.hasSetAttribute(WaypointAttributes.Src))
                xml.WriteElementString("src", point.Src);

            // Each link becomes its own element with the address in href, matching how the reader
            // collects them one per element.
            if (point.hasSetAttribute(WaypointAttributes.Links))
                foreach (string link in point.Links)
                {
                    xml.WriteStartElement("link");
                    xml.WriteAttributeString("href", link);
                    xml.WriteEndElement();
                }

            if (point.hasSetAttribute(WaypointAttributes.Sym))
                xml.WriteElementString("sym", point.Sym);

            if (point.hasSetAttribute(WaypointAttributes.Type))
                xml.WriteElementString("type", point.Type);

            if (point.hasSetAttribute(WaypointAttributes.Fix))
                xml.WriteElementString("fix", point.Fix);

            if (point.hasSetAttribute(WaypointAttributes.Sat))
                xml.WriteElementString("sat", point.Sat.ToString());

            if (point.hasSetAttribute(WaypointAttributes.HDOP))
                xml.WriteElementString("hdop", 
                    point.HDOP.ToString("0.#", CultureInfo.InvariantCulture));

            if (point.hasSetAttribute(WaypointAttributes.VDOP))
                xml.WriteElementString("vdop", 
                    point.VDOP.ToString("0.#", CultureInfo.InvariantCulture));

            if (point.hasSetAttribute(WaypointAttributes.PDOP))
                xml.WriteElementString("pdop", 
                    point.PDOP.ToString("0.#", CultureInfo.InvariantCulture));

            // The "0" pattern rounds to whole units, e.g. 3.6 writes "4" and 0 writes "0".
            if (point.hasSetAttribute(WaypointAttributes.AgeOfDGPSData))
                xml.WriteElementString("ageofdgpsdata", 
                    point.AgeOfDGPSData.ToString("0", CultureInfo.InvariantCulture));

            if (point.hasSetAttribute(WaypointAttributes.DGPSID))
                xml.WriteElementString("dgpsid", point.DGPSID.ToString());
        }

        /// <summary>
        /// Only the route's points are written, each as an rtept holding the full waypoint; a route
        /// with no points writes an empty rte.
        /// </summary>
        public void WriteRoute(
            Route route
            )
        {
            xml.WriteStartElement("rte");
            foreach (Waypoint waypoint in route.Waypoints)
            {
                xml.WriteStartElement("rtept");

                WriteWaypoint(waypoint);

                xml.WriteEndElement();
            }
            xml.WriteEndElement();
        }

        /// <summary>
        /// Points keep their list order, and each is written as a trkpt.
        /// </summary>
        public void WriteTrackSegment(
            TrackSegment segment
            )
        {
            xml.WriteStartElement("trkseg");
            foreach (Waypoint waypoint in segment.Waypoints)
            {
                xml.WriteStartElement("trkpt");

                WriteWaypoint(waypoint);

                xml.WriteEndElement();
            }
            xml.WriteEndElement();
        }

        /// <summary>
        /// Segments are written in list order; a track with no segments writes an empty trk.
        /// </summary>
        public void WriteTrack(
            Track track
            )
        {
            xml.WriteStartElement("trk");

            foreach (TrackSegment segment in track.Segments)
            {
                WriteTrackSegment(segment);
            }

            xml.WriteEndElement();
        }

        public void Save()
        {
            // The file is created or overwritten here; output is UTF-8 with a byte order mark. The
            // file is closed when writing ends, also when it throws.
            using (xml = new XmlTextWriter(filename, Encoding.UTF8))
            {
                xml.WriteStartDocument();
                // Everything below nests inside this root element, which is closed at the end of
                // Save.
                xml.WriteStartElement("gpx");

                // These root attributes mark the document as GPX 1.1 and name its schema; they
                // must follow the root start tag and come before any child element.
                xml.WriteAttributeString("xmlns", "http://www.topografix.com/GPX/1/1");
                xml.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                xml.WriteAttributeString("xsi", "schemaLocation", null, "http://www.topografix.com/GPX/1/1 http://www.topografix.com/GPX/1/1/gpx.xsd");
                xml.WriteAttributeString("version", "1.1");
                xml.WriteAttributeString("creator", "Generated by MapView");

                // The metadata block comes first because the GPX schema requires it before wpt,
                // rte and trk.
                xml.WriteStartElement("metadata");

                // The name is the filename exactly as given to the constructor, path included.
                xml.WriteElementString("name", filename);
                xml.WriteElementString("desc", "Exported GPX file from MapView");

                xml.WriteStartElement("copyright");
                xml.WriteAttributeString("author", "Jan Novak");

                xml.WriteElementString("year", "2008");

                xml.WriteEndElement();

                xml.WriteStartElement("link");
                xml.WriteAttributeString("href", "http://www.mapview.example/MapView/");
                xml.WriteEndElement();

                // Local time of the save, formatted to the second without an offset.
                xml.WriteElementString("time", System.DateTime.Now.ToString("s"));

                xml.WriteEndElement();

                // Waypoints, then routes, then tracks, matching the element order of the GPX
                // schema.
                foreach (Waypoint waypoint in waypoints)
                {
                    xml.WriteStartElement("wpt");

                    WriteWaypoint(waypoint);

                    xml.WriteEndElement();
                }

                foreach (Route route in routes)
                {
                    WriteRoute(route);
                }

                foreach (Track track in tracks)
                {
                    WriteTrack(track);
                }

                xml.WriteEndElement();

                // Closing flushes the writer and releases the file.
                xml.Close();
            }
        }
    }
}
