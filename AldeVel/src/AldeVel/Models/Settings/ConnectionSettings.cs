/*
 * Holds database connection details: the server, the database name, a SQL login, and whether
 * Windows authentication is used instead. Id is marked as the key for data-annotation based
 * storage.
 */
using System.ComponentModel.DataAnnotations;

namespace AldeVel.Models.Settings
{
    public class ConnectionSettings
    {
        public ConnectionSettings() { }

        [Key]
        public int Id { get; set; }
        public string sqlUsername { get; set; }
        public string sqlPassword { get; set; }
        public string databaseName { get; set; }
        public string databaseServerName { get; set; }
        public bool useWindowsAuthentication { get; set; }
        public string type { get; set; }
    }
}
