/*
 * Parses one route element from an XmlReader into a name and other descriptive fields, a list of
 * link hrefs and an ordered list of Waypoint objects. ImportFromXML stores the reader in a field,
 * and ProcessRteTag walks the children, handing each rtept to a new Waypoint that reads the same
 * reader forward. A flag bit is set for each assigned property, and the getters throw for any
 * property whose bit is clear.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DialogStore{
	class Route{
		/// <summary>
		/// Each setter ORs in its flag and no code clears one, so the bits only accumulate.
		/// </summary>
		TrackAttributes has_attributes;
		/// <summary>
		/// True only when every bit of the argument is set, so a combined mask asks for all of
		/// them, and a zero mask is always true.
		/// </summary>
		public bool hasSetAttribute(TrackAttributes attribute){
			return (has_attributes&attribute)==attribute;
		}
		#region Tag Properties
		List<Waypoint> waypoints;
		/// <summary>
		/// Carries no flag and never throws; it starts empty and gains one Waypoint per rtept, in
		/// document order.
		/// </summary>
		public List<Waypoint> Waypoints{
			get{
				return waypoints;
			}
		}
		string name;
		public string Name{
			get{
				if(((has_attributes&TrackAttributes.Name) != TrackAttributes.Name))
					throw new Exception("Attribute is not set");
				return name;
			}
			set{
				name = value;
				has_attributes |= TrackAttributes.Name;
			}		
		}
		string cmt;
		public string Cmt{
			get{
				if(((has_attributes&TrackAttributes.Cmt) != TrackAttributes.Cmt))
					throw new Exception("Attribute is not set");
				return cmt;
			}
			set{
				cmt = value;
				has_attributes |= TrackAttributes.Cmt;
			}		
		}
		string desc;
		public string Desc{
			get{
				if(((has_attributes&TrackAttributes.Desc) != TrackAttributes.Desc))
					throw new Exception("Attribute is not set");
				return desc;
			}
			set{
				desc = value;
				has_attributes |= TrackAttributes.Desc;
			}		
		}
		string src;
		public string Src{
			get{
				if(((has_attributes&TrackAttributes.Src) != TrackAttributes.Src))
					throw new Exception("Attribute is not set");
				return src;
			}
			set{
				src = value;
				has_attributes |= TrackAttributes.Src;
			}		
		}
		/// <summary>
		/// The constructor creates this list but leaves the Links flag clear, so the getter throws
		/// until a link element has been read.
		/// </summary>
		List<String> links;
		public List<String> Links{
			get{
				if(((has_attributes&TrackAttributes.Links) != TrackAttributes.Links))
					throw new Exception("Attribute is not set");
				return links;
			}
			set{
				links = value;
				has_attributes |= TrackAttributes.Links;
			}		
		}
		int number;
		public int Number{
			get{
				if(((has_attributes&TrackAttributes.Number) != TrackAttributes.Number))
					throw new Exception("Attribute is not set");
				return number;
			}
			set{
				number = value;
				has_attributes |= TrackAttributes.Number;
			}		
		}
		string type;
		public string Type{
			get{
				if(((has_attributes&TrackAttributes.Type) != TrackAttributes.Type))
					throw new Exception("Attribute is not set");
				return type;
			}
			set{
				type = value;
				has_attributes |= TrackAttributes.Type;
			}		
		}
		#endregion
		
		public Route(){
			has_attributes = 0;
			waypoints = new List<Waypoint>();
			links = new List<String>();
		}
		
		XmlReader xml;
		/// <summary>
		/// The reader must sit on the route's start element; afterwards it is on the node after the
		/// matching end tag.
		/// </summary>
		public void ImportFromXML(XmlReader xml){
			this.xml = xml;
			ProcessRteTag();
		}
		/// <summary>
		/// The Waypoint consumes the whole rtept, end tag included, so the caller must not Read
		/// again.
		/// </summary>
		void ProcessWptTag(){
			Waypoint wpt = new Waypoint();
			wpt.ImportFromXML(xml);
			waypoints.Add(wpt);
		}
		void ProcessRteTag(){
			// Captured before visiting attributes, because IsEmptyElement is false while the
			// reader is on an attribute node.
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
							// Appends the href and reassigns the list so that the flag is set;
							// Skip has already passed the whole link, hence continue.
							case "link":
								links.Add(xml.GetAttribute("href"));
								Links = links;
								xml.Skip();
							continue;
							case "number":
								// int.Parse throws FormatException on text such as 2.5.
								Number = int.Parse(xml.ReadString());
							break;
							case "type":
								Type = xml.ReadString();
							break;
							case "rtept":
								ProcessWptTag();
								continue;
							// Unknown children are skipped with their whole subtree.
							default:{
								xml.Skip();
								continue;
							}
						}
						// Steps past the child's end tag, where ReadString left the reader; cases
						// that consumed the child themselves use continue to bypass this.
						xml.Read();
					break;
					// Child end tags are consumed by Read or Skip, so the first end tag met at
					// this level is the route's own.
					case XmlNodeType.EndElement: {
						xml.ReadEndElement();
						return;
					}
					// Whitespace and comments between children are stepped over.
					default:{
						xml.Read();
					break;
					}
				}
			}
		}
	}
}
