// Part of the publisher stand-in: the local routes under /standin/ that stand for the server's own
// UI, for a person (curl) or a test. Bodies and answers are JSON.
//   GET    state                          everything the stand-in holds (media without their bytes)
//   POST   datasources                    {"name","path","module"?,"synchFrequency"?,"service"?}: a data
//                                          source with its own media folder, settings from the plugin's template
//   PUT    datasources/{identifier}       {"name"?,"path"?,"synchFrequency"?}
//   DELETE datasources/{identifier}
//   PUT    services/{identifier}/settings {"Category#Name": "value", ...}; also
//          services/{identifier}/plugins/{module}/settings and services/{identifier}/roles/{name}/settings
//   POST   events/service                 {"eventType","service"?}: AddServiceEvent to the connected service
//   POST   events/datasource              {"eventType","identifier"}: AddDataSourceEvent to its service
//   PUT    forbid                         {"services": true|false}: answer 403 on /api/services
//   PUT    tokens                         {"lifetimeSeconds": n}: lifetime of new access tokens
//   POST   serviceversions?type=&version= the body is the package; GetLatestServiceVersion offers it
using System;
using System.Collections.Generic;
using System.Linq;
using AldeVel.Models.Settings;
using Newtonsoft.Json.Linq;

namespace PublisherStandIn
{
    public partial class StandInServer
    {
        private (int, string) Admin(string method, string route, Dictionary<string, string> query, byte[] body, string text)
        {
            var input = method == "GET" || method == "DELETE" || route == "serviceversions" || text.Trim() == "" ? new JObject() : JObject.Parse(text);
            var parts = route.Split('/');
            switch (method + " " + parts[0])
            {
                case "GET state":
                    return Json(new JObject
                    {
                        ["Services"] = new JArray(Services), ["DataSources"] = new JArray(DataSources), ["Folders"] = new JArray(Folders),
                        ["Media"] = new JArray(Media), ["ServiceVersions"] = new JArray(ServiceVersions), ["Hub"] = Hub.Describe(),
                        ["TokenRefreshes"] = Tokens.RefreshCount, ["ForbidServices"] = ForbidServices
                    });
                case "POST datasources":
                    return Json(AddDataSource(input));
                case "PUT datasources":
                case "DELETE datasources":
                    var dataSource = DataSources.FirstOrDefault(d => (string)d["Identifier"] == parts[1]);
                    if (dataSource == null) return (404, "");
                    if (method == "DELETE")
                    {
                        DataSources.Remove(dataSource);
                        return (200, "");
                    }
                    ChangeDataSource(dataSource, input);
                    return Json(dataSource);
                case "PUT services":
                    var owner = Services.FirstOrDefault(s => (string)s["Identifier"] == parts[1]);
                    if (owner != null && parts.Length == 5)
                    {
                        owner = (JObject)((JArray)owner[parts[2] == "plugins" ? "Plugins" : "Roles"])?
                            .FirstOrDefault(p => (string)p[parts[2] == "plugins" ? "ModuleName" : "Name"] == parts[3]);
                    }
                    if (owner == null) return (404, "");
                    var settings = new BaseSettings((string)owner["Settings"]?["Data"]);
                    foreach (var property in input.Properties())
                    {
                        settings.SetValue(property.Name, (string)property.Value);
                    }
                    owner["Settings"] = new JObject { ["Id"] = 0, ["Data"] = settings.Data };
                    return Json(owner);
                case "POST events":
                    var isService = parts[1] == "service";
                    var target = isService ? ServiceIdentifier((string)input["service"])
                        : (string)DataSources.FirstOrDefault(d => (string)d["Identifier"] == (string)input["identifier"])?["ServiceIdentifier"];
                    if (target == null) return (404, "");
                    var sent = Hub.Send(target, isService ? "AddServiceEvent" : "AddDataSourceEvent",
                        new JObject { ["Id"] = 0, ["EventType"] = input["eventType"], ["Identifier"] = isService ? target : (string)input["identifier"] });
                    return Json(new JObject { ["Connections"] = sent });
                case "PUT forbid":
                    ForbidServices = (bool)input["services"];
                    return (200, "");
                case "PUT tokens":
                    Tokens.AccessTokenLifetime = TimeSpan.FromSeconds((int)input["lifetimeSeconds"]);
                    return (200, "");
                case "POST serviceversions":
                    var id = _nextId++;
                    MediaBytes[id] = body;
                    var version = new JObject
                    {
                        ["Id"] = id, ["Type"] = query["type"], ["Version"] = query["version"], ["IsActive"] = true,
                        ["Media"] = new JObject { ["Id"] = id, ["Name"] = "package.msi", ["MediaUrl"] = Root + "files/" + id }
                    };
                    ServiceVersions.Add(version);
                    return Json(version);
            }
            return (404, "");
        }

        private string ServiceIdentifier(string given)
        {
            return given ?? (Services.Count == 1 ? (string)Services[0]["Identifier"] : null);
        }

        private JObject AddDataSource(JObject input)
        {
            var serviceIdentifier = ServiceIdentifier((string)input["service"]);
            var service = Services.First(s => (string)s["Identifier"] == serviceIdentifier);
            var module = (string)input["module"] ?? "Synchronized Folder";
            var plugin = ((JArray)service["Plugins"] ?? new JArray()).FirstOrDefault(p => (string)p["ModuleName"] == module);
            var folder = new JObject
            {
                ["Id"] = _nextId++, ["Identifier"] = Guid.NewGuid().ToString(), ["Name"] = (string)input["name"],
                ["IsDataSource"] = true, ["OwnerSiteIdentifier"] = SiteIdentifier
            };
            Folders.Add(folder);
            var dataSource = new JObject
            {
                ["Id"] = _nextId++, ["Identifier"] = Guid.NewGuid().ToString(), ["Module"] = module, ["IsActive"] = true,
                ["SynchFrequency"] = "00:00:30", ["ServiceIdentifier"] = serviceIdentifier, ["OwnerSiteIdentifier"] = SiteIdentifier,
                ["Settings"] = new JObject { ["Id"] = 0, ["Data"] = new BaseSettings((string)plugin?["SettingsTemplate"]).Data },
                ["MediaLibraryFolder"] = new JObject { ["Id"] = folder["Id"], ["Name"] = folder["Name"], ["Identifier"] = folder["Identifier"] }
            };
            DataSources.Add(dataSource);
            ChangeDataSource(dataSource, input);
            return dataSource;
        }

        private static void ChangeDataSource(JObject dataSource, JObject input)
        {
            if (input["name"] != null) dataSource["Name"] = input["name"];
            if (input["synchFrequency"] != null) dataSource["SynchFrequency"] = input["synchFrequency"];
            if (input["path"] != null)
            {
                var settings = new BaseSettings((string)dataSource["Settings"]["Data"]);
                settings.SetValue("Path", (string)input["path"]);
                dataSource["Settings"]["Data"] = settings.Data;
            }
        }
    }
}
