namespace Valvavel.Shared.Models.Server.MetaData.Out
{
    /// <summary>
    /// Smartdata that must be defined by the API request maker (takes them from context)
    /// </summary>
    public class MetaDataModel
    {
        /// <summary>
        /// Holds metadata still in serialized form.
        /// </summary>
        public string JsonData { get; set; }
    }
}
