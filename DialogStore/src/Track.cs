/*
 * Holds one GPS track read from a GPX trk element: its optional descriptive fields and its ordered
 * segments. ImportFromXML stores the caller's reader and parses from the trk start tag. It hands
 * each trkseg to TrackSegment on the same reader and returns with the reader on the node after the
 * trk end tag. Each optional field has a flag bit in has_attributes; a setter records the bit and
 * a getter throws while it is unset, so callers check hasSetAttribute first.
 */
using System.Collections.Generic;
using System.Xml;

namespace DialogStore
{
    class Track
    {
        /// <summary>
        /// Bit set of the optional fields assigned so far; the constructor starts it at None.
        /// </summary>
        private TrackAttributes has_attributes;

        //  required attributes
        private List<TrackSegment> segments;

        //  optional attributes
        private string name;
        private string cmt;
        private string desc;
        private string src;
        private List<string> links;
        private int number;
        private string type;

        /// <summary>
        /// The caller's reader, shared with the GPX reader and the segments; this class moves it
        /// forward but never closes it.
        /// </summary>
        XmlReader xml;

        public List<TrackSegment> Segments
        {
            get
            {
                return segments;
            }
        }

        /// <summary>
        /// TrackSegment reads the segment from its start tag and leaves the reader past it, so the
        /// caller continues without reading.
        /// </summary>
        private void ProcessTrkSegTag()
        {
            TrackSegment segment = new TrackSegment();
            segment.ImportFromXML(xml);
            segments.Add(segment);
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
        //      name                [string]
        //      cmt                 [string]
        //      desc                [string]
        //      src                 [string]
        //      link                [string]
        //      number              [int]
        //      type                [string]
        //      Segments            [TrackSegment]
        private void ProcessTrkTag()
        {
            // Read before moving to the attributes, because on an attribute node IsEmptyElement no
            // longer describes the element.
            bool isEmpty = xml.IsEmptyElement;

            // No trk attribute is used; the loop only steps over them and leaves the reader on the
            // last attribute.
            while (xml.MoveToNextAttribute())
            {
                switch (xml.Name)
                {
                    default:
                        break;
                }
            }

            // A self-closing element has no content or end tag; the reader steps past it, as the
            // caller goes on from the next node without reading.
            if (isEmpty)
            {
                xml.Read();
                return;
            }

            // From the element or its last attribute, Read moves to the first child node.
            xml.Read();

            // Each case must leave the reader on the next unread node. The ReadString cases stop
            // on the child's end tag, so the Read after the switch steps past it, while the
            // continue cases already stand after their element.
            while (!xml.EOF)
            {
                switch (xml.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (xml.Name)
                        {
                            case "name":
                                Name = xml.ReadString();
                                break;
                            case "cmt":
                                Cmt = xml.ReadString();
                                break;
                            case "desc":
                                Desc = xml.ReadString();
                                break;
                            case "src":
                                Src = xml.ReadString();
                                break;
                            case "link":
                                // Each link element adds its href; assigning the list back only
                                // sets the Links flag so the getter stops throwing. Skip passes
                                // its text and type children.
                                links.Add(xml.GetAttribute("href"));
                                Links = links;
                                xml.Skip();
                                continue;
                            case "number":
                                // For example, a number element holding 3 sets Number to 3 and its
                                // flag, but int.Parse throws on text that is not a whole number,
                                // such as an empty element, and the exception leaves
                                // ImportFromXML.
                                Number = int.Parse(xml.ReadString());
                                break;
                            case "type":
                                Type = xml.ReadString();
                                break;
                            case "trkseg":
                                ProcessTrkSegTag();
                                continue;
                            // Unknown children, such as extensions, are skipped together with
                            // their contents.
                            default:
                                xml.Skip();
                                continue;
                        }
                        xml.Read();
                        break;
                    // This is the trk end tag; ReadEndElement consumes it so the caller starts on
                    // the following node.
                    case XmlNodeType.EndElement:
                        xml.ReadEndElement();
                        return;
                    // Whitespace, comments and other non-element nodes are stepped over.
                    default:
                        xml.Read();
                        break;
                }
            }

        }

        /// <summary>
        /// segments and links always start non-null, but the Links flag stays unset, so the Links
        /// getter throws until a link element is read or Links is assigned.
        /// </summary>
        public Track()
        {
            has_attributes = TrackAttributes.None;
            segments = new List<TrackSegment>(); // required
            links = new List<string>();
        }

        public void ImportFromXML(XmlReader xml)
        {
            this.xml = xml;
            ProcessTrkTag();
        }

        //  [OPTIONAL] Trk Attributes
        public string Type
        {
            get
            {
                if (hasSetAttribute(TrackAttributes.Type))
                    return type;
                else
                    throw new System.Exception("Attribute is not set");
            }
            set
            {
                type = value;
                // Setting marks the field present even when the value is null.
                has_attributes |= TrackAttributes.Type;
            }
        }

        public int Number
        {
            get
            {
                if (hasSetAttribute(TrackAttributes.Number))
                    return number;
                else
                    throw new System.Exception("Attribute is not set");
            }
            set
            {
                number = value;
                has_attributes |= TrackAttributes.Number;
            }
        }

        public List<string> Links
        {
            get
            {
                if (hasSetAttribute(TrackAttributes.Links))
                    return links;
                else
                    throw new System.Exception("Attribute is not set");
            }
            set
            {
                links = value;
                has_attributes |= TrackAttributes.Links;
            }
        }

        public string Src
        {
            get
            {
                if (hasSetAttribute(TrackAttributes.Src))
                    return src;
                else
                    throw new System.Exception("Attribute is not set");
            }
            set
            {
                src = value;
                has_attributes |= TrackAttributes.Src;
            }
        }

        public string Desc
        {
            get
            {
                if (hasSetAttribute(TrackAttributes.Desc))
                    return desc;
                else
                    throw new System.Exception("Attribute is not set");
            }
            set
            {
                desc = value;
                has_attributes |= TrackAttributes.Desc;
            }
        }

        public string Cmt
        {
            get
            {
                if (hasSetAttribute(TrackAttributes.Cmt))
                    return cmt;
                else
                    throw new System.Exception("Attribute is not set");
            }
            set
            {
                cmt = value;
                has_attributes |= TrackAttributes.Cmt;
            }
        }

        public string Name
        {
            get
            {
                if (hasSetAttribute(TrackAttributes.Name))
                    return name;
                else
                    throw new System.Exception("Attribute is not set");
            }
            set
            {
                name = value;
                has_attributes |= TrackAttributes.Name;
            }
        }

        /// <summary>
        /// True only when every bit of attribute is also set in has_attributes, so an argument
        /// combining several flags needs all of them.
        /// </summary>
        public bool hasSetAttribute(TrackAttributes attribute)
        {
            return ((has_attributes & attribute) == attribute);
        }
    }
}
