// Stand-in for System.Web.HttpException of the .NET Framework, which .NET does not have: the
// exception thrown for a failed HTTP request, with the reason the server gave.
namespace System.Web
{
    public class HttpException : Exception
    {
        public HttpException(int httpCode, string message)
            : base(httpCode + " " + message)
        {
        }
    }
}
