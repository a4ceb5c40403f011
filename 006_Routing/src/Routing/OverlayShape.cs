/*
 * Holds an overlay's name, numeric id and polygon XML as plain settable properties, with no checks
 * or behaviour of their own.
 */
using System.Runtime.InteropServices;


namespace Routing
{
	[ComVisible(false)]
	internal class OverlayShape
	{
		public OverlayShape()
		{
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		public int OverlayId
		{
			get
			{
				return this.overlayId;
			}
			set
			{
				this.overlayId = value;
			}
		}

		public string PolygonXml
		{
			get
			{
				return this.polygonXml;
			}
			set
			{
				this.polygonXml = value;
			}
		}

		private string name;

		private int overlayId;

		private string polygonXml;
	}
}
