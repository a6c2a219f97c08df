// Stand-in for the game's server, in process: settings sync, purchase verification and static files.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.StandIn;

namespace Server
{
    public static class GameServer
    {
        static Dictionary<int, List<KeyValuePair<string, string>>> users;
        static int lastUserId = 1000;

        /// <summary>The users' fields as last posted, by user id.</summary>
        public static Dictionary<int, List<KeyValuePair<string, string>>> knownUsers { get { return users ?? (users = new Dictionary<int, List<KeyValuePair<string, string>>>()); } }

        internal static void register()
        {
            Host.serve("sync-server.example", handle);
            Host.serve("api.racing.example", handle);
        }

        static string resource(string name)
        {
            using StreamReader reader = new StreamReader(typeof(GameServer).Assembly.GetManifestResourceStream(name));
            return reader.ReadToEnd();
        }

        static Host.Response handle(Host.Request request)
        {
            string path = request.path.Split('?')[0];
            JObject settings = JObject.Parse(resource("settings.json"));
            if (request.method == "POST" && path == "/cmd/sync")
            {
                int.TryParse(request.field("id"), out int id);
                if (id <= 0) id = ++lastUserId;
                knownUsers[id] = request.form;
                Host.log("[Server] sync " + request.field("sync_type") + " from user " + id + ": " + string.Join(" ", request.form.Where(f => f.Value != string.Empty).Select(f => f.Key + "=" + f.Value)));
                return new Host.Response(new JObject { ["settings"] = settings, ["userID"] = id }.ToString(Formatting.None));
            }
            if (request.method == "POST" && path == "/cmd/verifypurchase")
            {
                bool valid = Signing.verify(request.field("json"), request.field("signature"));
                Host.log("[Server] verifypurchase: " + (valid ? "OK" : "INVALID"));
                return new Host.Response(valid ? "OK" : "INVALID");
            }
            Match csv = Regex.Match(path, @"^/static/localization/(\d+)\.csv$");
            if (csv.Success && csv.Groups[1].Value == (string)settings["localizationVersion"])
                return new Host.Response(resource("localization.csv"));
            if (path.StartsWith("/static/") && path.EndsWith(".png"))
                return new Host.Response(new Texture2D(256, 128).EncodeToPNG());
            return new Host.Response("Not Found") { status = 404 };
        }
    }
}
