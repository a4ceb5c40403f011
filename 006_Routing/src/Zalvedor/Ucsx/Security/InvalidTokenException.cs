using System;

namespace Zalvedor.Ucsx.Security
{
    /// <summary>
    /// The server still refused the token after it was renewed.
    /// </summary>
    public class InvalidTokenException : Exception
    {
        public InvalidTokenException(string message)
            : base(message)
        {
        }
    }
}
