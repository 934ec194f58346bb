/*
 * OData-style envelope: Context maps from @odata.context and Value holds the payload.
 */
using Newtonsoft.Json;

// ReSharper disable InconsistentNaming

namespace QuataVel.Helpers.Parsers.Models
{
    public class SingleResult<T>
    {
        [JsonProperty(PropertyName = "@odata.context")]
        public string Context;

        public T Value;

    }
}
