// Stand-in server for the cloud drive, sign-in and other outside hosts: a plain sign-in service
// (sign-in page that hands out a one-time code, PKCE code exchange, token refresh, profile, cookies, deregister).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json.Linq;
using static StandIn.Server.Http;
using static StandIn.Server.Store;

namespace StandIn.Server
{
    public static class Auth
    {
        public static int Lifetime = 3600;

        public static void Map(WebApplication app)
        {
            app.MapMethods("/ap/signin", new[] { "GET", "POST" }, SignIn);
            app.MapGet("/ap/maplanding", c => c.Response.WriteAsync("signed in"));
            app.MapPost("/auth/token", async c =>
            {
                var b = await Body(c);
                await Send(c, Locked(() => Token(b)));
            });
            app.MapGet("/user/profile", c => Send(c, Locked(() => Valid(AccessToken(c))
                ? Ok(new { S.customer.user_id, S.customer.name, S.customer.email, S.customer.postal_code, S.customer.mobile_number })
                : Ok(new { error = "invalid_token" }, 401))));
            app.MapPost("/auth/cookies", async c =>
            {
                var b = await Body(c);
                await Send(c, Locked(() =>
                {
                    var refresh = RefreshOf(b, c);
                    if (refresh == null)
                    {
                        return Invalid();
                    }
                    var session = Rand(24);
                    T.cookies[session] = refresh;
                    MarkDirty();
                    return Ok(new JObject
                    {
                        ["response"] = new JObject
                        {
                            ["tokens"] = new JObject
                            {
                                ["cookies"] = new JArray(new JObject { ["Name"] = "session-token", ["Value"] = session, ["Domain"] = "127.0.0.1", ["Path"] = "/" })
                            }
                        }
                    });
                }));
            });
            app.MapPost("/auth/deregister", async c =>
            {
                var b = await Body(c);
                await Send(c, Locked(() =>
                {
                    var refresh = RefreshOf(b, c);
                    if (refresh == null)
                    {
                        return Invalid();
                    }
                    T.refresh.Remove(refresh);
                    foreach (var a in T.access.Where(a => (string)a.Value["refresh"] == refresh).Select(a => a.Key).ToList())
                    {
                        T.access.Remove(a);
                    }
                    foreach (var k in T.cookies.Where(k => k.Value == refresh).Select(k => k.Key).ToList())
                    {
                        T.cookies.Remove(k);
                    }
                    MarkDirty();
                    return Ok(new JObject());
                }));
            });
        }

        static Reply Invalid(string error = "invalid_grant") => Ok(new { error }, 400);

        public static string AccessToken(HttpContext c)
        {
            var auth = H(c, "Authorization");
            return H(c, "x-amz-access-token") ?? (auth?.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) == true ? auth.Substring(7).Trim() : null);
        }

        // The sign-in the access token in the headers came from: its client id, and the application its device registered as.
        public static JObject Session(HttpContext c)
        {
            lock (Lock)
            {
                return AccessToken(c) is string a && T.access.TryGetValue(a, out var at) && T.refresh.TryGetValue((string)at["refresh"], out var r) ? r : null;
            }
        }

        // A web view's request signed in by the session cookie /auth/cookies gave, while the sign-in it came from stands.
        public static bool CookieValid(HttpContext c)
        {
            lock (Lock)
            {
                return c.Request.Cookies["session-token"] is string v && T.cookies.TryGetValue(v, out var refresh) && T.refresh.ContainsKey(refresh);
            }
        }

        public static bool Valid(string token)
        {
            lock (Lock)
            {
                return token != null && T.access.TryGetValue(token, out var a) && (long)a["expires"] > DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            }
        }

        // The refresh token named in the body, or the one the access token in the headers came from.
        static string RefreshOf(JObject b, HttpContext c)
        {
            var refresh = b.Str("refresh_token") ?? b.Str("source_token");
            if (refresh == null && AccessToken(c) is string access && Valid(access))
            {
                refresh = (string)T.access[access]["refresh"];
            }
            return refresh != null && T.refresh.ContainsKey(refresh) ? refresh : null;
        }

        // Redirects at once to the return URL with a one-time code; remembers the PKCE challenge.
        static async Task SignIn(HttpContext c)
        {
            var p = c.Request.Query.ToDictionary(kv => kv.Key, kv => kv.Value.ToString(), StringComparer.OrdinalIgnoreCase);
            if (c.Request.HasFormContentType)
            {
                foreach (var kv in await c.Request.ReadFormAsync())
                {
                    p[kv.Key] = kv.Value.ToString();
                }
            }
            string Param(string name) => p.GetValueOrDefault("openid.oa2." + name) ?? p.GetValueOrDefault(name);
            // Every request gets a code, with no credentials asked, unlike the sign-in service,
            // which first has the user sign in.
            var code = Rand(24);
            lock (Lock)
            {
                T.codes[code] = new JObject
                {
                    ["challenge"] = Param("code_challenge"), ["method"] = Param("code_challenge_method"), ["clientId"] = Param("client_id"),
                    ["expires"] = DateTimeOffset.UtcNow.AddMinutes(10).ToUnixTimeSeconds()
                };
                MarkDirty();
            }
            var target = p.GetValueOrDefault("openid.return_to") ?? BaseUrl + "/ap/maplanding";
            c.Response.Redirect(QueryHelpers.AddQueryString(target, "openid.oa2.authorization_code", code));
        }

        static Reply Token(JObject b)
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            string refresh;
            switch (b.Str("grant_type"))
            {
                case "authorization_code":
                    var code = b.Str("code") ?? "";
                    if (!T.codes.TryGetValue(code, out var grant))
                    {
                        return Invalid();
                    }
                    T.codes.Remove(code);
                    MarkDirty();
                    if ((long)grant["expires"] < now || !PkceMatches((string)grant["challenge"], (string)grant["method"], b.Str("code_verifier")))
                    {
                        return Invalid();
                    }
                    refresh = "rt." + Rand(32);
                    T.refresh[refresh] = new JObject { ["clientId"] = b.Str("client_id") ?? grant["clientId"], ["device"] = b.Str("device_serial"), ["created"] = now };
                    EnsureRoot();
                    break;
                case "refresh_token":
                    refresh = b.Str("refresh_token");
                    if (refresh == null || !T.refresh.ContainsKey(refresh))
                    {
                        return Invalid();
                    }
                    break;
                default:
                    return Invalid("unsupported_grant_type");
            }
            foreach (var old in T.access.Where(a => (long)a.Value["expires"] < now).Select(a => a.Key).ToList())
            {
                T.access.Remove(old);
            }
            var access = "at." + Rand(32);
            T.access[access] = new JObject { ["refresh"] = refresh, ["expires"] = now + Lifetime };
            MarkDirty();
            return Ok(new { access_token = access, refresh_token = refresh, token_type = "bearer", expires_in = Lifetime });
        }

        // S256: base64url(sha256(verifier)); plain: the verifier itself; with no method named, either.
        static bool PkceMatches(string challenge, string method, string verifier)
        {
            if (string.IsNullOrEmpty(challenge))
            {
                return true;
            }
            if (string.IsNullOrEmpty(verifier))
            {
                return false;
            }
            var s256 = Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            // With no method named, either the S256 form or the plain verifier matches here, while
            // the PKCE standard reads a missing method as plain.
            return method == null ? challenge == s256 || challenge == verifier : method.Equals("S256", StringComparison.OrdinalIgnoreCase) ? challenge == s256 : challenge == verifier;
        }
    }
}
