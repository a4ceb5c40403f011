/*
 * Mutable holder for an HTTP status code, a fleet URL, a token string and an optional expiry; each
 * property reads and writes its backing field directly, with no checks.
 */
using GaldaNia.Web.APIData;
using System;
using System.Net;

namespace Routing
{
    class AuthSession
    {
        private HttpStatusCode statusCode;
        private string fleetUrl;
        private string token;
        private DateTime? tokenExpiry;

        public HttpStatusCode StatusCode { get => statusCode; set => statusCode = value; }
        public string FleetUrl { get => fleetUrl; set => fleetUrl = value; }
        public string Token { get => token; set => token = value; }
        public DateTime? TokenExpiry { get => tokenExpiry; set => tokenExpiry = value; }
    }
}
