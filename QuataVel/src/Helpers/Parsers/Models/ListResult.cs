/*
 * OData-style list envelope. Context and the optional Count map from the @odata fields, and Value
 * holds the items.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

// ReSharper disable InconsistentNaming

namespace QuataVel.Helpers.Parsers.Models
{
    public class ListResult<T>
    {
        [JsonProperty(PropertyName = "@odata.context")]
        public string Context;

        [JsonProperty(PropertyName = "@odata.count")]
        public long? Count;
        public List<T> Value;
    }
}
