namespace Routing
{
    /// <summary>
    /// A fetched token; its text is sent as the bearer value.
    /// </summary>
    internal class TextResult
    {
        private readonly string value;

        public TextResult(string value)
        {
            this.value = value;
        }

        public override string ToString()
        {
            return value;
        }
    }
}
