using System;
using System.Collections.Generic;
using System.Linq;
using Adept.Aenp;
using Newtonsoft.Json.Linq;

namespace Routing
{
    /// <summary>
    /// The e-publication permits of the user, as the permit store keeps them (JSON): the permits
    /// of each registered machine under that machine's key, and the number of registration
    /// attempts. Only the permits under the key given are this machine's.
    /// </summary>
    public class ManifestIndex
    {
        private readonly List<Permit> permits = new List<Permit>();

        private readonly HashSet<string> machineKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private readonly string key;

        private ManifestIndex()
        {
        }

        /// <summary>
        /// content is { "RegistrationAttempts": n, "Machines": { key: [ { "CatalogueNumber",
        /// "Permit", "Expiry" } ] } }.
        /// </summary>
        public ManifestIndex(string content, string key)
        {
            this.key = key;
            JObject root = JObject.Parse(content);
            RegistrationAttempts = (int?)root["RegistrationAttempts"] ?? 0;
            JObject machines = root["Machines"] as JObject;
            if (machines == null)
            {
                return;
            }
            foreach (JProperty machine in machines.Properties())
            {
                machineKeys.Add(machine.Name);
                if (!string.Equals(machine.Name, key, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                foreach (JToken entry in machine.Value.Children())
                {
                    permits.Add(new Permit
                    {
                        CatalogueNumber = (string)entry["CatalogueNumber"],
                        PermitString = (string)entry["Permit"],
                        ExpiryDate = ((DateTime?)entry["Expiry"] ?? DateTime.MinValue).ToUniversalTime()
                    });
                }
            }
        }

        /// <summary>
        /// No permits: the store is read into the licence later (LicenseManager.ApplyPermits).
        /// </summary>
        public static ManifestIndex Load()
        {
            return new ManifestIndex();
        }

        public int RegistrationAttempts { get; private set; }

        /// <summary>
        /// The store holds permits for this machine.
        /// </summary>
        public bool FileValidForThisMachineExists
        {
            get { return key != null && machineKeys.Contains(key); }
        }

        public bool HasEntryFor(string machineKey)
        {
            return machineKey != null && machineKeys.Contains(machineKey);
        }

        /// <summary>
        /// The permit of the publication that expires last, or null when this machine has none.
        /// </summary>
        public Permit GetPermit(string catalogueNumber)
        {
            return permits.Where(p => string.Equals(p.CatalogueNumber, catalogueNumber, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(p => p.ExpiryDate).FirstOrDefault();
        }

        public Permit ListPermits(string catalogueNumber)
        {
            return GetPermit(catalogueNumber);
        }

        public Permit RetrievePermit(string catalogueNumber)
        {
            return GetPermit(catalogueNumber);
        }

        public Permit Find(string catalogueNumber)
        {
            return GetPermit(catalogueNumber);
        }
    }
}
