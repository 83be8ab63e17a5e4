/*
 * Parses one point element from a shared XmlReader into typed properties, without checking the
 * element's name, so the same code serves every element whose children share this layout.
 * ImportFromXML stores the reader, and ProcessWptTag takes lat and lon from attributes and then
 * walks the child elements, parsing the known ones and skipping the rest. Each assignment sets a
 * flag bit; getters throw for properties that were never set, and hasSetAttribute lets callers
 * test first. On return the reader is on the node after the point, so the caller's loop goes on
 * from there.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

namespace DialogStore {
	class Waypoint{
		#region Attributes
		/// <summary>
		/// Starts at zero and only grows, since no setter clears a bit. Importing into the same
		/// object twice keeps the earlier flags and earlier links.
		/// </summary>
		WaypointAttributes has_attributes;
		/// <summary>
		/// True only if all bits of the mask are set: Lat|Lon is false for a point that had lat but
		/// no lon, and a zero mask is always true.
		/// </summary>
		public bool hasSetAttribute(WaypointAttributes attribute){
			return (has_attributes&attribute)==attribute;
		}
		#endregion
		#region Attribute Properties
		double lat;
		/// <summary>
		/// Lat and Lon come from attributes of the element, not from children; a point missing one
		/// leaves that getter throwing.
		/// </summary>
		public double Lat{
			get{
				if(((has_attributes&WaypointAttributes.Lat) != WaypointAttributes.Lat))
					throw new Exception("Attribute is not set");
				return lat;
			}
			set{
				lat = value;
				has_attributes |= WaypointAttributes.Lat;
			}		
		}
		
		double lon;
		public double Lon{
			get{
				if(((has_attributes&WaypointAttributes.Lon) != WaypointAttributes.Lon))
					throw new Exception("Attribute is not set");
				return lon;
			}
			set{
				lon = value;
				has_attributes |= WaypointAttributes.Lon;
			}		
		}
		#endregion
		#region Tag Properties
		double ele;
		public double Ele{
			get{
				if(((has_attributes&WaypointAttributes.Ele) != WaypointAttributes.Ele))
					throw new Exception("Attribute is not set");
				return ele;
			}
			set{
				ele = value;
				has_attributes |= WaypointAttributes.Ele;
			}		
		}
		DateTime time;
		/// <summary>
		/// The parser stores this in UTC; see the time case below.
		/// </summary>
		public DateTime Time{
			get{
				if(((has_attributes&WaypointAttributes.Time) != WaypointAttributes.Time))
					throw new Exception("Attribute is not set");
				return time;
			}
			set{
				time = value;
				has_attributes |= WaypointAttributes.Time;
			}		
		}
		double mag_var;
		public double MagVar{
			get{
				if(((has_attributes&WaypointAttributes.MagVar) != WaypointAttributes.MagVar))
					throw new Exception("Attribute is not set");
				return mag_var;
			}
			set{
				mag_var = value;
				has_attributes |= WaypointAttributes.MagVar;
			}		
		}
		double geoidheight;
		public double GeoidHeight{
			get{
				if(((has_attributes&WaypointAttributes.GeoidHeight) != WaypointAttributes.GeoidHeight))
					throw new Exception("Attribute is not set");
				return geoidheight;
			}
			set{
				geoidheight = value;
				has_attributes |= WaypointAttributes.GeoidHeight;
			}		
		}
		string name;
		public string Name{
			get{
				if(((has_attributes&WaypointAttributes.Name) != WaypointAttributes.Name))
					throw new Exception("Attribute is not set");
				return name;
			}
			set{
				name = value;
				has_attributes |= WaypointAttributes.Name;
			}		
		}
		string cmt;
		public string Cmt{
			get{
				if(((has_attributes&WaypointAttributes.Cmt) != WaypointAttributes.Cmt))
					throw new Exception("Attribute is not set");
				return cmt;
			}
			set{
				cmt = value;
				has_attributes |= WaypointAttributes.Cmt;
			}		
		}
		string desc;
		public string Desc{
			get{
				if(((has_attributes&WaypointAttributes.Desc) != WaypointAttributes.Desc))
					throw new Exception("Attribute is not set");
				return desc;
			}
			set{
				desc = value;
				has_attributes |= WaypointAttributes.Desc;
			}		
		}
		string src;
		public string Src{
			get{
				if(((has_attributes&WaypointAttributes.Src) != WaypointAttributes.Src))
					throw new Exception("Attribute is not set");
				return src;
			}
			set{
				src = value;
				has_attributes |= WaypointAttributes.Src;
			}		
		}
		List<String> links;
		/// <summary>
		/// Created empty by the constructor with the flag clear, so this getter throws for a point
		/// that had no link child even though the list exists.
		/// </summary>
		public List<String> Links{
			get{
				if(((has_attributes&WaypointAttributes.Links) != WaypointAttributes.Links))
					throw new Exception("Attribute is not set");
				return links;
			}
			set{
				links = value;
				has_attributes |= WaypointAttributes.Links;
			}		
		}
		string sym;
		public string Sym{
			get{
				if(((has_attributes&WaypointAttributes.Sym) != WaypointAttributes.Sym))
					throw new Exception("Attribute is not set");
				return sym;
			}
			set{
				sym = value;
				has_attributes |= WaypointAttributes.Sym;
			}		
		}
		string type;
		public string Type{
			get{
				if(((has_attributes&WaypointAttributes.Type) != WaypointAttributes.Type))
					throw new Exception("Attribute is not set");
				return type;
			}
			set{
				type = value;
				has_attributes |= WaypointAttributes.Type;
			}		
		}
		string fix;
		public string Fix{
			get{
				if(((has_attributes&WaypointAttributes.Fix) != WaypointAttributes.Fix))
					throw new Exception("Attribute is not set");
				return fix;
			}
			set{
				fix = value;
				has_attributes |= WaypointAttributes.Fix;
			}		
		}
		int sat;
		public int Sat{
			get{
				if(((has_attributes&WaypointAttributes.Sat) != WaypointAttributes.Sat))
					throw new Exception("Attribute is not set");
				return sat;
			}
			set{
				sat = value;
				has_attributes |= WaypointAttributes.Sat;
			}		
		}
		double hdop;
		public double HDOP{
			get{
				if(((has_attributes&WaypointAttributes.HDOP) != WaypointAttributes.HDOP))
					throw new Exception("Attribute is not set");
				return hdop;
			}
			set{
				hdop = value;
				has_attributes |= WaypointAttributes.HDOP;
			}		
		}
		double vdop;
		public double VDOP{
			get{
				if(((has_attributes&WaypointAttributes.VDOP) != WaypointAttributes.VDOP))
					throw new Exception("Attribute is not set");
				return vdop;
			}
			set{
				vdop = value;
				has_attributes |= WaypointAttributes.VDOP;
			}		
		}
		double pdop;
		public double PDOP{
			get{
				if(((has_attributes&WaypointAttributes.PDOP) != WaypointAttributes.PDOP))
					throw new Exception("Attribute is not set");
				return pdop;
			}
			set{
				pdop = value;
				has_attributes |= WaypointAttributes.PDOP;
			}		
		}
		double ageofdgpsdata;
		public double AgeOfDGPSData{
			get{
				if(((has_attributes&WaypointAttributes.AgeOfDGPSData) != WaypointAttributes.AgeOfDGPSData))
					throw new Exception("Attribute is not set");
				return ageofdgpsdata;
			}
			set{
				ageofdgpsdata = value;
				has_attributes |= WaypointAttributes.AgeOfDGPSData;
			}		
		}
		int dgpsid;
		public int DGPSID{
			get{
				if(((has_attributes&WaypointAttributes.DGPSID) != WaypointAttributes.DGPSID))
					throw new Exception("Attribute is not set");
				return dgpsid;
			}
			set{
				dgpsid = value;
				has_attributes |= WaypointAttributes.DGPSID;
			}		
		}
		#endregion

		public Waypoint(){
			has_attributes = 0;

			links = new List<String>();
		}
		void ProcessWptTag(){
			// Read before MoveToNextAttribute, because IsEmptyElement is false once the reader is
			// on an attribute node.
			bool empty = xml.IsEmptyElement;
			while(xml.MoveToNextAttribute()){
				string attrName = xml.Name;
				switch(attrName){
					case("lat"):{
						// InvariantCulture makes the period the decimal separator on every
						// machine, so 52.5 parses as fifty-two and a half even where the current
						// culture uses a comma.
						Lat = double.Parse(xml.Value,CultureInfo.InvariantCulture);
						break;
					}
					case("lon"):{
						Lon = double.Parse(xml.Value,CultureInfo.InvariantCulture);
						break;
					}
				}
			}
			// A self-closing element has no children and no end tag: the reader only steps past it,
			// so that the caller goes on with the next node.
			if(empty){
				xml.Read();
				return;
			}
			// From the last attribute, or from the element itself if it has none, Read moves to
			// the first child node.
			xml.Read();
			while (!xml.EOF) {
				switch (xml.NodeType) {
					case XmlNodeType.Element:
						switch (xml.Name) {
							// If a child repeats, such as two ele elements, the later value
							// overwrites the earlier one.
							case "ele":
								Ele = double.Parse(xml.ReadString(), CultureInfo.InvariantCulture);
							break;
							case "time":
								// AssumeUniversal treats text with no offset as UTC, and
								// AdjustToUniversal converts text that has one, so a time ending
								// in +02:00 is stored two hours earlier with Kind Utc.
								Time = DateTime.Parse(xml.ReadString(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
							break;
							case "magvar":
								MagVar = double.Parse(xml.ReadString(), CultureInfo.InvariantCulture);
							break;
							case "geoidheight":
								GeoidHeight = double.Parse(xml.ReadString(), CultureInfo.InvariantCulture);
							break;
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
								// Each link element appends its href to the same list. Reassigning
								// the list sets the flag, so with two link elements Links holds both,
								// in document order. Skip moves past the link with its text and type
								// children, so the shared Read below must not run for it.
								links.Add(xml.GetAttribute("href"));
								Links = links;
								xml.Skip();
							continue;
							case "sym":
								Sym = xml.ReadString();
							break;
							case "type":
								Type = xml.ReadString();
							break;
							case "fix":
								Fix = xml.ReadString();
							break;
							case "sat":
								// Unlike the double fields, int.Parse here uses the current
								// culture, and text such as 7.0 throws FormatException.
								Sat = int.Parse(xml.ReadString());
							break;
							case "hdop":
								HDOP = double.Parse(xml.ReadString(), CultureInfo.InvariantCulture);
							break;
							case "vdop":
								VDOP = double.Parse(xml.ReadString(), CultureInfo.InvariantCulture);
							break;
							case "pdop":
								PDOP = double.Parse(xml.ReadString(), CultureInfo.InvariantCulture);
							break;
							case "ageofdgpsdata":
								AgeOfDGPSData = double.Parse(xml.ReadString(), CultureInfo.InvariantCulture);
							break;
							case "dgpsid":
								DGPSID = int.Parse(xml.ReadString());
							break;
							// Unknown children are skipped with all their descendants. continue
							// bypasses the shared Read, which would otherwise step over the next
							// sibling's start tag.
							default:{
								xml.Skip();
								continue;
							}
						}
						// Steps past the end tag where ReadString left the reader.
						xml.Read();
					break;
					// Child end tags have all been consumed above, so this is the point's own end
					// tag; ReadEndElement consumes it and the caller resumes at the next node.
					case XmlNodeType.EndElement: {
						xml.ReadEndElement();
						return;
					}
					// Whitespace and comment nodes between children are stepped over.
					default:{
						xml.Read();
					break;
					}
				}
			}
		}
		/// <summary>
		/// Stored so that ProcessWptTag moves the caller's reader, which the enclosing parser then
		/// goes on using.
		/// </summary>
		XmlReader xml;
		/// <summary>
		/// The reader must be on the point's start element. A parse exception from any numeric or
		/// time field escapes from here, leaving in place the flags set before it.
		/// </summary>
		public void ImportFromXML(XmlReader xml){
			this.xml = xml;
			ProcessWptTag();
		}
	}
}
