// Stand-in server for the cloud drive, sign-in and other outside hosts (they cannot be reached here).
// One listener on 127.0.0.1, routed on path alone; state lives in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;

namespace StandIn.Server
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var port = 0;
            var data = "data";
            for (var i = 0; i + 1 < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--data": data = args[++i]; break;
                    case "--token-lifetime": Auth.Lifetime = int.Parse(args[++i]); break;
                }
            }
            Store.Load(Path.GetFullPath(data));

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = Array.Empty<string>(), ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(o =>
            {
                o.Listen(IPAddress.Loopback, port);
                o.Limits.MaxRequestBodySize = null;
            });
            var app = builder.Build();
            app.UseWebSockets();
            app.Use(async (c, next) =>
            {
                c.Response.Headers["x-amzn-RequestId"] = Guid.NewGuid().ToString();
                var p = c.Request.Path;
                if ((p.StartsWithSegments("/drive") || p.StartsWithSegments("/v2/upload") || p.StartsWithSegments("/photoapp") || p.StartsWithSegments("/thumb"))
                    && !Auth.Valid(Auth.AccessToken(c)) && !(p.StartsWithSegments("/thumb") && Auth.CookieValid(c)))
                {
                    await Http.Send(c, Http.Fail(401, "AuthenticationError", "unknown or expired access token"));
                }
                else
                {
                    var session = Auth.Session(c);
                    Store.Caller.Value = (string)session?["application"] ?? (string)session?["clientId"];
                    try
                    {
                        await next();
                    }
                    catch (Exception e) when ((e is JsonException || e is FormatException || e is InvalidDataException) && !c.Response.HasStarted)
                    {
                        await Http.Send(c, Http.Fail(400, "InvalidParameter", "unreadable request: " + e.Message));
                    }
                }
                Store.Flush();
                Console.Error.WriteLine($"{c.Request.Method} {c.Request.Path}{c.Request.QueryString} -> {c.Response.StatusCode}");
            });
            Drive.Map(app);
            Photos.Map(app);
            Auth.Map(app);
            Hosts.Map(app);

            await app.StartAsync();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            Store.BaseUrl = address.TrimEnd('/');
            Console.WriteLine("listening " + Store.BaseUrl);
            await app.WaitForShutdownAsync();
        }
    }

    // Answer of a handler, written after the state lock is released.
    public class Reply
    {
        public int Status = 200;
        public object Body;
        public string Code, Message, NodeId, ParentId;
    }

    public static class Http
    {
        public static Reply Ok(object body, int status = 200) => new Reply { Body = body, Status = status };

        public static Reply Fail(int status, string code, string message, string nodeId = null, string parentId = null) =>
            new Reply { Status = status, Code = code, Message = message, NodeId = nodeId, ParentId = parentId };

        public static Reply Locked(Func<Reply> f)
        {
            lock (Store.Lock)
            {
                return f();
            }
        }

        public static Task Json(HttpContext c, object body, int status = 200)
        {
            var bytes = Encoding.UTF8.GetBytes(body as string ?? JsonConvert.SerializeObject(body, Store.Settings));
            c.Response.StatusCode = status;
            c.Response.ContentType = "application/json";
            c.Response.ContentLength = bytes.Length;
            return c.Response.Body.WriteAsync(bytes, 0, bytes.Length);
        }

        // Error body read by every client reader: code/errorCode, message, info{nodeId,nodeIds,parentId}, errorDetails{nodeId,conflictNodeIds}.
        public static Task Send(HttpContext c, Reply r)
        {
            if (r.Code == null)
            {
                return Json(c, r.Body ?? new JObject(), r.Status);
            }
            var info = new JObject();
            var details = new JObject();
            if (r.NodeId != null)
            {
                info["nodeId"] = r.NodeId;
                info["nodeIds"] = new JArray(r.NodeId);
                details["nodeId"] = r.NodeId;
                details["conflictNodeIds"] = new JArray(r.NodeId);
            }
            if (r.ParentId != null)
            {
                info["parentId"] = r.ParentId;
            }
            return Json(c, new JObject
            {
                ["code"] = r.Code, ["errorCode"] = r.Code, ["message"] = r.Message,
                ["logref"] = c.Response.Headers["x-amzn-RequestId"].ToString(), ["info"] = info, ["errorDetails"] = details
            }, r.Status);
        }

        public static string Q(HttpContext c, string key) => c.Request.Query.TryGetValue(key, out var v) ? v.FirstOrDefault() : null;

        public static int? QInt(HttpContext c, string key) => int.TryParse(Q(c, key), out var v) ? v : (int?)null;

        public static string H(HttpContext c, string key) => c.Request.Headers.TryGetValue(key, out var v) ? v.FirstOrDefault() : null;

        public static string R(HttpContext c, string key) => c.Request.RouteValues.TryGetValue(key, out var v) ? v as string : null;

        public static JObject ParseJson(string s) => JObject.Load(new JsonTextReader(new StringReader(s)) { DateParseHandling = DateParseHandling.None });

        // Request body as an object: JSON, BSON or a url-encoded form.
        public static async Task<JObject> Body(HttpContext c)
        {
            var ms = new MemoryStream();
            await c.Request.Body.CopyToAsync(ms);
            var bytes = ms.ToArray();
            if (bytes.Length == 0)
            {
                return new JObject();
            }
            var type = c.Request.ContentType ?? "";
            if (type.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                var o = new JObject();
                foreach (var kv in QueryHelpers.ParseQuery(Encoding.UTF8.GetString(bytes)))
                {
                    o[kv.Key] = kv.Value.ToString();
                }
                return o;
            }
            var first = bytes.FirstOrDefault(b => !char.IsWhiteSpace((char)b));
            if (first == '{' && !type.Contains("bson", StringComparison.OrdinalIgnoreCase))
            {
                return ParseJson(Encoding.UTF8.GetString(bytes));
            }
            using (var reader = new BsonDataReader(new MemoryStream(bytes)))
            {
                return JObject.Load(reader);
            }
        }
    }

    public static class J
    {
        public static JToken Get(this JObject o, string k)
        {
            var t = o?.GetValue(k, StringComparison.OrdinalIgnoreCase);
            return t == null || t.Type == JTokenType.Null ? null : t;
        }

        public static string Str(this JObject o, string k)
        {
            var t = o.Get(k);
            return t == null ? null : t.Type == JTokenType.Boolean ? ((bool)t ? "true" : "false") : t.ToString();
        }

        public static long? Long(this JObject o, string k) => long.TryParse(o.Str(k), out var v) ? v : (long?)null;

        public static bool? Bool(this JObject o, string k) => bool.TryParse(o.Str(k), out var v) ? v : (bool?)null;

        public static List<string> List(this JObject o, string k) =>
            o.Get(k) is JArray a ? a.Select(x => x.ToString()).ToList() : new List<string>();
    }
}
