/*
 * Reads a digest from custom response headers as uppercase hex, preferring the response header
 * over the content header, and sets an HttpClient base address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace Routing
{
   
        internal static class HttpResponseExtensions
        {
            public static string GetHeaderMd5(this HttpResponseMessage response)
            {
                IEnumerable<string> headerValues;
                if (response.Headers.TryGetValues("Ixrario-Customer", out headerValues))
                {
                    var value = headerValues.First();

                    // The four-character prefix is removed and the rest is base64-decoded, so
                    // bytes 0x0A and 0xFF yield 0AFF. A value without the prefix throws.
                    if (value.StartsWith("hex:"))
                        return BitConverter.ToString(Convert.FromBase64String(value.Substring(4))).Replace("-", "");

                    throw new Exception("Ixrario-Customer is not prefixed by hex:");
                }
                return string.Empty;
            }

            public static string GetContentHeaderMd5(this HttpResponseMessage response)
            {
                IEnumerable<string> headerValues;
                if (response.Content.Headers.TryGetValues("Ixrario-Customer-Content", out headerValues))
                {
                    // Same decoding with no prefix check, using only the first header value.
                    return BitConverter.ToString(Convert.FromBase64String(headerValues.First())).Replace("-", "");
                }
                return string.Empty;
            }

            public static string GetResponseMd5(this HttpResponseMessage response)
            {
                var headerValue = GetHeaderMd5(response);
                // An empty string from the first header means it is absent, so the content header
                // is tried; the result is empty again if neither header exists.
                if (string.IsNullOrEmpty(headerValue))
                    headerValue = GetContentHeaderMd5(response);
                return headerValue;
            }

            public static void SetBaseAddress(this HttpClient client, string server)
            {
                // Exactly one trailing slash keeps the last path segment when relative URIs
                // resolve against the base.
                server = server.TrimEnd('/') + "/";
                client.BaseAddress = new Uri(server);
            }
        }
   
}
