/*
 * Defines generic wrappers for OData JSON responses. ListResult reads the @odata.context and
 * @odata.count members plus a value list, and SingleResult reads the context plus one value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Net.Http;

namespace Valvavel.Utils.Client
{
    internal class ListResult<T>
    {
        [JsonProperty(PropertyName = "@odata.context")]
        public string context;
        [JsonProperty(PropertyName = "@odata.count")]
        public long? count;
        #region public properties

        public List<T> value;
        #endregion
    }

    internal class SingleResult<T>
    {
        [JsonProperty(PropertyName = "@odata.context")]
        public string context;

        public T value;
    }
}
