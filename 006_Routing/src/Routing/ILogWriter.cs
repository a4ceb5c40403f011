namespace Routing
{
    /// <summary>
    /// A route file writer: RouteFileWriter.CreateWriter returns one per FileFormat and calls
    /// Write with the route and the target path.
    /// </summary>
    internal interface ILogWriter
    {
        void Write(Route5 route, string path);
    }
}
