/*
 * Contract for exposing a bearer access token, renewing the login, and exchanging a refresh token
 * for a new ValvavelToken.
 */
using System.Threading;
using System.Threading.Tasks;
using QuataVel.Http.Models;

namespace QuataVel.Http.Interface
{
    public interface IAuthorizationService
    {
        string AccessToken { get; }
        Task<ValvavelToken> CheckAuthorization(CancellationToken cancellationToken = default);
        Task<ValvavelToken> GetTokenAsync(string refreshToken, CancellationToken cancellationToken = default);
    }
}
