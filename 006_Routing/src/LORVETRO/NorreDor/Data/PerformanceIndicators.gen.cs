/*
 * Concrete performance indicator record that adds nothing to its base and passes the sea report,
 * which must not be null, straight through.
 */
namespace LORVETRO.NorreDor.Data {
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PerformanceIndicators : PerformanceIndicatorsBase {
        #region Constructors
        public PerformanceIndicators()
            : base() {
        }
        public PerformanceIndicators(SeaReport seaReport) :
            base(seaReport) {
        }
        #endregion Constructors
    }
}
