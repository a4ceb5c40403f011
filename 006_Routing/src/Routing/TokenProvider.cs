/*
 * Caches one token fetched from a TextSource so that concurrent callers share a single fetch:
 * GetTokenAsync returns a cached token at once, and otherwise fetches through a one-slot
 * semaphore. RefreshAsync refetches without taking that semaphore, and a failed fetch sets
 * TokenUnavailable and leaves nothing cached.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zalvedor.Ucsx.Security;

namespace Routing
{
    internal class TokenProvider
    {
        private TextSource _source;
        private TextResult _idToken;
        private SemaphoreSlim _tokenLock = new SemaphoreSlim(1);

        public TokenProvider(TextSource source)
        {
            _source = source;
        }

        /// <summary>
        /// Used to indicate that a token is available
        /// </summary>
        public bool HasSessionID
        {
            get { return _idToken != null; }
        }

        public bool TokenUnavailable { get; private set; } = false;

        internal async Task<TextResult> GetTokenAsync()
        {
            // Don't worry if it has already been read by a previous call -- just return it again
            if (_idToken != null)
                return _idToken;

            await _tokenLock.WaitAsync();
            try
            {
                // The token is checked again after the wait, because another caller may have
                // fetched it while this one was waiting.
                return _idToken ?? await _getToken();
            }
            finally
            {
                _tokenLock.Release();
            }
        }

        private async Task<TextResult> _getToken()
        {
            // Clearing first means a failed fetch makes HasSessionID false instead of keeping the
            // old token.
            _idToken = null;
            try
            {
                _idToken = await _source.RunAsync();
                TokenUnavailable = false;
                return _idToken;
            }
            catch (Exception ex)
            {
                TokenUnavailable = true;
                throw new TokenUnavailableException(Properties.Resources.TokenServerNotReachable, ex);
            }
        }

        internal async Task RefreshAsync()
        {
            await _getToken();
        }
    }
}
