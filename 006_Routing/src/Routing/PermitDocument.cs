/*
 * Holds a list of permits with a last-update time and converts it to and from an XML element with
 * one child element per Permit2.
 */
namespace Routing {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using System.Xml.Linq;

	internal class PermitDocument {
		public DateTime LastUpdate { get; set; }
		public List<Permit2> Permits { get; set; }

		public PermitDocument() => this.Permits = new List<Permit2>();

		public static PermitDocument Load( System.IO.Stream stream ) => Load( XElement.Load( stream ) );
		public static PermitDocument Load( string xml ) => Load( XElement.Parse( xml ) );
		public static PermitDocument Load( Uri uri ) => Load( XElement.Load( uri.AbsoluteUri ) );

		public static PermitDocument Load( XElement xml ) => new PermitDocument {
			LastUpdate = (DateTime) xml.Attribute( ResourceStrings.GetString( 375061 ) ),
			Permits = (
				from x in xml.Elements( ResourceStrings.GetString( 375082 ) )
				select Permit2.Load( x )
			).ToList(),
		};

		public XElement ToXml() => new XElement(
			ResourceStrings.GetString( 375111 ),
			new XAttribute( ResourceStrings.GetString( 375061 ), this.LastUpdate ),
			from p in this.Permits
			select p.ToXml()
		);

	}
}
