/*
 * Keeps a registration message both as properties and as XML. One constructor builds a GaldaNia
 * element with Schema 1 and a Message holding machine id, date-time and token. The other reads
 * such an element back into the same properties, and Xml keeps the element that was built or
 * given.
 */
using System;
using System.Xml.Linq;

namespace Routing
{
    class RegistrationRequest
    {
        private string _machineId;
        private string _token;
        private DateTime _dateTime;
        private XElement _xml;

        public RegistrationRequest(string machineId, string token, DateTime dateTime)
        {
            MachineId = machineId;
            RegistrationToken = token;
            RequestDateTime = dateTime;

            Xml = new XElement("GaldaNia",
                    new XAttribute("Schema", 1),
                    new XElement("Message",
                        new XElement( "MachineId", MachineId),
                        new XElement( "DateTime", RequestDateTime),
                        new XElement( "Token", RegistrationToken)
                    ));
        }

        public RegistrationRequest(XElement xml)
        {
            Xml = xml;

            XAttribute schemaVersion = xml.Attribute("Schema");

            // A missing Schema attribute, or any value other than "1", throws FormatException
            // before any field is read.
            if ((schemaVersion == null) || (!schemaVersion.Value.Equals("1", StringComparison.InvariantCultureIgnoreCase)))
            {
                throw new FormatException("Unexpected schema");
            }

            // A missing Message, MachineId or Token element throws NullReferenceException here,
            // and a missing DateTime element makes the cast throw.
            XElement message = xml.Element("Message");
            MachineId = message.Element("MachineId").Value;
            RequestDateTime = (DateTime) message.Element("DateTime");
            RegistrationToken = message.Element("Token").Value;
        }

        public string MachineId
        {
            get { return _machineId; }
            private set { _machineId = value; }
        }

        public string RegistrationToken
        {
            get { return _token; }
            private set { _token = value; }
        }

        public DateTime RequestDateTime
        {
            get { return _dateTime; }
            private set { _dateTime = value; }
        }

        public XElement Xml
        {
            get { return _xml; }
            private set { _xml = value; }
        }
    }
}
