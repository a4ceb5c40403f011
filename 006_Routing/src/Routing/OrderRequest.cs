namespace Routing
{
    /// <summary>
    /// Reply of the licensing service to a submitted order, read from its JSON body: the ids of
    /// the orders it created.
    /// </summary>
    internal class OrderRequest
    {
        public string[] OrderIds { get; set; } = new string[0];
    }
}
