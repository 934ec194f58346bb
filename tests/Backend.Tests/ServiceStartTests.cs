/*
 * Checks a console start without a stored login. The host logs its startup, loads the Input role,
 * fails to refresh a token, waits for the connection, adds an identifier to service.config and
 * keeps the extra setting, and logs the role stop once disposed.
 */
using System.IO;
using Xunit;

namespace Backend.Tests
{
    [Collection("Service")]
    public class ServiceStartTests
    {
        [Fact]
        public void ConsoleStartWithoutLoginWritesConfigLogsLoadsTheRoleAndWaitsUntilStopped()
        {
            // Without sign-in no refresh token exists; the extra setting starts with a comma
            // because FreshStandIn appends it as is.
            using (ServiceRun.FreshStandIn(signIn: false, "," + ServiceRun.Setting("AutoprovisioningTokenSettings", "AutoProvisioningScopes", "sts provisioning")))
            using (ServiceRun.Start())
            {
                Wait.ForLog("Will wait for connection to be ready before starting role: Input");

                var log = Wait.Read(ServiceRun.Log);
                Assert.Contains("Logger initialized and started with Log level: INFO", log);
                Assert.Contains("Loaded role with name Input", log);
                Assert.Contains("Failed to get new token. No refresh token exists", log);
                var config = File.ReadAllText(Path.Combine(ServiceRun.Folder, "config", "service.config"));
                Assert.Contains("\"Service#Identifier\"", config);
                Assert.Contains("\"sts provisioning\"", config);
            }
            // Runs after the using block has disposed the host, so this checks the stop path.
            Wait.ForLog("Stopping role:Input");
        }
    }
}
