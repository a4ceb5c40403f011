/*
 * Parses an XML reply whose root must be "message" and copies the values of its child elements
 * into properties that callers can only read. The status text stays private and is exposed only
 * through boolean checks that compare it with fixed strings. Describe joins the status, status
 * message and error into one line.
 */
using System;
using System.Xml.Linq;
using System.Runtime.InteropServices;


namespace Routing
{
	[ComVisible(false)]
	public class ServerResponse
	{
		public ServerResponse(string xml)
		{
			XElement xelement = XElement.Parse(xml);
			// The name is compared as an XName with no namespace, so a root named "message" inside
			// any namespace is rejected.
			if (xelement.Name != "message")
			{
				throw new Exception("Expected root element of 'message'");
			}
			// statusMessage and status are required: if either is absent, Element returns null and
			// reading Value throws.
			this.StatusMessage = xelement.Element("statusMessage").Value;
			this.Status = xelement.Element("status").Value;
			XElement keyElement = xelement.Element("key");
			// key, errorMessage, name and imoNo default to an empty string when absent, while a
			// missing flavour leaves PurchasedFlavour null.
			this.AccessKey = ((keyElement != null) ? keyElement.Value : "");
			if (xelement.Element("flavour") != null)
			{
				this.PurchasedFlavour = xelement.Element("flavour").Value;
			}
			XElement errorElement = xelement.Element("errorMessage");
			this.Error = ((errorElement != null) ? errorElement.Value : "");
			XElement nameElement = xelement.Element("name");
			this.VesselName = ((nameElement == null) ? string.Empty : nameElement.Value);
			XElement imoElement = xelement.Element("imoNo");
			this.ImoNumber = ((imoElement == null) ? string.Empty : imoElement.Value);
		}

		public bool IsOk
		{
			get
			{
				// Each status check is an exact, case-sensitive ordinal comparison, so "OK"
				// matches none of them.
				return this.Status == "ok";
			}
		}

		public bool IsInfo
		{
			get
			{
				return this.Status == "info";
			}
		}

		public bool IsWarning
		{
			get
			{
				return this.Status == "warning";
			}
		}

		public bool IsInvalidKey
		{
			get
			{
				// The two error checks expect the whole phrase as the status value, not a short
				// code.
				return this.Status == "Incorrect registration key supplied";
			}
		}

		public bool IsPermissionDenied
		{
			get
			{
				return this.Status == "Permission denied";
			}
		}

		private string Status
		{
			get
			{
				return this.status;
			}
			set
			{
				this.status = value;
			}
		}

		public string ResponseTime
		{
			get
			{
				return this.responseTime;
			}
			private set
			{
				this.responseTime = value;
			}
		}

		public string Describe()
		{
			return "statusMessage:" + this.Status + ",errorMessage:" + this.StatusMessage + ",error:" + this.Error;
		}

		public string PurchasedFlavour
		{
			get
			{
				return this.purchasedFlavour;
			}
			private set
			{
				this.purchasedFlavour = value;
			}
		}

		public string StatusMessage
		{
			get
			{
				return this.statusMessage;
			}
			private set
			{
				this.statusMessage = value;
			}
		}

		public string AccessKey
		{
			get
			{
				return this.accessKey;
			}
			private set
			{
				this.accessKey = value;
			}
		}

		public string Error
		{
			get
			{
				return this.error;
			}
			private set
			{
				this.error = value;
			}
		}

		public string VesselName
		{
			get
			{
				return this.vesselName;
			}
			private set
			{
				this.vesselName = value;
			}
		}

		public string ImoNumber
		{
			get
			{
				return this.imoNumber;
			}
			private set
			{
				this.imoNumber = value;
			}
		}

		private string status;

		private string responseTime;

		private string purchasedFlavour;

		private string statusMessage;

		private string accessKey;

		private string error;

		private string vesselName;

		private string imoNumber;
	}
}
