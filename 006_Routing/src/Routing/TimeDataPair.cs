namespace Routing
{
    /// <summary>
    /// A time and the data block that belongs to it.
    /// </summary>
    internal struct TimeDataPair<TTime, TData>
    {
        public TTime time;

        public TData data;

        public TimeDataPair(TTime time, TData data)
        {
            this.time = time;
            this.data = data;
        }
    }
}
