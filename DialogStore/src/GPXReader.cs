using System.Collections.Generic;
using System.Xml;

namespace DialogStore
{
    /// <summary>
    /// Reads one GPX file into lists of waypoints, routes and tracks; Load must be called before
    /// the lists hold anything.
    /// </summary>
    class GPXReader
    {
        private string filename;

        XmlReader xml;

        private List<Waypoint> waypoints;
        private List<Route> routes;
        private List<Track> tracks;
        /// <summary>
        /// Kept from the root attribute but not exposed by any member here.
        /// </summary>
        private string creator;

//  READERS

        public List<Waypoint> Waypoints
        {
            get
            {
                return waypoints;
            }
        }
        public List<Route> Routes
        {
            get
            {
                return routes;
            }
        }
        public List<Track> Tracks
        {
            get
            {
                return tracks;
            }
        }

//  READING

        // Name : metadata
        //
        //  General Structure :
        // A set of descriptions about the file
        //
        //  Attributes :
        //      not available
        //
        // Properties :
        //      name                [string]
        //      desc                [string]
        //      author              [person]
        //      copyright           [copyright]
        //      link                [link]
        //      time                [dateTime]
        //      keywords            [string]
        //      boundaries          [boundsType]
        //      extensions          [extensionsType]
        private void ProcessMetadataTag()
        {
            // Metadata content is not kept; Skip moves past the whole element, including its end
            // tag.
            xml.Skip();
        }

        // Name : wpt
        //
        //  General Structure :
        // A Waypoint from 0 to infinity in any number
        //
        //  Attributes :
        //      lat                 [required,decimal-double/latitudeType:#.########,-90.0-90.0]
        //      lon                 [required,decimal-double/longitudeType:#.########,-180.0-180.0]
        //
        // Properties :
        //      ele                 [optional,decimal-double:#.#]
        //      time                [optional,DateTime]
        //      magvar              [optional,degreesType]
        //      geoidheight         [optional,decimal-double:#.#]
        //      name                [optional,string]
        //      cmt                 [optional,string]
        //      desc                [optional,string]
        //      src                 [optional,string]
        //      link                [optional,linkType]
        //      sym                 [optional,string]
        //      type                [optional,string]
        //      ftype               [optional,fixType:none-3d]
        //      sat                 [optional,nonNegativeInteger]
        //      hdop                [optional,decimal-double:#.#]
        //      vdop                [optional,decimal-double:#.#]
        //      pdop                [optional,decimal-double:#.#]
        //      ageofgpsdata        [optional,decimal-double:#]
        //      dgpsid              [optional,dgpsStationType:0-1023]
        //      extensions          [optional,extensionsType]
        private void ProcessWptTag()
        {
            // Each call makes a new point, so the list keeps waypoints in file order and keeps
            // duplicates.
            Waypoint point = new Waypoint();
            point.ImportFromXML(xml);
            waypoints.Add(point);
        }

        // Name : rte
        //
        //  General Structure :
        // A Route is an ordered list of waypoints representing a series of turn points (from 0 to infinity)
        //
        //  Attributes :
        //      not available
        //
        // Properties :
        //      name                [optional,string]
        //      cmt                 [optional,string]
        //      desc                [optional,string]
        //      src                 [optional,string]
        //      link                [optional,linkType]
        //      number              [optional,nonNegativeInteger]
        //      type                [optional,string]
        //      extensions          [optional,extensionsType]
        private void ProcessRteTag()
        {
            Route rte = new Route();
            rte.ImportFromXML(xml);
            routes.Add(rte);
        }
        
        // Name : trk
        //
        //  General Structure :
        // A GPS track is an ordered list of points describing a path.
        //
        //  Attributes :
        //      not available
        //
        // Properties :
        //      name                [optional,string]
        //      cmt                 [optional,string]
        //      desc                [optional,string]
        //      src                 [optional,string]
        //      link                [optional,linkType]
        //      number              [optional,nonNegativeInteger]
        //      type                [optional,string]
        //      extensions          [optional,extensionsType]
        //      trkseg              [trkseg]
        private void ProcessTrkTag()
        {
            Track trk = new Track();
            trk.ImportFromXML(xml);
            tracks.Add(trk);
        }

        // Name : gpx_type
        //
        //  General Structure :
        // Root node of an GPX document containing the information that can be stored within a GPS Exchange Format (GPX) file
        //
        //  Attributes :
        //      version             [required,string,"1.1"]
        //      creator             [required,string]
        //
        // Properties :
        //      metadata            [metadataType]
        //      wpt                 [wptType]
        //      rte                 [rteType]
        //      trk                 [trkType]
        //      extensions          [extensionsType]
        private void ProcessGPXTag()
        {
            // Read before the attribute loop, as moving to attributes changes what the reader
            // reports.
            bool isEmpty = xml.IsEmptyElement;

            while (xml.MoveToNextAttribute())
            {
                switch (xml.Name)
                {
                    case "creator":
                        creator = xml.Value;
                        break;
                    default:
                        // Version and any other attributes are ignored, so files of other versions
                        // are read the same way.
                        break; // skip version
                }
            }

            if (isEmpty)
                return;

            xml.Read();

            while (!xml.EOF)
            {
                switch (xml.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (xml.Name)
                        {
                            case "metadata":
                                ProcessMetadataTag();
                                // Each handler leaves the reader on the following node, so
                                // continue avoids an extra Read that would skip a sibling.
                                continue;
                            case "wpt":
                                ProcessWptTag();
                                continue;
                            case "rte":
                                ProcessRteTag();
                                continue;
                            case "trk":
                                ProcessTrkTag();
                                continue;
                            default:
                                // Unknown children such as extensions are skipped whole, including
                                // their nested content.
                                xml.Skip();
                                continue;
                        }
                    // The first end tag at this level belongs to gpx itself, as every child
                    // element is consumed whole.
                    case XmlNodeType.EndElement:
                        xml.ReadEndElement();
                        return;
                    default:
                        xml.Read();
                        break;
                }
            }
        }

        public GPXReader(
            string filename
            )
        {
            waypoints = new List<Waypoint>();
            routes = new List<Route>();
            tracks = new List<Track>();

            this.filename = filename;
        }

        public void Load()
        {
            // Clearing the resolver stops the reader from fetching any external DTD or entity
            // referenced by the file. The reader, and with it the file, is closed when reading
            // ends, also when it throws.
            // Only gpx elements are processed; any other top-level element is skipped with its
            // contents. Several gpx elements would all be appended to the same lists.
            using (xml = new XmlTextReader(filename) { XmlResolver = null })
            while (xml.Read())
            {
                switch (xml.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (xml.Name)
                        {
                            case "gpx":
                                ProcessGPXTag();
                                break;
                            default:
                                // Skip already moves to the next node, so the following Read can
                                // step over one node; at top level that is only the end of the
                                // document.
                                xml.Skip();
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        break;
                }
            }
        }
    }
}
