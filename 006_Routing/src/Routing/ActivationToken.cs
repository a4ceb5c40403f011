/*
 * Holds an activation token string and its timestamp.
 */
using System;

namespace Routing
{
    public class ActivationToken
    {
        public ActivationToken()
        {
        }

        public string Token { get; set; }

        public DateTime Timestamp { get; set; }
    }
}
