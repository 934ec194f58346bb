using System;
using System.IO;
using System.Linq;
using AldeVel.Models.Settings;
using Newtonsoft.Json.Linq;
using PublisherStandIn;
using QuataVel.Helpers;
using Xunit;

namespace Backend.Tests
{
    [Collection("Service")]
    public class PublisherConnectionTests
    {
        /// <summary>
        /// Reads a config file that the running service writes into the config folder under its own
        /// folder.
        /// </summary>
        private static string Config(string file) => File.ReadAllText(Path.Combine(ServiceRun.Folder, "config", file));

        [Fact]
        public void SignsInRefreshesTheStoredLoginAndRegistersThenUpdatesOnTheNextStart()
        {
            using (var server = ServiceRun.FreshStandIn(signIn: false))
            {
                server.Tokens.AccessTokenLifetime = TimeSpan.FromSeconds(60);
                Program.SignIn(new Uri(server.Root).Port, "sync@example.com");
                var firstRefreshToken = new TokensRepository().GetStoredToken().RefreshToken;
                using (ServiceRun.Start())
                {
                    Wait.ForLog("Valvavel Sync is registered");
                }
                var service = server.Services.Single();
                // RefreshCount only grows on the refresh_token grant, so this shows the service
                // traded its stored refresh token at least once.
                Assert.True(server.Tokens.RefreshCount > 0);
                System.Runtime.Caching.MemoryCache.Default.Remove("token");
                // TokenService removes each used refresh token and issues a new one, so after a
                // refresh the stored token must differ from the one stored at sign-in.
                Assert.NotEqual(firstRefreshToken, new TokensRepository().GetStoredToken().RefreshToken);
                Assert.Equal("Input", (string)service["Roles"].Single()["Name"]);
                Assert.StartsWith("<RSAKeyValue>", (string)service["RsaEncryptionPublicKey"]);
                var settings = new BaseSettings((string)service["Settings"]["Data"]);
                Assert.Equal("127.0.0.1", settings.GetValue("ServerConnection#Host"));
                // The settings sent at registration carry ServerConnection#Host but not
                // Service#Identifier.
                Assert.False(settings.HasValue("Identifier", "Service"));

                using (ServiceRun.Start())
                {
                    Wait.Until(() => !ReferenceEquals(server.Services.Single(), service));
                }
                Assert.Equal((int)service["Id"], (int)server.Services.Single()["Id"]);
                Assert.DoesNotContain("Valvavel Sync is registered", Wait.Read(ServiceRun.Log));
            }
        }
    
        [Fact]
        public void ServiceEventsUpdateTheConfigAndRoleSettingsAndPauseAndResumeTheService()
        {
            using (var server = ServiceRun.FreshStandIn())
            using (var run = ServiceRun.Start())
            {
                Wait.ForLog("Valvavel Sync is registered");
                var services = "services/" + server.Services.Single()["Identifier"];
                ServiceRun.Admin(server, "PUT", services + "/settings", new JObject { ["Service#ServerCheckInterval"] = "00:00:02" });
                ServiceRun.Admin(server, "PUT", services + "/roles/Input/settings", new JObject { ["Role#IsActive"] = "False" });

                Send(server, "ServiceChanged");
                Wait.Until(() => Config("service.config").Contains("\"00:00:02\""));
                Wait.Until(() => Config("inputRole.config").Contains("\"False\""));
                Assert.Contains("\"Identifier\"", Config("BelsaZa.config"));

                Send(server, "TurnOffServerStatus");
                Wait.Until(() => !run.ServiceStatus);
                Send(server, "TurnOnServerStatus");
                Wait.Until(() => run.ServiceStatus);
            }
        }

        [Fact]
        public void ARefusedRefreshTokenIsLoggedWithTheAnswerAndNothingConnects()
        {
            using (var server = ServiceRun.FreshStandIn(signIn: false))
            {
                // A separate TokenService with a negative lifetime issues a token pair that the
                // test server's own TokenService never saw. The stored refresh token is therefore
                // unknown there, and the refresh_token grant answers 400 with invalid_grant.
                var stale = new TokenService { AccessTokenLifetime = TimeSpan.FromSeconds(-1) }.Grant(
                    new System.Collections.Generic.Dictionary<string, string> { ["grant_type"] = "password", ["username"] = "x@example.com" });
                new TokensRepository().StoreValvavelToken(new QuataVel.Http.Models.ValvavelToken((string)stale["access_token"], (string)stale["refresh_token"]));
                using (ServiceRun.Start())
                {
                    Wait.ForLog("Will wait for connection to be ready before starting role: Input");
                }
                Assert.Contains("400 from connect/token: {\"error\":\"invalid_grant\"}", Wait.Read(ServiceRun.Log));
                Assert.Empty(server.Services);
            }
        }

        [Fact]
        public void ARefusedRegistrationBacksOffInsteadOfRetryingAtOnceAndAnEventMeanwhileDoesNotEndIt()
        {
            using (var server = ServiceRun.FreshStandIn())
            {
                server.ForbidServices = true;
                using (ServiceRun.Start())
                {
                    Wait.ForLog("Trying again at");
                    // The event is sent while registration is still refused; the ban is then
                    // lifted and registration must still finish, so the event did not end the
                    // back-off loop.
                    System.Threading.Thread.Sleep(3000);
                    var identifier = new BaseSettings(Config("service.config")).GetValue("Identifier", "Service");
                    Assert.Equal(1, server.Hub.Send(identifier, "AddServiceEvent", JObject.Parse("{'EventType':'DataSourcesChanged'}")));
                    server.ForbidServices = false;
                    Wait.ForLog("Valvavel Sync is registered");
                }
                var log = Wait.Read(ServiceRun.Log);
                var line = log.Split('\n').Single(l => l.Contains("The server refused to look up this computer's service"));
                // The logged time is read from characters 11 to 18 of the line, and the retry time
                // from the eight characters after "Trying again at ". Adding a day and taking
                // seconds modulo 86400 copes with midnight: logged 23:59:50 (86390 s) and retry
                // 00:00:25 (25 s) give 25 - 86390 + 86400 = 35, which is at least 29.
                var loggedAt = TimeSpan.Parse(line.Substring(11, 8));
                var retryAt = TimeSpan.Parse(line.Substring(line.IndexOf("Trying again at ") + 16, 8));
                Assert.True((retryAt - loggedAt + TimeSpan.FromDays(1)).TotalSeconds % 86400 >= 29, line);
                Assert.Single(server.Services);
            }
        }

        [Fact]
        public void AStoredLoginIsTheOneReadBack()
        {
            // Two logins are stored one after the other, and after each store the newest refresh
            // token must be the one read back.
            var tokens = new TokensRepository();
            var service = new TokenService();
            foreach (var email in new[] { "first@example.com", "second@example.com" })
            {
                var grant = service.Grant(new System.Collections.Generic.Dictionary<string, string> { ["grant_type"] = "password", ["username"] = email });
                tokens.StoreValvavelToken(new QuataVel.Http.Models.ValvavelToken((string)grant["access_token"], (string)grant["refresh_token"]));
                Assert.Equal((string)grant["refresh_token"], tokens.GetStoredToken().RefreshToken);
            }
        }

        private static void Send(StandInServer server, string eventType)
        {
            // Posts the event to /standin/events/service and expects the answer's Connections to
            // be 1, which means one connected client received it.
            Assert.Equal(1, (int)ServiceRun.Admin(server, "POST", "events/service", new { eventType })["Connections"]);
        }
    }
}
