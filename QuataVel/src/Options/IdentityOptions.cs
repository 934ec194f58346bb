namespace QuataVel.Options
{
    /// <summary>
    /// Settings for signing in at the identity service. Values are stored as given, with no
    /// validation; callers supply the service url, client id and scope list.
    /// </summary>
    public sealed class IdentityOptions
    {
        #region Constructors

        public IdentityOptions(string baseUrl, string clientId, string scopes)
        {
            BaseUrl = baseUrl;
            ClientId = clientId;
            Scopes = scopes;
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// The Identity Security Service url.
        /// </summary>
        public string BaseUrl { get; set; }

        /// <summary>
        /// The client id used at the identity service.
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// List of resources for which the returned access token may be accessed.
        /// </summary>
        public string Scopes { get; set; }

        #endregion Public Properties
    }
}
