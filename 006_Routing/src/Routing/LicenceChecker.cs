/*
 * Reads the licence status once, at construction, from the key manager and answers every licence
 * question from that snapshot, so a new instance is needed to see later changes. A startup key
 * counts as active alongside a full active status. The area lists filter the stored statuses by
 * type on each enumeration. Each HasLicensed property is false when no area of its type is
 * licensed, including when there are none.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORIO.Licensing;

using OBBEBEX.Enums;

namespace Routing {
    internal class LicenceChecker {
        private readonly LicenceResponse licenceResponse;

        public LicenceChecker() {
            IKeyManager keyManger = new KeyManagerClass();
            licenceResponse = new LicenceResponse(keyManger.LicenceStatus);
        }

        public bool IsLicenceActive {
            get {
                return licenceResponse.Status == PrirorioLicenceStatus.Active || licenceResponse.Status == PrirorioLicenceStatus.HasStartupKey;
            }
        }

        public bool HasLicensedAtt => AttAreas.Any(a => a.Licensed);

        public bool HasLicensedAdrs6 => Adrs6Areas.Any(a => a.Licensed);

        public bool HasLicensedAdrs1345 => Adrs1345Areas.Any(a => a.Licensed);

        public IEnumerable<LicenceAreaStatus> Adrs1345Areas => licenceResponse.LicenceAreaStatuses.Where(a => a.Type == LicenceAreaType.ADRS1345);

        public IEnumerable<LicenceAreaStatus> Adrs6Areas => licenceResponse.LicenceAreaStatuses.Where(a => a.Type == LicenceAreaType.ADRS6);

        public IEnumerable<LicenceAreaStatus> AttAreas => licenceResponse.LicenceAreaStatuses.Where(a => a.Type == LicenceAreaType.ATT);
    }
}
