/*
 * Holds a pair of vessel and customer identifiers and reads or writes them as XML with CustomerId
 * and VesselId child elements.
 */
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;
namespace Routing;
internal class VesselCustomerInfo
{
    private string vesselId;
    private string customerId;
    public string VesselId
    {
        get
        {
            return this.vesselId;
        }
        set
        {
            this.vesselId = value;
        }
    }
    public string CustomerId
    {
        get
        {
            return this.customerId;
        }
        set
        {
            this.customerId = value;
        }
    }
    public static VesselCustomerInfo Load(Stream stream)
    {
        return FromElement(XDocument.Load(stream).Root);
    }
    public static VesselCustomerInfo Parse(string xml)
    {
        return FromElement(XElement.Parse(xml));
    }
    /// <summary>
    /// Children are found by name, so the root's name and the order of the children do not matter.
    /// A missing child makes Element return null, and reading Value then throws.
    /// </summary>
    public static VesselCustomerInfo FromElement(XElement root)
    {
        return new VesselCustomerInfo
        {
            VesselId = root.Element("VesselId").Value,
            CustomerId = root.Element("CustomerId").Value
        };
    }
    public XElement ToXml()
    {
        return new XElement("EQPLIC", new object[2]
        {
            new XElement("CustomerId", CustomerId),
            new XElement("VesselId", VesselId)
        });
    }
}
