/*
 * Request carrying assessed cells for a range of a vessel's track. The constructor starts an empty
 * list, so a new instance can be added to right away.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GaldaNia.Web.APIData.PAYS
{
    [DataContract]
    public class SetCellsRequest : AssessedTrackRequest
    {
        public SetCellsRequest()
        {
            AssessedCells = new List<AssessedCell>();
        }

        [DataMember]
        public ICollection<AssessedCell> AssessedCells { get; set; }
    }
}
