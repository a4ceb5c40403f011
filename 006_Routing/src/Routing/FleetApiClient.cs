/*
 * Fetches vessel lists and position fixes over HTTP, sending every GET through one shared
 * HttpClient. Before each request the validator supplies a session whose URL and token are written
 * into the client's defaults. A 401 reply triggers a second validation and one retry. Fix queries
 * follow a paging header recursively and return all pages sorted by time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using GaldaNia.Web.APIData;

namespace Routing
{
	internal class FleetApiClient
	{
		private IAsyncValidator validator;

		/// <summary>
		/// Shared by all calls; its default headers are rewritten from the latest session before
		/// every request.
		/// </summary>
		private HttpClient httpClient;

		public FleetApiClient(IAsyncValidator validator)
		{
			this.validator = validator;
			this.httpClient = new HttpClient();
		}

		internal async Task<IEnumerable<VesselInfo>> GetVesselsAsync(CancellationToken cancelToken)
		{
			string url = ResourceStrings.GetString(469533);
			using (HttpResponseMessage response = await this.GetResponseAsync(this.httpClient, url, cancelToken))
			{
				// Throws on any non-success status, including a 401 that remained after the retry.
				response.EnsureSuccessStatusCode();
				return await response.Content.ReadAsAsync<IEnumerable<VesselInfo>>();
			}
		}

		internal async Task<IEnumerable<Fix>> GetFixes(int vesselId, int? afterId, CancellationToken cancelToken)
		{
			string requestUri = string.Format(ResourceStrings.GetString(469570), vesselId);
			if (afterId.HasValue)
			{
				requestUri += string.Format(ResourceStrings.GetString(469605), afterId.Value);
			}
			List<Fix> allResults = new List<Fix>();
			using (HttpResponseMessage response = await this.GetResponseAsync(this.httpClient, requestUri, cancelToken))
			{
				response.EnsureSuccessStatusCode();
				allResults.AddRange(await response.Content.ReadAsAsync<IEnumerable<Fix>>());
				// If the paging header is present, its first value becomes the next afterId and
				// the method calls itself. Each further page costs one request and one recursion
				// level, until a response lacks the header. A non-integer value makes int.Parse
				// throw.
				if (response.Headers.Contains(ResourceStrings.GetString(469614)))
				{
					string text = response.Headers.GetValues(ResourceStrings.GetString(469614)).First();
					allResults.AddRange(await this.GetFixes(vesselId, int.Parse(text), cancelToken));
				}
			}
			// Pages are merged before sorting, so the order by Time holds across all pages.
			IOrderedEnumerable<Fix> ordered = from fix in allResults
											  orderby fix.Time
											  select fix;
			return ordered;
		}

		internal async Task<IEnumerable<Fix>> GetFixes(int vesselId, DateTime from, DateTime? to, CancellationToken cancelToken)
		{
			string requestUri = string.Format(ResourceStrings.GetString(469657), vesselId, from.ToString(ResourceStrings.GetString(16625), CultureInfo.InvariantCulture));
			if (to.HasValue)
			{
				requestUri += ResourceStrings.GetString(4492) + to.Value.ToString(ResourceStrings.GetString(16625), CultureInfo.InvariantCulture);
			}
			List<Fix> allResults = new List<Fix>();
			using (HttpResponseMessage response = await this.GetResponseAsync(this.httpClient, requestUri, cancelToken))
			{
				response.EnsureSuccessStatusCode();
				allResults.AddRange(await response.Content.ReadAsAsync<IEnumerable<Fix>>());
				// Paging works as in the afterId overload, except the header value becomes the
				// next from. The same to is passed on, so every page keeps the same upper bound.
				if (response.Headers.Contains(ResourceStrings.GetString(469700)))
				{
					string text = response.Headers.GetValues(ResourceStrings.GetString(469700)).First();
					allResults.AddRange(await this.GetFixes(vesselId, DateTime.Parse(text, CultureInfo.InvariantCulture), to, cancelToken));
				}
			}
			IOrderedEnumerable<Fix> ordered = from fix in allResults
											  orderby fix.Time
											  select fix;
			return ordered;
		}

		private async Task<HttpResponseMessage> GetResponseAsync(HttpClient client, string url, CancellationToken cancelToken)
		{
			AuthSession session = await this.validator.ValidateAsync(false);
			FleetApiClient.ConfigureClient(client, session);
			HttpResponseMessage response = await client.GetAsync(url, cancelToken);
			// There is only one retry, and the second response is returned whatever its status.
			if (response.StatusCode == HttpStatusCode.Unauthorized)
			{
				session = await this.validator.ValidateAsync(true);
				FleetApiClient.ConfigureClient(client, session);
				response = await client.GetAsync(url, cancelToken);
			}
			return response;
		}

		/// <summary>
		/// The returned session is discarded, so the client's headers stay unchanged here.
		/// </summary>
		internal async Task EnsureAuthenticatedAsync()
		{
			await this.validator.ValidateAsync(true);
		}

		private static void ConfigureClient(HttpClient client, AuthSession session)
		{
			// BaseAddress comes from the first session only, so a later session with another
			// FleetUrl keeps the original address.
			if (client.BaseAddress == null)
			{
				client.BaseAddress = new Uri(session.FleetUrl);
			}
			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(ResourceStrings.GetString(384608), session.Token);
			// Clearing first leaves a single Accept entry even though the client is configured on
			// every request.
			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(ResourceStrings.GetString(384621)));
		}
	}
}
