// Stand-in for the hosts this machine lacks: the publisher server (its API and media library),
// its sign-in service (STS) and its realtime hub (SignalR 2, long polling). It keeps in memory what
// the service sends and computes its answers from that. Commands:
//   serve <port>                listen on 127.0.0.1:<port> until stdin closes or Enter is pressed
//   signin <port> [email]       sign in at the stand-in's STS and store the login (config/tok.dat)
//                               beside these binaries, the way the sign-in wizard does
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using QuataVel.Helpers;
using QuataVel.Http.Models;

namespace PublisherStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length >= 2 && args[0] == "serve")
            {
                using (var server = new StandInServer(int.Parse(args[1])))
                {
                    server.Start();
                    Console.WriteLine("Publisher stand-in listening on " + server.Root);
                    Console.ReadLine();
                }
                return 0;
            }
            if (args.Length >= 2 && args[0] == "signin")
            {
                SignIn(int.Parse(args[1]), args.Length > 2 ? args[2] : "sync@example.com");
                Console.WriteLine("Login stored in config/tok.dat");
                return 0;
            }
            Console.Error.WriteLine("usage: PublisherStandIn serve <port> | signin <port> [email]");
            return 2;
        }

        /// <summary>
        /// Gets a login from the stand-in's STS with the password grant and stores it through the
        /// product's TokensRepository beside the running binaries.
        /// </summary>
        public static void SignIn(int port, string email)
        {
            using (var client = new HttpClient())
            {
                var form = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "grant_type", "password" }, { "username", email }, { "client_id", "sync" }
                });
                var response = client.PostAsync("http://127.0.0.1:" + port + "/connect/token", form).Result;
                var body = JObject.Parse(response.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result);
                new TokensRepository().StoreValvavelToken(
                    new ValvavelToken((string)body["access_token"], (string)body["refresh_token"]));
            }
        }
    }
}
