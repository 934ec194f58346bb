// Part of the publisher stand-in: the realtime hub "EventHub" in the SignalR 2 protocol (2.1) that
// Microsoft.AspNet.SignalR.Client speaks, over long polling only (no WebSockets, no server-sent
// events, so the client falls back to long polling).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace PublisherStandIn
{
    public class Realtime
    {
        private class Connection
        {
            public string Identifier;
            public readonly List<JToken> Pending = new List<JToken>();
            public long Cursor;
            public bool Closed;
        }

        private readonly Dictionary<string, Connection> _connections = new Dictionary<string, Connection>();

        /// <summary>Every hub call a service made: service identifier, method and arguments.</summary>
        public List<JObject> Calls { get; } = new List<JObject>();

        /// <summary>Data sources each service has connected on the hub and not disconnected.</summary>
        public Dictionary<string, HashSet<string>> ConnectedDataSources { get; } = new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// A poll here returns empty after ten seconds, whereas a SignalR 2 server holds it open
        /// for the ConnectionTimeout that negotiate advertises, 110 seconds here.
        /// </summary>
        private static readonly TimeSpan PollTimeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Answers one request under the hub's URL; action is the last path segment (negotiate,
        /// connect, start, poll, reconnect, send, abort, ping). Null means 400.
        /// </summary>
        public JToken Handle(string action, IDictionary<string, string> query, IDictionary<string, string> form)
        {
            query.TryGetValue("connectionToken", out var token);
            Connection connection = null;
            lock (_connections)
            {
                if (token != null) _connections.TryGetValue(token, out connection);
                switch (action)
                {
                    case "negotiate":
                        var id = Guid.NewGuid().ToString();
                        query.TryGetValue("Identifier", out var identifier);
                        _connections[id] = new Connection { Identifier = identifier };
                        return new JObject
                        {
                            ["Url"] = "/valvavelserver10/realtime", ["ConnectionToken"] = id, ["ConnectionId"] = id,
                            ["KeepAliveTimeout"] = null, ["DisconnectTimeout"] = 30.0, ["ConnectionTimeout"] = 110.0,
                            ["TryWebSockets"] = false, ["ProtocolVersion"] = "2.1", ["TransportConnectTimeout"] = 5.0, ["LongPollDelay"] = 0.0
                        };
                    case "ping":
                        return new JObject { ["Response"] = "pong" };
                }
                if (connection == null || !"longPolling".Equals(query.TryGetValue("transport", out var t) ? t : null))
                {
                    return null;
                }
                switch (action)
                {
                    case "connect":
                        return new JObject { ["C"] = connection.Cursor.ToString(), ["S"] = 1, ["M"] = new JArray() };
                    case "start":
                        return new JObject { ["Response"] = "started" };
                    case "abort":
                        connection.Closed = true;
                        System.Threading.Monitor.PulseAll(_connections);
                        return new JObject();
                    case "send":
                        return Invoke(connection, JObject.Parse(form["data"]));
                }
                if (action != "poll" && action != "reconnect")
                {
                    return null;
                }
                var until = DateTime.UtcNow + PollTimeout;
                while (connection.Pending.Count == 0 && !connection.Closed && DateTime.UtcNow < until)
                {
                    System.Threading.Monitor.Wait(_connections, until - DateTime.UtcNow > TimeSpan.Zero ? until - DateTime.UtcNow : TimeSpan.Zero);
                }
                var messages = new JArray(connection.Pending);
                connection.Pending.Clear();
                connection.Cursor += messages.Count;
                return new JObject { ["C"] = connection.Cursor.ToString(), ["M"] = messages };
            }
        }

        /// <summary>
        /// Accepts any method name and answers with the call id alone, whereas a SignalR 2 hub
        /// answers a method it cannot resolve with an error, and a method's return value under "R".
        /// </summary>
        private JObject Invoke(Connection connection, JObject invocation)
        {
            var method = (string)invocation["M"];
            var args = (JArray)invocation["A"] ?? new JArray();
            Calls.Add(new JObject { ["Service"] = connection.Identifier, ["Method"] = method, ["Arguments"] = args, ["Time"] = DateTimeOffset.UtcNow });
            if (!ConnectedDataSources.TryGetValue(connection.Identifier ?? "", out var connected))
            {
                ConnectedDataSources[connection.Identifier ?? ""] = connected = new HashSet<string>();
            }
            if (method == "ConnectDataSource") connected.Add((string)args[0]);
            if (method == "DisconnectDataSource") connected.Remove((string)args[0]);
            return new JObject { ["I"] = invocation["I"] };
        }

        /// <summary>The hub calls and connected data sources, as the state route shows them.</summary>
        public JObject Describe()
        {
            lock (_connections)
            {
                return new JObject
                {
                    ["Calls"] = new JArray(Calls),
                    ["ConnectedDataSources"] = JObject.FromObject(ConnectedDataSources)
                };
            }
        }

        /// <summary>Calls a client method on every open connection of the service.</summary>
        public int Send(string identifier, string method, JToken argument)
        {
            lock (_connections)
            {
                var targets = _connections.Values.Where(c => c.Identifier == identifier && !c.Closed).ToList();
                foreach (var connection in targets)
                {
                    connection.Pending.Add(new JObject { ["H"] = "EventHub", ["M"] = method, ["A"] = new JArray(argument) });
                }
                System.Threading.Monitor.PulseAll(_connections);
                return targets.Count;
            }
        }
    }
}
