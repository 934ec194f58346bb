using System;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;
using QuataVel.Exceptions;
using QuataVel.Helpers.Convertors;
using QuataVel.Helpers.Parsers.Models;

namespace QuataVel.Helpers.Parsers
{
    /// <summary>
    /// Deserializes response bodies, turning any JSON failure into a ValvavelApiException that
    /// describes the response.
    /// </summary>
    internal sealed class StringContentParser : IHttpResponseParser
    {
        public StringContentParser()
        {
            // This replaces the process-wide JsonConvert defaults, so every JsonConvert call
            // elsewhere uses these settings as well.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                Converters =
                {
                    new IsoTimeSpanConverter(),
                    new Newtonsoft.Json.Converters.StringEnumConverter()
                }
            };
        }

        public async Task<TResult> ParseAsync<TResult>(HttpResponseMessage message)
        {
            var responseString = await message.Content.ReadAsStringAsync();

            try
            {
                return JsonConvert.DeserializeObject<TResult>(responseString);
            }
            catch (JsonException e)
            {
                // JsonSerializationException is a JsonException, so one clause covers both.
                // A common cause is a host that is not the API at all, such as a web sign-in
                // page that comes back 200 with text/html.
                throw new ValvavelApiException(BuildParseErrorMessage(message, responseString), e);
            }
        }

        /// <summary>
        /// Reads the Value of the envelope; an empty body deserializes to null and is reported as
        /// a ValvavelApiException too.
        /// </summary>
        public async Task<TResult> ParseSingleResultAsync<TResult>(HttpResponseMessage message)
        {
            var responseString = await message.Content.ReadAsStringAsync();

            try
            {
                var parsedContent = JsonConvert.DeserializeObject<SingleResult<TResult>>(responseString);
                return parsedContent != null ? parsedContent.Value : throw new ValvavelApiException(BuildParseErrorMessage(message, responseString));
            }
            catch (JsonException e)
            {
                throw new ValvavelApiException(BuildParseErrorMessage(message, responseString), e);
            }
        }

        public async Task<ListResult<TResult>> ParseListResultAsync<TResult>(HttpResponseMessage message)
        {
            var responseString = await message.Content.ReadAsStringAsync();

            try
            {
                return JsonConvert.DeserializeObject<ListResult<TResult>>(responseString);
            }
            catch (JsonException e)
            {
                throw new ValvavelApiException(BuildParseErrorMessage(message, responseString), e);
            }
        }

        private static string BuildParseErrorMessage(HttpResponseMessage message, string content)
        {
            var contentType = message.Content?.Headers?.ContentType?.MediaType;
            // Keeps the first 200 characters on one line so the log message stays short and
            // readable.
            var preview = content == null ? "<null>" : content.Substring(0, Math.Min(content.Length, 200)).Replace("\r", " ").Replace("\n", " ");

            // Naming the host's answer is what turns this from "a parse failure" into something
            // an operator can act on.
            var hint = contentType != null && !contentType.Contains("json")
                ? $" The response was \"{contentType}\", not JSON - check that the configured host points at the Valvavel API and not the web UI."
                : string.Empty;

            return $"Failed to parse response content from request {message.RequestMessage?.RequestUri} " +
                   $"(status {(int)message.StatusCode} {message.StatusCode}, content-type {contentType ?? "unknown"})." +
                   $"{hint} Response starts with: {preview}";
        }
    }
}
