namespace Routing {
    /// <summary>
    /// Exposes the wrapped analyzer's Amount; the copy constructor shares the other view's inner
    /// analyzer.
    /// </summary>
    internal class ScaledAmount : DelegatingView {
        public ScaledAmount(ChainAnalyzer a)
      : base(a) {
        }

        public ScaledAmount(DelegatingView a)
      : base(a.inner) {
        }

        public double Amount => inner.S57Edition;
    }
}
