/*
 * Pairs a data source identifier with a refresh token.
 */
namespace QuataVel.Http.Models
{
    public class UpdateDataSourceRefreshTokenModel
    {
        public string DataSourceIdentifier { get; set; }

        public string RefreshToken { get; set; }
    }
}
