// Stands in for the calendar server and its sign-in, which can't be had here. It serves, on
// 127.0.0.1, the calendars and events of a JSON data file in the server's own JSON shape, and only
// to requests that carry the token that SignIn leaves in a plug-in's content folder.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;

namespace CalendarServerStub
{
    public sealed class CalendarServer : IDisposable
    {
        public const string Token = "stand-in-token";

        private readonly HttpListener listener = new();
        private readonly JsonArray calendars;
        private readonly JsonNode colors;
        private readonly int pageSize;

        /// <summary>Serves the data file on the port given, or on a free one.</summary>
        public CalendarServer(string dataFile, int port = 0, int pageSize = 250)
        {
            var data = JsonNode.Parse(File.ReadAllText(dataFile));
            this.calendars = data["calendars"].AsArray();
            this.colors = data["colors"];
            this.pageSize = pageSize;
            if (port == 0)
            {
                var freePort = new TcpListener(IPAddress.Loopback, 0);
                freePort.Start();
                port = ((IPEndPoint)freePort.LocalEndpoint).Port;
                freePort.Stop();
            }

            this.BaseUri = $"http://127.0.0.1:{port}/calendar/v3/";
            this.listener.Prefixes.Add(this.BaseUri);
            this.listener.Start();
            Task.Run(this.ServeAsync);
        }

        public string BaseUri { get; }

        /// <summary>
        /// Leaves a token for each timeline key in the content folder, as a finished sign-in would
        /// have left it.
        /// </summary>
        public static void SignIn(string contentDir, params string[] timelineKeys)
        {
            var store = new FileDataStore(contentDir, true);
            foreach (var timelineKey in timelineKeys)
                store.StoreAsync(timelineKey, new TokenResponse { AccessToken = Token, TokenType = "Bearer", ExpiresInSeconds = 3600, IssuedUtc = DateTime.UtcNow }).Wait();
        }

        public void Dispose()
        {
            this.listener.Close();
        }

        private async Task ServeAsync()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await this.listener.GetContextAsync();
                }
                catch (Exception) when (!this.listener.IsListening)
                {
                    return;
                }

                var (status, body) = this.Answer(context.Request);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body.ToJsonString()));
                context.Response.Close();
            }
        }

        private (int, JsonNode) Answer(HttpListenerRequest request)
        {
            if (request.Headers["Authorization"] != "Bearer " + Token)
                return Error(401, "Login Required");

            var path = request.Url.AbsolutePath.Substring("/calendar/v3/".Length).Split('/').Select(Uri.UnescapeDataString).ToArray();
            switch (path)
            {
                case ["colors"]:
                    return (200, this.colors.DeepClone());
                case ["users", "me", "calendarList"]:
                    // The whole list goes out in one answer with no nextPageToken, whereas the
                    // real calendar list is paged.
                    return (200, new JsonObject { ["items"] = new JsonArray(this.calendars.Select(ToListEntry).ToArray()) });
                case ["users", "me", "calendarList", var id]:
                    return this.Find(id) is { } calendar ? (200, ToListEntry(calendar)) : Error(404, "Not Found");
                case ["calendars", var id, "events"]:
                    // The singleEvents parameter is ignored, so a recurring event stored in the
                    // data file is sent as one item. The real service expands such an event into
                    // its occurrences when singleEvents is true.
                    return this.Find(id) is { } withEvents ? (200, this.Events(withEvents, request.QueryString)) : Error(404, "Not Found");
                default:
                    return Error(404, "Not Found");
            }
        }

        /// <summary>The events that overlap timeMin..timeMax, a page at a time.</summary>
        private JsonObject Events(JsonNode calendar, System.Collections.Specialized.NameValueCollection query)
        {
            var timeMin = query["timeMin"] is { } min ? DateTimeOffset.Parse(min) : DateTimeOffset.MinValue;
            var timeMax = query["timeMax"] is { } max ? DateTimeOffset.Parse(max) : DateTimeOffset.MaxValue;
            var first = int.Parse(query["pageToken"] ?? "0");
            var events = calendar["events"].AsArray()
                .Where(e => Time(e["start"]) < timeMax && Time(e["end"]) > timeMin)
                .ToArray();
            var answer = new JsonObject { ["items"] = new JsonArray(events.Skip(first).Take(this.pageSize).Select(e => e.DeepClone()).ToArray()) };
            if (first + this.pageSize < events.Length)
                answer["nextPageToken"] = (first + this.pageSize).ToString();
            return answer;
        }

        /// <summary>A date-time, or an all-day event's date at midnight.</summary>
        private static DateTimeOffset Time(JsonNode time)
        {
            return DateTimeOffset.Parse((string)(time["dateTime"] ?? time["date"]));
        }

        private JsonNode Find(string id)
        {
            return this.calendars.FirstOrDefault(c => (string)c["id"] == id);
        }

        private static JsonNode ToListEntry(JsonNode calendar)
        {
            var entry = calendar.DeepClone().AsObject();
            entry.Remove("events");
            return entry;
        }

        private static (int, JsonNode) Error(int code, string message)
        {
            return (code, new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } });
        }
    }
}
