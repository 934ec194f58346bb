/*
 * Sends authorized requests to the Valvavel API through one HttpClient bound to a base URL. Each
 * verb method builds a request and passes it to SendRequestAsync. That method first has the
 * authorization service renew the login if needed, then sends a fresh copy with the current bearer
 * token under a Polly retry policy. A non-success status other than 404 becomes
 * ValvavelApiException. Dispose releases only the HttpClient.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Polly;
using Polly.Retry;
using Polly.Extensions.Http;
using QuataVel.Exceptions;
using QuataVel.Http.Interface;

namespace QuataVel.Http
{
    public sealed class ValvavelHttpClient : IDisposable
    {
        public string AccessToken => _authorizationService.AccessToken;
        private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;
        private readonly HttpClient _httpClient;
        private readonly IAuthorizationService _authorizationService;

        public string Identifier { get; set; }
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ValvavelHttpClient));

        public ValvavelHttpClient(string identifier, IAuthorizationService authorizationService, Uri baseUrl)
        {
            Identifier = identifier;
            _authorizationService = authorizationService;

            _httpClient = new HttpClient {BaseAddress = baseUrl};
            _retryPolicy = CreateRetryPolicy();
        }

        /// <summary>
        /// Retries three times on transient failures, which in Polly means HttpRequestException,
        /// 5xx or 408. The waits are 2^attempt seconds plus 0 to 99 ms, so about 2, 4 and 8
        /// seconds: four attempts over roughly 14 seconds.
        /// </summary>
        internal static AsyncRetryPolicy<HttpResponseMessage> CreateRetryPolicy()
        {
            // a random jitter keeps concurrent retries from hitting the server at the same moment
            var jitterer = new Random();

            return HttpPolicyExtensions.HandleTransientHttpError()
                         .WaitAndRetryAsync(3, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))
                                                               + TimeSpan.FromMilliseconds(jitterer.Next(0, 100)));
        }

        /// <summary>
        /// The returned token is discarded, because the renewed login is read back through
        /// AccessToken.
        /// </summary>
        public async Task CheckAuthorization(CancellationToken cancellationToken = default)
        {
            await _authorizationService.CheckAuthorization(cancellationToken);
        }

        public async Task<HttpResponseMessage> GetAsync(string requestUrl, CancellationToken cancellationToken = default)
        {
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, requestUrl);
            return await SendRequestAsync(httpRequestMessage, cancellationToken);
        }

        public async Task<HttpResponseMessage> PostAsync(string requestUrl, HttpContent content, CancellationToken cancellationToken = default)
        {
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, requestUrl) { Content = content };
            return await SendRequestAsync(httpRequestMessage, cancellationToken);
        }

        public async Task<HttpResponseMessage> PutAsync(string requestUrl, HttpContent content, CancellationToken cancellationToken = default)
        {
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Put, requestUrl) { Content = content };
            return await SendRequestAsync(httpRequestMessage, cancellationToken);
        }

        public async Task<HttpResponseMessage> DeleteAsync(string requestUrl, HttpContent content, CancellationToken cancellationToken = default)
        {
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, requestUrl) { Content = content };
            return await SendRequestAsync(httpRequestMessage, cancellationToken);
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }

        /// <summary>
        /// Throws ValvavelApiException for any non-success status except 404, which comes back as a
        /// normal response.
        /// </summary>
        internal async Task<HttpResponseMessage> SendRequestAsync(HttpRequestMessage requestMessage, CancellationToken cancellationToken = default)
        {
            // The 60-second timeout applies only when the caller passes no token. A caller's token
            // replaces it rather than being linked to it, and each attempt is still bound by
            // HttpClient's default Timeout.
            using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60)))
            {
                var requestToken = cancellationToken == default ? timeout.Token : cancellationToken;
                HttpResponseMessage response = null;

                // Renewal runs once, before the retry loop, with the caller's token. A failed
                // renewal throws before anything is sent.
                await CheckAuthorization(cancellationToken);

                try
                {
                    response = await _retryPolicy.ExecuteAsync(async cToken =>
                    {
                        // a request message cannot be sent twice, so a fresh one is built on
                        // each attempt, otherwise every retry would throw
                        var attemptMessage = new HttpRequestMessage
                        {
                            Content = requestMessage.Content,
                            Method = requestMessage.Method,
                            RequestUri = requestMessage.RequestUri
                        };
                        // The token is read on every attempt, so a retry uses whatever AccessToken
                        // holds at that moment. Only the method, URI and content are carried over
                        // from requestMessage.
                        attemptMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _authorizationService.AccessToken);

                        return await _httpClient.SendAsync(attemptMessage, cToken);
                    },requestToken);

                    // 404 is a valid outcome for lookup calls (and Polly does not retry it), so
                    // it is left for the caller to interpret rather than turned into an error
                    if (response.StatusCode != HttpStatusCode.NotFound)
                    {
                        // The HttpRequestException thrown here is wrapped below. For example, a
                        // 500 that is still returned after all retries leaves as
                        // ValvavelApiException with StatusCode 500.
                        response.EnsureSuccessStatusCode();
                    }
                }
                catch (HttpRequestException httpRequestException)
                {
                    // If the send itself failed, response is still null and StatusCode is null.
                    // Timeouts and cancellations are not HttpRequestException and propagate
                    // unwrapped.
                    Logger.Error(string.Format("Failed to call API endpoint with URI: {0}; HttpMethod: {1}.", requestMessage.RequestUri, requestMessage.Method), httpRequestException);
                    // keep the status code too, so callers can tell failures apart
                    throw new ValvavelApiException(
                        string.Format("Failed to call API endpoint with URI: {0}; HttpMethod: {1}.", requestMessage.RequestUri, requestMessage.Method),
                        response?.StatusCode,
                        httpRequestException);
                }

                // A 404 is returned unread; the caller owns the response.
                return response;
            }
        }

    }
}
