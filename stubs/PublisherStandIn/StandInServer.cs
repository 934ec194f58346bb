// Part of the publisher stand-in: the HTTP server, the API the service calls, the media library and
// the local routes under /standin/ through which a person or a test plays the server's own UI.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using AldeVel.Models.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PublisherStandIn
{
    public partial class StandInServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();
        private int _nextId = 1;

        /// <summary>Held while the stand-in changes or reads its state.</summary>
        public object Sync => _lock;
        public string Root { get; }
        public TokenService Tokens { get; } = new TokenService();
        public Realtime Hub { get; } = new Realtime();
        public string SiteIdentifier { get; } = Guid.NewGuid().ToString();

        public List<JObject> Services { get; } = new List<JObject>();
        public List<JObject> DataSources { get; } = new List<JObject>();
        public List<JObject> Folders { get; } = new List<JObject>();
        public List<JObject> Media { get; } = new List<JObject>();
        public Dictionary<int, byte[]> MediaBytes { get; } = new Dictionary<int, byte[]>();
        public List<JObject> ServiceVersions { get; } = new List<JObject>();

        /// <summary>Answer 403 to every look-up, creation and update of a service.</summary>
        public bool ForbidServices { get; set; }

        public StandInServer(int port)
        {
            Root = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Root);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); }
                    catch (Exception) { return; }
                    new Thread(() => Serve(context)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true, Name = "Stand-in listener" }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            var path = Uri.UnescapeDataString(request.Url.AbsolutePath);
            var query = request.QueryString.AllKeys.Where(k => k != null).ToDictionary(k => k, k => request.QueryString[k]);
            byte[] body;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }
            if (path.StartsWith("/files/"))
            {
                byte[] file;
                lock (_lock) MediaBytes.TryGetValue(int.TryParse(path.Substring(7), out var fileId) ? fileId : -1, out file);
                Answer(context, file == null ? 404 : 200, file ?? new byte[0], "application/octet-stream");
                return;
            }
            int status;
            string answer;
            try
            {
                (status, answer) = Route(request.HttpMethod, path, query, body, request.ContentType, request.Headers["Authorization"]);
            }
            catch (Exception e)
            {
                (status, answer) = (500, JsonConvert.SerializeObject(e.Message));
            }
            Answer(context, status, Encoding.UTF8.GetBytes(answer ?? ""), "application/json; charset=utf-8");
        }

        private static void Answer(HttpListenerContext context, int status, byte[] bytes, string contentType)
        {
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = contentType;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client went away.
            }
        }

        private static (int, string) Json(JToken token) => (200, token.ToString(Formatting.None));

        private (int, string) Route(string method, string path, Dictionary<string, string> query, byte[] body, string contentType, string authorization)
        {
            var text = Encoding.UTF8.GetString(body);
            if (method == "POST" && path == "/connect/token")
            {
                var grant = Tokens.Grant(Form(text));
                return grant == null ? (400, "{\"error\":\"invalid_grant\"}") : Json(grant);
            }
            if (path.StartsWith("/standin/"))
            {
                lock (_lock) return Admin(method, path.Substring(9), query, body, text);
            }
            if (!Tokens.IsAuthorized(authorization))
            {
                return (401, "{\"error\":\"unauthorized\"}");
            }
            if (path.StartsWith("/valvavelserver10/realtime/"))
            {
                var answer = Hub.Handle(path.Substring(path.LastIndexOf('/') + 1), query, Form(text));
                return answer == null ? (400, "") : Json(answer);
            }
            lock (_lock) return Api(method, path, query, body, text, contentType);
        }

        private (int, string) Api(string method, string path, Dictionary<string, string> query, byte[] body, string text, string contentType)
        {
            query.TryGetValue("identifier", out var identifier);
            query.TryGetValue("$expand", out var expand);
            Match m;
            if (path.StartsWith("/api/services") && ForbidServices)
            {
                return (403, "{\"error\":\"forbidden\"}");
            }
            if (method == "GET" && path == "/api/services(0)")
            {
                var service = Services.FirstOrDefault(s => (string)s["Identifier"] == identifier);
                return service == null ? (404, "") : Json(Project(service, expand));
            }
            if (method == "POST" && path == "/api/services")
            {
                var service = JObject.Parse(text);
                service["Id"] = _nextId++;
                Services.Add(service);
                return Json(Project(service, expand));
            }
            if (method == "PUT" && (m = Regex.Match(path, @"^/api/services\((\d+)\)$")).Success)
            {
                var index = Services.FindIndex(s => (int)s["Id"] == int.Parse(m.Groups[1].Value));
                if (index < 0) return (404, "");
                var service = JObject.Parse(text);
                service["Id"] = Services[index]["Id"];
                Services[index] = service;
                return (200, "");
            }
            if (method == "GET" && path == "/api/services(0)/DataSources")
            {
                return Json(new JObject { ["value"] = new JArray(DataSources.Where(d => (string)d["ServiceIdentifier"] == identifier).Select(d => Project(d, expand))) });
            }
            if (method == "GET" && path == "/api/datasources(0)")
            {
                var dataSource = DataSources.FirstOrDefault(d => (string)d["Identifier"] == identifier);
                return dataSource == null ? (404, "") : Json(Project(dataSource, expand ?? "MediaLibraryFolder,Service,Settings"));
            }
            if (method == "GET" && (m = Regex.Match(path, @"^/api/mediafolders\((\d+)\)$")).Success)
            {
                var folder = Folders.FirstOrDefault(f => (int)f["Id"] == int.Parse(m.Groups[1].Value));
                return folder == null ? (404, "") : Json(Project(folder, expand));
            }
            if (method == "DELETE" && (m = Regex.Match(path, @"^/api/media\((\d+)\)$")).Success)
            {
                return DeleteMedia(int.Parse(m.Groups[1].Value)) ? (200, "") : (404, "");
            }
            if (method == "POST" && path == "/file/upload")
            {
                return Upload(body, contentType);
            }
            if ((m = Regex.Match(path, @"^/api/v2/sites/([^/]+)/media/([^/]+)(/.*)?$")).Success)
            {
                var media = Media.FirstOrDefault(x => (string)x["Identifier"] == m.Groups[2].Value && (string)x["OwnerSiteIdentifier"] == m.Groups[1].Value);
                if (media == null) return (404, "");
                switch (method + " " + m.Groups[3].Value)
                {
                    case "GET ":
                        return Json(new JObject
                        {
                            ["Id"] = media["Id"], ["Identifier"] = media["Identifier"], ["Name"] = media["Name"], ["OwnerSiteIdentifier"] = media["OwnerSiteIdentifier"],
                            ["ConversionStatus"] = media["ConversionStatus"], ["Checksum"] = media["Checksum"], ["Size"] = media["Size"],
                            ["Extension"] = media["Extension"], ["ModifiedDate"] = media["ModifiedDate"], ["MediaUrl"] = media["MediaUrl"]
                        });
                    case "GET /conversion-status":
                        return Json(media["ConversionStatus"]);
                    case "PUT /mark-synchronized":
                        media["IsSynchronized"] = true;
                        return (200, "");
                    case "PUT /metadata/md5-checksum":
                        var metaData = new SmartMetaData((string)media["MetaData"]["Data"]);
                        metaData.SetValue("OriginalMd5Checksum", (string)JObject.Parse(text)["Checksum"]);
                        media["MetaData"]["Data"] = metaData.Data;
                        return (200, "");
                }
            }
            if (method == "GET" && (m = Regex.Match(path, @"^/api/serviceversions/Service\.GetLatestServiceVersion\(type='([^']*)'\)$")).Success)
            {
                var version = ServiceVersions.Where(v => (string)v["Type"] == m.Groups[1].Value)
                    .OrderByDescending(v => new Version((string)v["Version"])).FirstOrDefault();
                return version == null ? (404, "") : Json(version);
            }
            return (404, "");
        }

        /// <summary>
        /// The entity as the API answers it: without $expand only its plain values, with it also
        /// the navigations named at the top level of the expand.
        /// </summary>
        private JObject Project(JObject entity, string expand)
        {
            var names = new HashSet<string>(TopLevel(expand ?? ""), StringComparer.OrdinalIgnoreCase);
            var result = new JObject();
            foreach (var property in entity.Properties())
            {
                if (property.Value is JObject || property.Value is JArray ? names.Contains(property.Name) : property.Name != "ServiceIdentifier" && property.Name != "FolderId")
                {
                    result[property.Name] = property.Value.DeepClone();
                }
            }
            if (names.Contains("DataSources") && Services.Contains(entity))
            {
                result["DataSources"] = new JArray(DataSources.Where(d => (string)d["ServiceIdentifier"] == (string)entity["Identifier"]).Select(d => Project(d, null)));
            }
            if (names.Contains("Service") && DataSources.Contains(entity))
            {
                var service = Services.FirstOrDefault(s => (string)s["Identifier"] == (string)entity["ServiceIdentifier"]);
                result["Service"] = service == null ? null : Project(service, null);
            }
            if (names.Contains("Media") && Folders.Contains(entity))
            {
                result["Media"] = new JArray(Media.Where(x => (int)x["FolderId"] == (int)entity["Id"]).Select(x => Project(x, "MetaData,Children")));
            }
            return result;
        }

        private static IEnumerable<string> TopLevel(string expand)
        {
            var depth = 0;
            var name = new StringBuilder();
            foreach (var c in expand + ",")
            {
                if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (c == ',' && depth == 0) { yield return name.ToString().Trim(); name.Clear(); }
                else if (depth == 0) name.Append(c);
            }
        }

        private bool DeleteMedia(int id)
        {
            MediaBytes.Remove(id);
            return Media.RemoveAll(x => (int)x["Id"] == id) > 0;
        }

        /// <summary>
        /// Stores the uploaded file in its folder as a new media item; with replaceMediaId the new
        /// item takes the place of that one, which is deleted.
        /// </summary>
        private (int, string) Upload(byte[] body, string contentType)
        {
            var parts = Multipart.Parse(body, contentType);
            var fields = parts.Where(p => p.FileName == null).ToDictionary(p => p.Name, p => Encoding.UTF8.GetString(p.Content));
            var file = parts.FirstOrDefault(p => p.FileName != null);
            if (file == null || !fields.TryGetValue("destinationFolderId", out var folderId) || Folders.All(f => (int)f["Id"] != int.Parse(folderId)))
            {
                return (400, "{\"error\":\"a file and a known destinationFolderId are needed\"}");
            }
            if (fields.TryGetValue("replaceMediaId", out var replace))
            {
                DeleteMedia(int.Parse(replace));
            }
            var id = _nextId++;
            var now = DateTimeOffset.UtcNow;
            string md5;
            using (var hash = MD5.Create()) md5 = BitConverter.ToString(hash.ComputeHash(file.Content)).Replace("-", "").ToLowerInvariant();
            var media = new JObject
            {
                ["Id"] = id, ["Identifier"] = Guid.NewGuid().ToString(), ["OwnerSiteIdentifier"] = SiteIdentifier,
                ["Name"] = file.FileName, ["Extension"] = Path.GetExtension(file.FileName), ["Size"] = file.Content.Length, ["Checksum"] = md5,
                ["CreatedDate"] = now, ["ModifiedDate"] = now, ["ConversionStatus"] = "Done", ["IsSynchronized"] = false,
                ["MediaUrl"] = Root + "files/" + id, ["FolderId"] = int.Parse(folderId),
                ["MetaData"] = new JObject { ["Id"] = 0, ["Data"] = null }, ["Children"] = new JArray()
            };
            Media.Add(media);
            MediaBytes[id] = file.Content;
            return Json(new JArray(Project(media, null)));
        }

        private static Dictionary<string, string> Form(string text)
        {
            var form = HttpUtility.ParseQueryString(text);
            return form.AllKeys.Where(k => k != null).ToDictionary(k => k, k => form[k]);
        }
    }
}
