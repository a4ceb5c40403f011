using System;

namespace Zalvedor.Ucsx.Security
{
    /// <summary>
    /// The token server could not be reached, so no token is available.
    /// </summary>
    public class TokenUnavailableException : Exception
    {
        public TokenUnavailableException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
