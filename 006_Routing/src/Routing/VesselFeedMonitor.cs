/*
 * Wraps a VesselFixCache for one voyage, passing refresh, availability and fix queries through to
 * it and re-raising its events as its own. GetBracketedFixes reads cached fixes around a time
 * window, interpolates positions at both window ends and returns the fixes inside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GaldaNia.Web.APIData;

namespace Routing {
    class VesselFeedMonitor {
        private readonly VesselFixCache m_Service;

        public event EventHandler<VesselInfo> VesselUpdated;

        public event EventHandler VesselsChanged;

        private static TimeSpan s_timeAfterPorts => TimeSpan.FromHours(6);

        /// <summary>
        /// When isNew is true the cache is built from the voyage id alone; otherwise it gets a
        /// fleet API client whose token client is built from the base URI, hash key and token
        /// provider.
        /// </summary>
        public VesselFeedMonitor(string voyageId, bool isNew, Uri baseUri, string secureHashKey, Func<string> authTokenProvider) {
            if (isNew) {
                this.m_Service = new VesselFixCache(voyageId);
            } else {
                FleetApiClient s = new FleetApiClient(
                    new FleetTokenClient(baseUri, secureHashKey, authTokenProvider)
                );
                this.m_Service = new VesselFixCache(s, voyageId);
            }
            
            this.m_Service.VesselUpdated += _VesselInfoChanged;
            this.m_Service.CacheRefreshed += _VesselInfoSetChanged;
        }
        
        public IEnumerable<VesselInfo> GetVessels() => this.m_Service.GetVessels();

        public DateTime? GetLastFixTime(VesselInfo vi) => this.m_Service.GetLastFixTime(vi.VesselID);

        public async Task RefreshAsync() {
            await this.m_Service.RefreshSourceAsync();
        }

        public async Task<bool> CheckAvailableAsync(CancellationToken ce) {
            return await this.m_Service.UpdateAsync(ce);
        }

        public async Task<bool> CheckAvailableAsync(DateTime date, CancellationToken ce, TimeSpan gap) {
            return await this.m_Service.UpdateRangeAsync(date - gap, date, ce);
        }

        public FixBracket GetBracketedFixes(int vesselId, DateTime endTime, TimeSpan buffer) {
            DateTime windowStart = endTime - buffer;
            // The read range is widened by six hours on both sides. If the window start lies in
            // the future, the lower bound is measured from now instead. For example, endTime 12:00
            // and buffer 2h give windowStart 10:00 and a read range of 04:00 to 18:00.
            DateTime start = windowStart > DateTime.UtcNow
                ? DateTime.UtcNow - s_timeAfterPorts
                : windowStart - s_timeAfterPorts, 
                fixEnd = endTime + s_timeAfterPorts;
            IEnumerable<Fix> allFixes = this.m_Service.GetCachedFixes(vesselId, start, fixEnd);
            InterpolatedPoint first = PointInterpolator.InterpolateAt(allFixes, windowStart);
            InterpolatedPoint second = PointInterpolator.InterpolateWithGap(allFixes, endTime, s_timeAfterPorts);
            IEnumerable<Fix> fixesCalced = allFixes.Where(f => (f.Time > windowStart) && (f.Time < endTime));
            // With no fix strictly inside the window, the last cached fix is used alone, so the
            // result is empty only when the read range held no fixes.
            if (!fixesCalced.Any()) {
                if (allFixes.Any()) {
                    var arg1 = new List<Fix> {allFixes.Last()};
                    fixesCalced = arg1;
                }
            }

            return new FixBracket(fixesCalced.OrderBy(f => f.Time), first, second);
        }

        private void _VesselInfoChanged(object sender, VesselInfo e) {
            this.OnVesselInfoChanged(e);
        }
        
        private void _VesselInfoSetChanged(object sender, EventArgs e) {
            this.OnVesselInfoSetChanged();
        }

        private void OnVesselInfoChanged(VesselInfo e) {
            this.VesselUpdated?.Invoke(this, e);
        }
        
        private void OnVesselInfoSetChanged() {
            this.VesselsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
