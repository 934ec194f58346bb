/*
 * Declares database settings: type, credentials, an MS SQL connection string, and flags for
 * startup upgrade and Windows authentication.
 */
namespace Valvavel.Contracts.Server
{
	public interface IDatabaseSettings
	{
		string DatabaseType { get; set; }

		string Username { get; set; }

		string Password { get; set; }

		string MsSql2008ConnectionString { get; set; }

		bool UpgradeDatabaseAtStartup { get; set; }

		bool UseWindowsAuthentication { get; set; }
	}
}
