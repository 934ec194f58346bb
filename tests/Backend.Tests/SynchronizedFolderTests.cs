using System;
using System.IO;
using System.Linq;
using AldeVel.Models.Settings;
using Newtonsoft.Json.Linq;
using PublisherStandIn;
using Xunit;

namespace Backend.Tests
{
    [Collection("Service")]
    public class SynchronizedFolderTests : IDisposable
    {
        private readonly DirectoryInfo _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sync-" + Guid.NewGuid()));
        /// <summary>
        /// Placed in the program folder so the host meets it when it loads roles and plugins.
        /// </summary>
        private static readonly string Broken = Path.Combine(ServiceRun.Folder, "broken-role-plugin.dll");

        public void Dispose()
        {
            _folder.Delete(true);
            // File.Delete does nothing when the file is already gone.
            File.Delete(Broken);
        }

        /// <summary>
        /// Lists a folder's media as space-joined "name=checksum" pairs sorted by name, for example
        /// "a.txt=&lt;md5&gt; b.txt=&lt;md5&gt;". A "!" is appended when the metadata's
        /// OriginalMd5Checksum differs from Checksum. The read happens under server.Sync.
        /// </summary>
        private static string InFolder(StandInServer server, int folderId)
        {
            lock (server.Sync)
            {
                return string.Join(" ", server.Media.Where(m => (int)m["FolderId"] == folderId).OrderBy(m => (string)m["Name"])
                    .Select(m => m["Name"] + "=" + m["Checksum"] + (new SmartMetaData((string)m["MetaData"]["Data"]).GetSetting("OriginalMd5Checksum")?.Value == (string)m["Checksum"] ? "" : "!")));
            }
        }

        private void Write(string name, string text)
        {
            File.WriteAllText(Path.Combine(_folder.FullName, name), text);
            // Pushes the modification time one second ahead, so a rewrite soon after the previous
            // one still gets a newer timestamp.
            File.SetLastWriteTime(Path.Combine(_folder.FullName, name), DateTime.Now.AddSeconds(1));
        }

        /// <summary>
        /// A service-level event, unlike the data-source events posted with an identifier.
        /// </summary>
        private static string Send(StandInServer server, string eventType) =>
            ServiceRun.Admin(server, "POST", "events/service", new { eventType }).ToString();

        [Fact]
        public void UploadsNewReplacesChangedAndDeletesRemovedFilesThenStopsWhenTheDataSourceIsRemoved()
        {
            Write("a.txt", "one");
            Write("b.txt", "two");
            // A file that is no assembly, named like a role and a plugin, and an unreadable active flag
            // in the plugin's config are passed over.
            File.WriteAllText(Broken, "no assembly");
            using (var server = ServiceRun.FreshStandIn(pluginSettings: "\"IsActive\": { \"Name\": \"IsActive\", \"Category\": \"\", \"Value\": \"yes\" }"))
            using (ServiceRun.Start())
            {
                Wait.ForLog("Valvavel Sync is registered");
                // Single fails unless exactly one service with exactly one plugin has registered.
                var plugin = server.Services.Single()["Plugins"].Single();
                Assert.Equal(("Synchronized Folder", "MediaLibraryFolder"), ((string)plugin["ModuleName"], (string)plugin["DataType"]));
                Assert.True(new BaseSettings((string)plugin["SettingsTemplate"]).HasValue("Path", ""));

                // A one-second sync interval makes file changes show up within the polling waits.
                var dataSource = ServiceRun.Admin(server, "POST", "datasources", new { name = "Folder", path = _folder.FullName, synchFrequency = "00:00:01" });
                var identifier = (string)dataSource["Identifier"];
                var folderId = (int)dataSource["MediaLibraryFolder"]["Id"];
                // Tells the service to fetch its data sources, which picks up the new one.
                Send(server, "DataSourcesChanged");
                // Both files must arrive with no "!", so each file's recorded original checksum
                // matches its uploaded checksum.
                Wait.Until(() => InFolder(server, folderId) == $"a.txt={ServiceRun.Md5("one")} b.txt={ServiceRun.Md5("two")}");
                Assert.Contains(identifier, server.Hub.ConnectedDataSources.Single().Value);

                // One change, one deletion and one addition, matching the "1 uploaded, 1 changed,
                // 1 deleted" count checked below.
                Write("a.txt", "one, changed");
                File.Delete(Path.Combine(_folder.FullName, "b.txt"));
                Write("c.txt", "three");
                Wait.Until(() => InFolder(server, folderId) == $"a.txt={ServiceRun.Md5("one, changed")} c.txt={ServiceRun.Md5("three")}");
                Assert.True(server.Media.All(m => (bool)m["IsSynchronized"]));
                Assert.Contains(server.Hub.Calls, c => (string)c["Method"] == "AddLogEvent" && ((string)c["Arguments"][1]).Contains("1 uploaded, 1 changed, 1 deleted"));

                ServiceRun.Admin(server, "DELETE", "datasources/" + identifier, null);
                Send(server, "DataSourcesChanged");
                Wait.Until(() => !server.Hub.ConnectedDataSources.Single().Value.Contains(identifier));
                Wait.ForLog("DataSource removed successfully");
                Write("d.txt", "four");
                // Waits longer than two one-second sync intervals, so d.txt being absent shows
                // syncing has stopped.
                System.Threading.Thread.Sleep(2500);
                Assert.DoesNotContain("d.txt", InFolder(server, folderId));
            }
        }
    
        [Fact]
        public void SyncNowSyncsAtOnceDataSourceChangedReloadsAndServiceChangedHandsOnPluginSettings()
        {
            // The nested folder's file must not appear in the first sync, which expects only
            // x.txt.
            var second = Directory.CreateDirectory(Path.Combine(_folder.FullName, "second"));
            Write("x.txt", "x");
            File.WriteAllText(Path.Combine(second.FullName, "z.txt"), "z");
            using (var server = ServiceRun.FreshStandIn())
            using (ServiceRun.Start())
            {
                Wait.ForLog("Valvavel Sync is registered");
                // An hourly interval means only SyncNow triggers a sync within the test's
                // timeouts.
                var dataSource = ServiceRun.Admin(server, "POST", "datasources", new { name = "Folder", path = _folder.FullName, synchFrequency = "01:00:00" });
                var identifier = (string)dataSource["Identifier"];
                var folderId = (int)dataSource["MediaLibraryFolder"]["Id"];
                Send(server, "DataSourcesChanged");
                Wait.Until(() => server.Hub.ConnectedDataSources.Single().Value.Contains(identifier));

                ServiceRun.Admin(server, "POST", "events/datasource", new { eventType = "SyncNow", identifier });
                Wait.Until(() => InFolder(server, folderId) == $"x.txt={ServiceRun.Md5("x")}", 20);

                // Points the data source at the nested folder; the log line is awaited before
                // SyncNow so the sync uses the new path.
                ServiceRun.Admin(server, "PUT", "datasources/" + identifier, new { path = second.FullName });
                ServiceRun.Admin(server, "POST", "events/datasource", new { eventType = "DataSourceChanged", identifier });
                Wait.ForLog("updated from server");
                ServiceRun.Admin(server, "POST", "events/datasource", new { eventType = "SyncNow", identifier });
                // x.txt disappears because it lies outside the new path, leaving only z.txt.
                Wait.Until(() => InFolder(server, folderId) == $"z.txt={ServiceRun.Md5("z")}", 20);

                ServiceRun.Admin(server, "PUT", "services/" + server.Services.Single()["Identifier"] + "/plugins/Synchronized Folder/settings",
                    new JObject { ["RetryOnErrorInterval"] = "00:00:07" });
                Send(server, "ServiceChanged");
                Wait.Until(() => Wait.Read(Path.Combine(ServiceRun.Folder, "config", "synchronizedFolder.config")).Contains("00:00:07"));

                // A refused upload leaves no copy of the file behind.
                lock (server.Sync) server.Folders.RemoveAll(f => (int)f["Id"] == folderId);
                File.WriteAllText(Path.Combine(second.FullName, "new.txt"), "new");
                ServiceRun.Admin(server, "POST", "events/datasource", new { eventType = "SyncNow", identifier });
                Wait.ForLog("Failed to upload file: new.txt");
                // The temp folder inside the program folder holds no leftover copy of new.txt.
                Assert.Empty(Directory.GetFiles(Path.Combine(ServiceRun.Folder, "temp"), "*.txt"));
            }
        }
    }
}
