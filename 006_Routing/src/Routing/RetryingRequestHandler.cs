/*
 * Runs a request through an attempt method that subclasses supply, trying up to five times with
 * growing waits between tries. If a request not using the primary token comes back unauthorized,
 * the token is refreshed before the next try. The first successful session is returned, and
 * otherwise the last session's status picks the exception.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Zalvedor.Ucsx.Security;

namespace Routing
{
    internal abstract class RetryingRequestHandler : IAsyncLoader
    {
        internal abstract Task<ITransferSession> ExecuteAttemptAsync(ApiRequest request, CancellationToken cancellationToken);

        internal RetryingRequestHandler(TextSource source)
        {
            InitializeTokenHolder(source);
        }

        protected void InitializeTokenHolder(TextSource source)
        {
            TokenHolder = new TokenProvider(source);
        }

        protected TokenProvider TokenHolder { get; private set; }

        protected TimeSpan ComputeBackoff(int attempt)
        {
            if (attempt == 1)
                return TimeSpan.Zero;
            // The first retry starts at once, and later ones double: attempt 2 waits 2 seconds, 3
            // waits 4, and 4 waits 8.
            return TimeSpan.FromSeconds(0.5 * (1 << attempt));
        }

        protected int MaxAttempts
        {
            get { return 5; }
        }

        async Task<ITransferSession> IAsyncLoader.LoadAsync(ApiRequest request, CancellationToken cancellationToken)
        {
            ITransferSession session = null;

            // Attempts run from 0 to 4, giving five tries in all.
            for (var attempt = 0;
                attempt < MaxAttempts;
                attempt++)
            {
                if (attempt > 0)
                    await Task.Delay(ComputeBackoff(attempt)).ConfigureAwait(false);

                session = await ExecuteAttemptAsync(request, cancellationToken).ConfigureAwait(false);

                if (request.UseToken != Kind.Primary && session.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // The next try still waits out its normal backoff.
                    await TokenHolder.RefreshAsync();
                    continue;
                }

                if (session.IsSuccess)
                    return session;
            }

            // The session here is the result of the last try.
            if (request.UseToken != Kind.Primary && session.StatusCode == HttpStatusCode.Unauthorized)
                throw new InvalidTokenException(ResourceStrings.GetString(467765));

            // The failed session is cancelled before the error is raised.
            session.Cancel();
            throw new InvalidOperationException(ResourceStrings.GetString(467866));
        }
    }
}
