/*
 * Holds one permit record and maps it to and from an XML element whose attribute names come from
 * ResourceStrings. Every Load overload parses its input and hands the element to the XElement
 * version.
 */
namespace Routing {
	using System;
	using System.IO;
	using System.Text;
	using System.Xml.Linq;

	internal class Permit2 {
		public string UserPermit { get; set; }
		public DateTime UpdateDate { get; set; }
		public DateTime ModifiedDate { get; set; }
		public string NiceName { get; set; }

		public static Permit2 Load( Stream stream ) => Load( XElement.Load( stream ) );
		public static Permit2 Load( string xml ) => Load( XElement.Parse( xml ) );
		public static Permit2 Load( Uri uri ) => Load( XElement.Load( uri.AbsoluteUri ) );

		/// <summary>
		/// A missing attribute throws here. Both dates are read as DateTimeOffset and stored as
		/// UtcDateTime, so any offset in the XML is applied to the stored time.
		/// </summary>
		public static Permit2 Load( XElement xml ) => new Permit2 {
			UserPermit = xml.Attribute( ResourceStrings.GetString( 375142 ) ).Value,
			UpdateDate = ( (DateTimeOffset) xml.Attribute( ResourceStrings.GetString( 375163 ) ) ).UtcDateTime,
			ModifiedDate = ( (DateTimeOffset) xml.Attribute( ResourceStrings.GetString( 375184 ) ) ).UtcDateTime,
			NiceName = xml.Attribute( ResourceStrings.GetString( 375209 ) ).Value,
		};

		public XElement ToXml() => new XElement(
			ResourceStrings.GetString( 375082 ),
			new XAttribute( ResourceStrings.GetString( 375142 ), this.UserPermit ),
			new XAttribute( ResourceStrings.GetString( 375184 ), this.ModifiedDate ),
			new XAttribute( ResourceStrings.GetString( 375163 ), this.UpdateDate ),
			new XAttribute( ResourceStrings.GetString( 375209 ), this.NiceName ?? "" )
		);

	}
}
