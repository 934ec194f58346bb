using System;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace QuataVel.Helpers
{
    /// <summary>
    /// Finds the identity server root for a host from its public settings endpoint.
    /// </summary>
    public static class IssuerResolver
    {
        // Asking {protocol}://{host}/go/serversettings, which needs no login. The request is
        // bounded on purpose, so resolution cannot hang on an unresponsive host.
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

        public static async Task<string> ResolveAsync(string protocol, string host, CancellationToken cancellationToken = default)
        {
            string url = protocol + "://" + host + "/go/serversettings";

            try
            {
                using (var client = new HttpClient {Timeout = RequestTimeout})
                using (var response = await client.GetAsync(url, cancellationToken).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();

                    string responseAsString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    string idServerUrl = JObject.Parse(responseAsString)["idServerUrl"]?.Value<string>()?.Trim().TrimEnd('/');

                    // a Valvavel installation logs its users in against its own identity
                    // server, so the idServerUrl it announces is the root the token endpoint,
                    // the discovery document and the keys all hang off
                    if (string.IsNullOrEmpty(idServerUrl) ||
                        !Uri.TryCreate(idServerUrl, UriKind.Absolute, out Uri issuerUri) ||
                        (issuerUri.Scheme != Uri.UriSchemeHttps && issuerUri.Scheme != Uri.UriSchemeHttp))
                    {
                        throw new InvalidOperationException("the response has no valid idServerUrl");
                    }

                    return idServerUrl;
                }
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                throw new InvalidOperationException(
                    "Could not determine the identity server from " + url + ": " + ex.Message, ex);
            }
        }
    }
}
