// Stand-in for the licence key decoder of the chart system's COM type library (namespace UcsCom),
// another program that can't be had here. It holds only the members this code calls. The licence
// check stays in force: the decoder can't be had, so no key ever decodes as valid, and a key's
// product, components and dates read as none.
using System;

namespace UcsCom
{
    public interface IAKY
    {
        string Key { get; set; }

        bool Valid { get; }

        bool Trial { get; }

        bool Temporary { get; }

        DateTime SubscriptionExpiry { get; }

        DateTime KeyExpiry { get; }

        string UserPermit { get; }

        uint Product { get; }

        uint Components { get; }

        bool HasProduct();
    }

    public class AKYClass : IAKY
    {
        public string Key { get; set; }

        public bool Valid => false;

        public bool Trial => false;

        public bool Temporary => false;

        public DateTime SubscriptionExpiry => DateTime.MinValue;

        public DateTime KeyExpiry => DateTime.MinValue;

        public string UserPermit => string.Empty;

        public uint Product => 0;

        public uint Components => 0;

        public bool HasProduct()
        {
            return false;
        }
    }
}
