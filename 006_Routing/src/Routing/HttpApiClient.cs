/*
 * Turns an ApiRequest into an HttpRequestMessage and sends it through one HttpClient that is fixed
 * to a base address. GetMessage builds a relative URL from the action path, path parameters and
 * query pairs, then adds User-Agent, bearer-token, If-Modified-Since and caller headers.
 * GetContent supplies the body for POST requests. ExecuteAttemptAsync rebuilds and sends the
 * message up to five times, waiting 500 ms after each failure, and wraps the response once it
 * succeeds.
 */
using Zalvedor.Ucsx.Security;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Routing
{
    class HttpApiClient : RetryingRequestHandler
    {
        Uri baseAddress;
        /// <summary>
        /// One client serves every request, and its two-minute timeout applies to each send
        /// separately.
        /// </summary>
        readonly HttpClient httpClient;

        public HttpApiClient(string baseAddress, TextSource tokenHolder) : base(tokenHolder)
        {
            // The base address always ends with a single slash, so relative paths keep its last segment.
            this.baseAddress = new Uri(baseAddress.Trim('/') + "/");
            httpClient = new HttpClient { Timeout = TimeSpan.FromMinutes(2), BaseAddress = this.baseAddress };
        }

        /// <summary>
        /// Computed once, on first use, and shared by all instances.
        /// </summary>
        static readonly Lazy<string> currentModuleVersion = new Lazy<string>(() => Assembly.GetExecutingAssembly().GetName().Version.ToString());

        /// <summary>
        /// Any failure reading the entry assembly's name or version gives null, and then only the
        /// "zalvedor" product appears in User-Agent.
        /// </summary>
        static readonly Lazy<Tuple<string, string>> applicationHeader = new Lazy<Tuple<string, string>>(() =>
        {
            try
            {
                var data = Assembly.GetEntryAssembly().GetName();
                return Tuple.Create(data.Name, data.Version.ToString());
            }
            catch
            {
                return null;
            }
        });

        /// <summary>
        /// Each call builds a new message because a sent HttpRequestMessage can't be sent again.
        /// Example: ActionPath "items" with Parameters ["a","b"] gives the path "items/a/b".
        /// </summary>
        async Task<HttpRequestMessage> GetMessage(ApiRequest httpRequest)
        {
            //Create and populate Uri in response to the request parameters
            var uriBuilder = new UriBuilder();
            var pathBuilder = new StringBuilder();
            pathBuilder.Append(httpRequest.ActionPath);
            // With no parameters the path is just the action path, with no trailing slash.
            if (httpRequest.Parameters.Any())
            {
                pathBuilder.Append("/");
                pathBuilder.Append(string.Join("/", httpRequest.Parameters));
            }
            uriBuilder.Path = pathBuilder.ToString();
            // The literal '&' and the '&' before each pair both appear, so any extra parameters
            // give "api-version=2&&a=1". Values are escaped before they are inserted.
            uriBuilder.Query = string.Format(CultureInfo.InvariantCulture, "api-version={0}&{1}",
                httpRequest.ApiVersion, string.Join("", from pair in httpRequest.QueryStringParameters select string.Format(CultureInfo.InvariantCulture, "&{0}={1}", pair.Key, Uri.EscapeDataString(pair.Value ?? string.Empty))));

            //Create and populate message
            var url = uriBuilder.Uri.PathAndQuery.TrimStart('/');
            // Only the path and query of the built Uri are kept. Trimming the leading slash makes
            // the URL relative, so it resolves under the base address.
            var request = new HttpRequestMessage(new HttpMethod(httpRequest.Method), url);
            request.Headers.UserAgent.Add(new ProductInfoHeaderValue("zalvedor", currentModuleVersion.Value));
            if (applicationHeader.Value != null)
            {
                request.Headers.UserAgent.Add(new ProductInfoHeaderValue(applicationHeader.Value.Item1, applicationHeader.Value.Item2));
            }
            // Tertiary always asks for a token, and a TokenUnavailableException then propagates.
            // Primary never sends one. Other kinds ask only while the holder doesn't report the
            // token unavailable, and they ignore that exception.
            if (httpRequest.UseToken == Kind.Tertiary || (httpRequest.UseToken != Kind.Primary && !TokenHolder.TokenUnavailable))
            {
                try
                {
                    var token = await TokenHolder.GetTokenAsync();
                    // A null token leaves the request without an Authorization header.
                    if (token != null)
                    {
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.ToString());
                    }
                }
                catch (TokenUnavailableException) when (httpRequest.UseToken != Kind.Tertiary)
                {
                }
            }
            if (httpRequest.IfModifiedSince.HasValue)
            {
                request.Headers.IfModifiedSince = httpRequest.IfModifiedSince.Value;
            }
            // A body is attached only for POST, so PostData on any other method is ignored.
            if (request.Method == HttpMethod.Post)
            {
                if (httpRequest.PostData != null)
                {
                    request.Content = GetContent(httpRequest.PostData);
                }
            }
            // Caller headers are added last, after the built-in ones.
            foreach (var item in httpRequest.Headers)
            {
                request.Headers.Add(item.Key, item.Value);
            }
            return request;
        }

        /// <summary>
        /// Maps the supported body types onto HttpContent; null gives an empty stream. Any other
        /// type throws, and ExecuteAttemptAsync catches that and retries it like a send failure.
        /// </summary>
        HttpContent GetContent(object content)
        {
            HttpContent returnValue;
            if (content == null)
            {
                returnValue = new StreamContent(Stream.Null);
            }
            else if (content is Stream)
            {
                returnValue = new StreamContent((Stream)content);
            }
            else if (content is string)
            {
                returnValue = new StringContent((string)content);
            }
            else if (content is byte[])
            {
                returnValue = new ByteArrayContent((byte[])content);
            }
            else if (content is IEnumerable<KeyValuePair<string, string>>)
            {
                returnValue = new FormUrlEncodedContent((IEnumerable<KeyValuePair<string, string>>)content);
            }
            else
            {
                throw new NotImplementedException("Request data type");
            }
            return returnValue;
        }

        /// <summary>
        /// Runs at most five attempts, with retryCount 0 to 4. The response is read in
        /// ResponseHeadersRead mode, so the body stays unread and the returned wrapper owns the
        /// response.
        /// </summary>
        internal override async Task<ITransferSession> ExecuteAttemptAsync(ApiRequest httpRequest, CancellationToken cancel)
        {
            HttpResponseMessage response = null;
            for (int retryCount = 0; ; retryCount++)
            {
                try
                {
                    //Create and invoke request
                    var request = await GetMessage(httpRequest);

                    //Log start of invocation
                    var authString = request.Headers.Authorization == null ? "not used" : request.Headers.Authorization.Scheme;
                    // Only the auth scheme is logged, never the token value.
                    GeneralExtensions2.LogMessage("Http start", new object[] { DateTime.UtcNow, httpRequest.ActionPath, authString, Thread.CurrentThread.ManagedThreadId, retryCount });

                    response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel).ConfigureAwait(false);

                    // A 401 response is returned without throwing, so the caller gets it instead
                    // of a retry.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        return new HttpResponseWrapper(response);
                    }
                    else if ((int)response.StatusCode >= (int)HttpStatusCode.BadRequest)
                    {
                        // Every other status of 400 or more throws here, which counts as a failed
                        // attempt and is retried.
                        response.EnsureSuccessStatusCode();
                    }

                    //Log end of invocation
                    GeneralExtensions2.LogMessage("Http finish", new object[] { DateTime.UtcNow, (int)response.StatusCode, httpRequest.ActionPath, Thread.CurrentThread.ManagedThreadId });

                    return new HttpResponseWrapper(response);
                }
                catch (Exception ex)
                {
                    // The failed response is disposed and cleared, so a later failure before
                    // SendAsync can't dispose it again.
                    response?.Dispose();
                    response = null;
                    // Rethrowing through ExceptionDispatchInfo keeps the original stack trace.
                    if (retryCount == 4 || cancel.IsCancellationRequested)
                        ExceptionDispatchInfo.Capture(ex).Throw();
                    // The delay ignores cancel, so a cancellation made during the wait is seen by
                    // the next SendAsync.
                    await Task.Delay(500);
                }
            }
        }
    }
}
