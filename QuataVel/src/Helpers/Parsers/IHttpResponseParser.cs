/*
 * Contract for turning an HTTP response body into a typed object, into the Value of a
 * single-result envelope, or into a list envelope.
 */
using System.Threading.Tasks;
using QuataVel.Helpers.Parsers.Models;
using System.Net.Http;

namespace QuataVel.Helpers.Parsers
{
    public interface IHttpResponseParser
    {
        Task<TResult> ParseAsync<TResult>(HttpResponseMessage message);
        Task<TResult> ParseSingleResultAsync<TResult>(HttpResponseMessage message);
        Task<ListResult<TResult>> ParseListResultAsync<TResult>(HttpResponseMessage message);
    }
}
