using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Routing
{
    /// <summary>
    /// Caches one AuthSession and replaces it with a freshly requested one when it is missing,
    /// expired, near expiry or a refresh is forced.
    /// </summary>
    class FleetTokenClient : IAsyncValidator
    {
        /// <summary>
        /// How long before TokenExpiry a still-valid token is renewed early; the constructor sets
        /// it to ten minutes.
        /// </summary>
        private System.TimeSpan tokenExpiryRenewalThreshold;
        private System.Uri baseAddress;
        private AuthSession session;
        private string applicationId;
        /// <summary>
        /// Invoked on every refresh, so each token request sends the credential current at that
        /// moment.
        /// </summary>
        private Func<string> credentialFactory;

        public FleetTokenClient(System.Uri baseAddress, string applicationId, Func<string> credentialFactory)
        {
            this.baseAddress = baseAddress;
            this.applicationId = applicationId;
            this.credentialFactory = credentialFactory;
            this.TokenExpiryRenewalThreshold = TimeSpan.FromMinutes(10);
        }
        public System.TimeSpan TokenExpiryRenewalThreshold
        {
            get
            {
                return this.tokenExpiryRenewalThreshold;
            }
            set
            {
                this.tokenExpiryRenewalThreshold = value;
            }
        }
        public async System.Threading.Tasks.Task<AuthSession> ValidateAsync(bool forceRefresh)
        {
            // A session with no TokenExpiry counts as expired through DateTime.MinValue.
            // Otherwise, with the ten-minute threshold, a token expiring in seven minutes is
            // renewed because now plus ten minutes passes its expiry. Expiry is compared against
            // UtcNow, so it is expected in UTC.
            if (this.session == null || (this.session.TokenExpiry ?? System.DateTime.MinValue) < System.DateTime.UtcNow || forceRefresh)
                await RefreshTokenAsync();
            else if (this.session.TokenExpiry != null && DateTime.UtcNow.Add(TokenExpiryRenewalThreshold) > this.session.TokenExpiry.Value)
                await RefreshTokenAsync();

            return this.session;
        }

        private async Task RefreshTokenAsync()
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add(ResourceStrings.GetString(464324), this.credentialFactory());
                client.DefaultRequestHeaders.Add(ResourceStrings.GetString(464353), this.applicationId);
                client.BaseAddress = this.baseAddress;
                var url = $"{ResourceStrings.GetString(464382)}";
                // The session field is replaced only when the request succeeds; an exception
                // leaves the previous session in place.
                this.session = await this.SendRequestAsync(url, client);
            }
        }

        private async Task<AuthSession> SendRequestAsync(string url, System.Net.Http.HttpClient client)
        {
            var response = await client.GetAsync(url);

            // Rate-limit retry
            int retries = 5;
            // The post-decrement allows at most five retries after the first request, six requests
            // in all; a 429 still returned after that makes EnsureSuccessStatusCode throw.
            while (response.StatusCode == (HttpStatusCode)429 && retries-- > 0)
            {
                // Only a relative Retry-After delay is honoured; an absent one, or one given as a
                // date, waits one second.
                var delay = response.Headers.RetryAfter?.Delta ?? TimeSpan.FromSeconds(1);
                await Task.Delay(delay);
                response = await client.GetAsync(url);
            }
            response.EnsureSuccessStatusCode();
            // The body is read as JSON with access_token, Expiration and FleetUrl properties; a
            // missing property yields null.
            dynamic json = JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());

            var result = new AuthSession();
            result.StatusCode = response.StatusCode;
            result.Token = (string)json.access_token;
            result.TokenExpiry = (DateTime?)json.Expiration;
            result.FleetUrl = (string)json.FleetUrl;
            return result;
        }
    }
}
