// Stand-in server for the cloud drive, sign-in and other outside hosts: settings/kill/update files, the web
// site's upgrade page, reachability probe, log and metric uploads, push registration and a small MQTT
// 3.1.1-over-WebSocket broker.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using static StandIn.Server.Http;
using static StandIn.Server.Store;

namespace StandIn.Server
{
    public static class Hosts
    {
        static int uploadCount;

        public static void Map(WebApplication app)
        {
            foreach (var root in new[] { "/config", "/kill", "/update", "/mac" })
            {
                app.MapGet(root + "/{**path}", ServeFile);
            }
            app.MapGet("/photos/webview/upgrade", Upgrade);
            app.MapMethods("/is_the_internet_accessible", new[] { "GET", "HEAD" }, c => c.Response.WriteAsync("ok"));
            app.MapPost("/DeviceEventProxy/DETLogServlet", c => Keep(c, "det"));
            app.MapPost("/metricsBatch", c => Keep(c, "metrics"));
            app.MapPost("/v1/desktop/notifications/register", Register);
            app.MapFallback(c => c.Request.Method == "POST" && c.Request.Path.Value.EndsWith("/register") ? Register(c) : Send(c, Fail(404, "NotFound", "no such path")));
            app.Map("/mqtt", Mqtt.Accept);
            app.MapPost("/_test/push", async c =>
            {
                var text = await new StreamReader(c.Request.Body, Encoding.UTF8).ReadToEndAsync();
                await Json(c, new { delivered = Mqtt.Publish(Q(c, "topic"), text) });
            });
            Changed += Mqtt.ScheduleGetChanges;
        }

        // DATA/files/<path as asked>; 404 when absent.
        static Task ServeFile(HttpContext c)
        {
            var relative = c.Request.Path.Value.TrimStart('/');
            var path = Path.Combine(Dir, "files", relative);
            if (relative.Split('/').Contains("..") || !File.Exists(path))
            {
                c.Response.StatusCode = 404;
                return Task.CompletedTask;
            }
            var type = path.EndsWith(".zip") ? "application/zip" : path.EndsWith(".html") ? "text/html" : "application/json";
            return TypedResults.PhysicalFile(path, type).ExecuteAsync(c);
        }

        // The web site's upgrade page: the account's storage and plans, and an offer no payment can be made for here.
        static Task Upgrade(HttpContext c)
        {
            string page;
            lock (Store.Lock)
            {
                page = "<!DOCTYPE html>\n<html><head><title>Upgrade your storage</title></head><body>\n<h1>Upgrade your storage</h1>\n" +
                    $"<p>{UsedBytes() / 1073741824.0:0.##} GB of {S.customer.quota / 1073741824.0:0.##} GB used; plans: {(S.customer.plans.Count > 0 ? string.Join(", ", S.customer.plans) : "none")}.</p>\n" +
                    "<p>100 GB for 1.99 a month. Payment can't be taken here: the offer stays unpaid.</p>\n<p><a href=\"/photos/webview/quit\">Not now</a></p>\n</body></html>\n";
            }
            c.Response.ContentType = "text/html; charset=utf-8";
            return c.Response.WriteAsync(page);
        }

        // Each uploaded body goes to DATA/uploads/<stamp>-<kind>.body with a .json sidecar of method, URL and headers.
        static async Task Keep(HttpContext c, string kind)
        {
            var stem = Path.Combine(Dir, "uploads", $"{DateTime.UtcNow:yyyyMMddTHHmmssfff}-{Interlocked.Increment(ref uploadCount):D4}-{kind}");
            using (var file = File.Create(stem + ".body"))
            {
                await c.Request.Body.CopyToAsync(file);
            }
            File.WriteAllText(stem + ".json", JsonConvert.SerializeObject(new
            {
                method = c.Request.Method, path = c.Request.Path.Value, query = c.Request.QueryString.Value,
                headers = c.Request.Headers.ToDictionary(h => h.Key, h => h.Value.ToString())
            }, Formatting.Indented));
            await Json(c, new { });
        }

        static async Task Register(HttpContext c)
        {
            var b = await Body(c);
            if (!Auth.Valid(Auth.AccessToken(c) ?? b.Str("accessToken")))
            {
                await Send(c, Fail(401, "AuthenticationError", "unknown or expired access token"));
                return;
            }
            var clientId = NewId();
            await Json(c, new
            {
                clientId, expiration = DateTime.UtcNow.AddDays(1).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                requestUrl = "ws" + BaseUrl.Substring(4) + "/mqtt", topic = $"notifications/{S.customer.user_id}/{clientId}"
            });
        }
    }

    public static class Mqtt
    {
        class Connection
        {
            public WebSocket Socket;
            public HashSet<string> Topics = new HashSet<string>();
            public SemaphoreSlim Sending = new SemaphoreSlim(1, 1);
            public int NextId;
        }

        static readonly List<Connection> Connections = new List<Connection>();
        static readonly Timer Debounce = new Timer(_ => Publish(null, "{\"type\":\"GetChanges\"}"));

        // Changes in the cloud are told to subscribers one second after the last of a burst.
        public static void ScheduleGetChanges() => Debounce.Change(1000, Timeout.Infinite);

        public static async Task Accept(HttpContext c)
        {
            if (!c.WebSockets.IsWebSocketRequest)
            {
                c.Response.StatusCode = 400;
                return;
            }
            var protocol = c.WebSockets.WebSocketRequestedProtocols.FirstOrDefault(p => p.StartsWith("mqtt"));
            var connection = new Connection { Socket = await c.WebSockets.AcceptWebSocketAsync(protocol) };
            lock (Connections)
            {
                Connections.Add(connection);
            }
            try
            {
                await Serve(connection);
            }
            catch (Exception e) when (e is WebSocketException || e is IOException || e is OperationCanceledException)
            {
            }
            finally
            {
                lock (Connections)
                {
                    Connections.Remove(connection);
                }
            }
        }

        static async Task Serve(Connection k)
        {
            var pending = new List<byte>();
            var buffer = new byte[8192];
            // The loop ends only on a socket close, a DISCONNECT or a socket error. The keep-alive
            // from CONNECT is never enforced, whereas an MQTT 3.1.1 server disconnects a client
            // that stays silent for one and a half keep-alive periods.
            while (k.Socket.State == WebSocketState.Open)
            {
                var r = await k.Socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                if (r.MessageType == WebSocketMessageType.Close)
                {
                    await k.Socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    return;
                }
                pending.AddRange(buffer.Take(r.Count));
                while (NextPacket(pending, out var header, out var body))
                {
                    if (!await Handle(k, header, body))
                    {
                        return;
                    }
                }
            }
        }

        // Fixed header byte, remaining length (1-4 bytes, 7 bits each), body.
        static bool NextPacket(List<byte> b, out int header, out byte[] body)
        {
            header = 0;
            body = null;
            int length = 0, shift = 0, i = 1;
            while (true)
            {
                if (i >= b.Count)
                {
                    return false;
                }
                var d = b[i++];
                length |= (d & 127) << shift;
                shift += 7;
                if ((d & 128) == 0)
                {
                    break;
                }
            }
            if (b.Count < i + length)
            {
                return false;
            }
            header = b[0];
            body = b.GetRange(i, length).ToArray();
            b.RemoveRange(0, i + length);
            return true;
        }

        static async Task<bool> Handle(Connection k, int header, byte[] p)
        {
            switch (header >> 4)
            {
                // CONNACK always reports "accepted" with session-present clear. The CONNECT body
                // is never read, so the protocol level, client id and credentials are not checked.
                // A standard MQTT 3.1.1 broker can refuse on these.
                case 1: // CONNECT → CONNACK accepted
                    await Send(k, 0x20, new byte[] { 0, 0 });
                    break;
                case 3: // PUBLISH from the client: acknowledged at QoS 1, not routed
                    // A QoS 2 PUBLISH matches this test too and gets a PUBACK here. MQTT 3.1.1
                    // answers QoS 2 with PUBREC and then completes the PUBREL/PUBCOMP exchange.
                    if ((header & 6) != 0)
                    {
                        var at = 2 + (p[0] << 8 | p[1]);
                        await Send(k, 0x40, new[] { p[at], p[at + 1] });
                    }
                    break;
                case 8: // SUBSCRIBE → SUBACK granting at most QoS 1
                case 10: // UNSUBSCRIBE → UNSUBACK
                    var granted = new List<byte> { p[0], p[1] };
                    for (var i = 2; i + 1 < p.Length;)
                    {
                        var length = p[i] << 8 | p[i + 1];
                        var topic = Encoding.UTF8.GetString(p, i + 2, length);
                        i += 2 + length;
                        lock (k.Topics)
                        {
                            if (header >> 4 == 8)
                            {
                                k.Topics.Add(topic);
                                granted.Add((byte)Math.Min(p[i++] & 3, 1));
                            }
                            else
                            {
                                k.Topics.Remove(topic);
                            }
                        }
                    }
                    await Send(k, header >> 4 == 8 ? 0x90 : 0xB0, header >> 4 == 8 ? granted.ToArray() : new[] { p[0], p[1] });
                    break;
                case 12: // PINGREQ → PINGRESP
                    await Send(k, 0xD0, new byte[0]);
                    break;
                case 14: // DISCONNECT
                    await k.Socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    return false;
            }
            return true;
        }

        static async Task Send(Connection k, int header, byte[] body)
        {
            var packet = new List<byte> { (byte)header };
            var length = body.Length;
            do
            {
                var d = length % 128;
                length /= 128;
                packet.Add((byte)(length > 0 ? d | 128 : d));
            }
            while (length > 0);
            packet.AddRange(body);
            await k.Sending.WaitAsync();
            try
            {
                await k.Socket.SendAsync(new ArraySegment<byte>(packet.ToArray()), WebSocketMessageType.Binary, true, CancellationToken.None);
            }
            finally
            {
                k.Sending.Release();
            }
        }

        // PUBLISH at QoS 1 to every subscription (or only the given topic); returns how many were sent.
        public static int Publish(string topic, string message)
        {
            var payload = Encoding.UTF8.GetBytes(message);
            var sent = 0;
            List<Connection> all;
            lock (Connections)
            {
                all = Connections.ToList();
            }
            foreach (var k in all)
            {
                List<string> topics;
                lock (k.Topics)
                {
                    // Topics are matched by exact string. A filter using the MQTT "+" or "#"
                    // wildcards therefore gets only the null-topic broadcasts, not the topics it
                    // would cover under a standard broker.
                    topics = k.Topics.Where(t => topic == null || t == topic).ToList();
                }
                foreach (var t in topics)
                {
                    var name = Encoding.UTF8.GetBytes(t);
                    var id = Interlocked.Increment(ref k.NextId) % 65535 + 1;
                    var body = new List<byte> { (byte)(name.Length >> 8), (byte)name.Length };
                    body.AddRange(name);
                    body.Add((byte)(id >> 8));
                    body.Add((byte)id);
                    body.AddRange(payload);
                    // The PUBACK a client returns for this QoS 1 message falls through Handle's
                    // switch unhandled. Nothing is kept for redelivery, unlike a standard broker's
                    // QoS 1 delivery.
                    _ = Send(k, 0x32, body.ToArray()).ContinueWith(x => { }, TaskContinuationOptions.OnlyOnFaulted);
                    sent++;
                }
            }
            return sent;
        }
    }
}
