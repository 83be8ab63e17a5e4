/*
 * Reads one segment element from a shared XmlReader into an ordered list of Waypoint objects, one
 * per trkpt child, and skips any other child. The reader must start on the segment's start tag and
 * ends after its end tag.
 */
using System.Collections.Generic;
using System.Xml;

namespace DialogStore{
	class TrackSegment{
		List<Waypoint> waypoints;
		public List<Waypoint> Waypoints{
			get{
				return waypoints;
			}
		}
		
		public TrackSegment(){
			waypoints = new List<Waypoint>();
		}
		XmlReader xml;
		public void ImportFromXML(XmlReader xml){
			this.xml = xml;
			ProcessTrkSegTag();
		}
		void ProcessTrkPtTag(){
			Waypoint wpt = new Waypoint();
			wpt.ImportFromXML(xml);
			waypoints.Add(wpt);
		}
		void ProcessTrkSegTag(){
			// Taken before the attribute loop, since IsEmptyElement is false on an attribute node;
			// an empty segment leaves the list empty.
			bool empty = xml.IsEmptyElement;
			while(xml.MoveToNextAttribute()){
				string attrName = xml.Name;
				switch(attrName){

				}
			}
			if(empty){
				xml.Read();
				return;
			}

			xml.Read();
			while (!xml.EOF) {
				switch (xml.NodeType) {
					case XmlNodeType.Element:
						switch (xml.Name) {
						case "trkpt":
							// The Waypoint consumes the trkpt through its end tag, so no Read
							// follows here.
							ProcessTrkPtTag();
							break;
						default:{
							xml.Skip();
							continue;
						}
						}
					break;
					case XmlNodeType.EndElement: {
						xml.ReadEndElement();
						return;
					}
					default:{
						xml.Read();
					break;
					}
				}
			}
		}
	}
}
