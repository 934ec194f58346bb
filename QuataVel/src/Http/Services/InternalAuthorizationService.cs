/*
 * Keeps a login usable for API calls. The constructor loads any stored token. CheckAuthorization
 * returns at once while that token is usable; otherwise, under a single-permit lock, it exchanges
 * the refresh token at connect/token, keeps the old refresh token if none comes back, and stores
 * the result. AccessToken always reads the token held in _smToken, so callers read it after
 * CheckAuthorization. Failures inside the refresh leave as ValvavelApiException.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using QuataVel.Exceptions;
using QuataVel.Http.Interface;
using QuataVel.Http.Models;
using QuataVel.Options;
using QuataVel.Helpers;

namespace QuataVel.Http.Services
{
    public class InternalAuthorizationService : IAuthorizationService
    {
        /// <summary>
        /// Logs under the ValvavelHttpClient logger name, so its entries appear with the HTTP
        /// client's.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ValvavelHttpClient));
 
        /// <summary>
        /// The relative "connect/token" resolves against BaseAddress. A BaseUrl without a trailing
        /// slash loses its last path segment in that resolution.
        /// </summary>
        private readonly HttpClient _identityHttpClient;
        private readonly IdentityOptions _identityOptions;
        private readonly TokensRepository _tokensRepository;
        /// <summary>
        /// Null means no login: every CheckAuthorization then tries a refresh and fails because
        /// there is no refresh token.
        /// </summary>
        private ValvavelToken _smToken;

        public string AccessToken => _smToken?.AccessToken;

        private readonly SemaphoreSlim _refreshLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Throws if identityOptions is null, or if BaseUrl is null or not an absolute URI.
        /// </summary>
        public InternalAuthorizationService(IdentityOptions identityOptions)
        {
            _identityHttpClient = new HttpClient { BaseAddress = new Uri(identityOptions.BaseUrl) };
            _identityOptions = identityOptions;
            _tokensRepository = new TokensRepository();
            _smToken = _tokensRepository.GetStoredToken();
        }

        /// <summary>
        /// Always returns null; its effect is replacing _smToken. For example, a token expiring in
        /// 90 seconds is not usable because of the two-minute margin in ValvavelToken, so a refresh
        /// runs.
        /// </summary>
        public async Task<ValvavelToken> CheckAuthorization(CancellationToken cancellationToken = default)
        {
            if (IsUsable())
            {
                return null;
            }

            // only one thread refreshes at a time; the rest see the new token once it is in
            await _refreshLock.WaitAsync(cancellationToken);

            try
            {
                // two callers may have got here between the first check and taking the lock
                if (IsUsable())
                {
                    return null;
                }

                var previousRefreshToken = _smToken?.RefreshToken;
                // GetTokenAsync throws when previousRefreshToken is null or empty, and that
                // ValvavelApiException passes through the first catch unchanged.
                var token = await GetTokenAsync(previousRefreshToken, cancellationToken);

                // a refresh without rotation returns no new refresh token, and the old one
                // is still the valid one
                if (string.IsNullOrEmpty(token.RefreshToken))
                {
                    token.RefreshToken = previousRefreshToken;
                }

                _smToken = token;
                Persist(_smToken);
            }
            catch (ValvavelApiException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Network, JSON and other failures inside the lock are logged and wrapped. A
                // cancellation while waiting for the lock happens before the try and is not
                // wrapped.
                Logger.Error("Failed to get new token", ex);

                throw new ValvavelApiException("Failed to get new token", ex);
            }
            finally
            {
                // Released in finally so that a failed refresh cannot leave later callers blocked
                // on WaitAsync.
                _refreshLock.Release();
            }

            return null;
        }

        private bool IsUsable()
        {
            return _smToken?.IsRelevant() ?? false;
        }

        private void Persist(ValvavelToken token)
        {
            if (token == null)
            {
                return;
            }

            try
            {
                _tokensRepository.StoreValvavelToken(token);
            }
            catch (Exception ex)
            {
                // if storing fails, the refreshed login is held in memory only and is lost
                // on the next restart, so this is logged rather than swallowed
                Logger.Error("The renewed login could not be stored. The service keeps running on the token it holds, but it has to be logged in again with the Valvavel Sync Wizard after a restart.", ex);
            }
        }

        /// <summary>
        /// Sends a refresh_token grant as form fields with the configured client id and scopes,
        /// then deserializes the JSON body into a ValvavelToken. A non-success status becomes a
        /// ValvavelApiException carrying the status number and the body, as in "400 from
        /// connect/token: " followed by the server's text.
        /// </summary>
        public async Task<ValvavelToken> GetTokenAsync(string refreshToken, CancellationToken cancellationToken = default)
        {
            Logger.Info("access_token is requested: internal");

            if (string.IsNullOrEmpty(refreshToken))
            {
                throw new ValvavelApiException("Failed to get new token. No refresh token exists");
            }

            var content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("client_id", _identityOptions.ClientId),
                new KeyValuePair<string, string>("refresh_token", refreshToken),
                new KeyValuePair<string, string>("grant_type", "refresh_token"),
                new KeyValuePair<string, string>("scope", _identityOptions.Scopes)
            });

            var response = await _identityHttpClient.PostAsync("connect/token", content, cancellationToken);
            Logger.Info($"access_token response status code: {response.StatusCode}");
            var responseData = await response.Content.ReadAsStringAsync();
            
            if (!response.IsSuccessStatusCode)
            {
                throw new ValvavelApiException($"{(int)response.StatusCode} from connect/token: {responseData}");
            }
            
            return JsonConvert.DeserializeObject<ValvavelToken>(responseData);
        }

    }
}
