/*
 * Power units; XmlEnum fixes the XML text and Description the display text.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
	[Serializable]
	[ComVisible(false)]
	public enum PowerUnit
	{
		[Description("kW"), XmlEnum("kW")]
		KW = 0,
		[XmlEnum("bhp"), Description("bhp")]
		Bhp
	}
}
