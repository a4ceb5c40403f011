/*
 * Parses an XML message and decides whether it targets this machine or user for deactivation. The
 * constructor records whether the root element has the expected name. If it does, it reads trimmed
 * machine and user-principal values and rejects messages that carry neither. Matches then compares
 * those values with the caller's, ignoring case.
 */
using System;
using System.Xml.Linq;

#nullable disable

namespace Routing
{
    internal class DeactivationRecord
    {
        private bool isDeactivation;

        private string machineName = string.Empty;

        private string upn = string.Empty;

        private bool IsDeactivation
        {
            get
            {
                return isDeactivation;
            }

            set
            {
                isDeactivation = value;
            }
        }

        private string MachineName
        {
            get
            {
                return machineName;
            }

            set
            {
                machineName = value;
            }
        }

        private string UPN
        {
            get
            {
                return upn;
            }

            set
            {
                upn = value;
            }
        }

        public DeactivationRecord(string xml)
        {
            System.Xml.Linq.XElement root = System.Xml.Linq.XElement.Parse(xml);
            IsDeactivation = root.Name.ToString().Equals(ResourceStrings.GetString(37873), System.StringComparison.InvariantCultureIgnoreCase);
            // Other messages stop here with both values left empty, and Matches returns false for
            // them whatever is passed.
            if (!IsDeactivation)
            {
                return;
            }

            System.Xml.Linq.XElement machineElement = root.Element(ResourceStrings.GetString(37898));
            System.Xml.Linq.XElement upnElement = root.Element(ResourceStrings.GetString(37921));
            if (machineElement != null)
            {
                MachineName = ((string)machineElement).Trim();
            }

            if (upnElement != null)
            {
                UPN = ((string)upnElement).Trim();
            }

            // Trimming above turns whitespace-only elements into empty strings, so an element
            // holding only spaces counts as absent here.
            if (string.IsNullOrEmpty(MachineName) && string.IsNullOrEmpty(UPN))
            {
                throw new System.FormatException(ResourceStrings.GetString(37928));
            }
        }

        public bool Matches(string machine, string userPrincipal)
        {
            if (!IsDeactivation)
            {
                return false;
            }

            bool hasMachine = !string.IsNullOrWhiteSpace(MachineName);
            bool hasUpn = !string.IsNullOrWhiteSpace(UPN);
            bool machineMatches = MachineName.Equals(machine, System.StringComparison.InvariantCultureIgnoreCase);
            bool upnMatches = UPN.Equals(userPrincipal, System.StringComparison.InvariantCultureIgnoreCase);
            // When both targets are present, both must match: a record naming PC1 and a user fails
            // a call that matches only the machine.
            if (hasMachine && hasUpn)
            {
                return machineMatches && upnMatches;
            }

            // With only one target set, that target alone decides: MachineName "PC1" with an empty
            // UPN matches machine "pc1" for any user principal.
            if (hasMachine && machineMatches)
            {
                return true;
            }

            if (hasUpn && upnMatches)
            {
                return true;
            }

            return false;
        }
    }
}
