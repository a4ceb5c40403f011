/*
 * Exposes the wrapped analyzer's S57Edition as Amount; the second constructor reuses another
 * view's inner analyzer.
 */
namespace Routing {
    internal class ScaledAmount : DelegatingView {
        public ScaledAmount(ChainAnalyzer analyzer)
      : base(analyzer) {
        }

        public ScaledAmount(DelegatingView other)
      : base(other.inner) {
        }

        public double Amount => inner.S57Edition;
    }
}
