/*
 * Plain holder pairing a company's name and external reference with its vessels.
 */
using System.Collections.Generic;

namespace GaldaNia.Web.APIData
{
    public class CompanyInfo
    {
        public string Name { get; set; }

        public string ExternalReference { get; set; }

        public IEnumerable<Vessel> Vessels { get; set; }
    }
}
