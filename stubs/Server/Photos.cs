// Stand-in server for the cloud drive, sign-in and other outside hosts: the photos calls of the
// Home tab (search, aggregation, account state, this day, stories, collage) computed from stored nodes and stories.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;
using static StandIn.Server.Http;
using static StandIn.Server.Store;

namespace StandIn.Server
{
    public static class Photos
    {
        const string M = "/drive/v1/";
        const string A = "/photoapp/apacs/v1/";

        public static void Map(WebApplication app)
        {
            app.MapGet(M + "search", Search);
            app.MapGet(M + "search/aggregation", c => Send(c, Locked(() =>
            {
                var category = Q(c, "category");
                var groups = Group(Media(), category, Q(c, "groupBy"));
                return Ok(new
                {
                    category, aggregations = groups.Take(QInt(c, "limit") ?? int.MaxValue).Select(g => new { count = g.Count(), value = g.Key, nodeId = g.First().id })
                });
            })));
            app.MapGet("/photoapp/v1/account/state/{platform}", c => Send(c, Ok(new
            {
                features = S.customer.features.Select(f => new { name = f.Key, state = f.Value }), onboarded = true, canInvite = false
            })));
            app.MapGet(A + "collections/this_day_filtered", c => Send(c, Locked(() =>
            {
                var collections = ThisDay(QInt(c, "month") ?? DateTime.Now.Month, QInt(c, "day") ?? DateTime.Now.Day)
                    .Select(y => Collection(y.Key, y.ToList(), Q(c, "includeContents") == "true")).ToList();
                return Ok(new { collections, totalCount = collections.Count });
            })));
            app.MapGet(A + "collections/this_day_filtered/{id}/contents", c => Send(c, Locked(() =>
            {
                var parts = R(c, "id").Split('-');
                int Part(string key, int fromEnd) => QInt(c, key) ?? (parts.Length > 3 && int.TryParse(parts[^fromEnd], out var v) ? v : 0);
                int month = Part("month", 3), day = Part("day", 2), year = Part("year", 1);
                var year1 = ThisDay(month, day).FirstOrDefault(g => g.Key == year);
                if (year1 == null)
                {
                    return Fail(404, "NODE_NOT_FOUND", "no such collection");
                }
                int offset = Math.Max(0, QInt(c, "offset") ?? 0), limit = Math.Max(1, QInt(c, "limit") ?? 50);
                var collection = Collection(year, year1.ToList(), false);
                var page = year1.Skip(offset).Take(limit).ToList();
                collection["nodes"] = new JArray(page.Select(PhotoNode));
                return Ok(new { collection, count = page.Count, maxResults = limit, offset });
            })));
            app.MapGet(A + "stories", c => Send(c, Locked(() =>
            {
                var stories = S.stories.Select(s => (s, photos: s.nodes.Select(Live).Where(n => n != null && IsMedia(n)).ToList())).Where(x => x.photos.Count > 0)
                    .Select(x => new
                    {
                        x.s.id, ownerId = S.customer.user_id, coverPhoto = x.photos[0].id, x.s.name, x.s.subtitle, endDate = x.photos.Max(Taken),
                        activationDate = x.s.activationDate ?? x.photos.Max(Taken).ToString("o")
                    }).ToList();
                return Ok(new { stories, totalCount = stories.Count });
            })));
            app.MapPost(A + "collage/narratives", async c =>
            {
                var b = await Body(c);
                await Send(c, Locked(() =>
                {
                    var nodes = b.List("nodeList").Select(Live).Where(n => n != null && IsMedia(n))
                        .Select(n => new { focalBox = new { height = 1.0, width = 1.0, top = 0.0, left = 0.0 }, nodeInfo = PhotoNode(n) });
                    return Ok(new { collageNarrative = new { nodes } });
                }));
            });
        }

        static bool IsMedia(Node n) => n.kind == "FILE" && n.status == "AVAILABLE" && n.contentProperties?.contentType is string t && (t.StartsWith("image/") || t.StartsWith("video/"));

        static List<Node> Media() => S.nodes.Values.Where(IsMedia).ToList();

        static DateTime Taken(Node n) =>
            DateTime.TryParse(n.contentProperties?.contentDate ?? n.createdDate, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var d) ? d : DateTime.MinValue;

        // Groups by when a photo was taken (newest first), or, with recognition on, by its recognised location or things (largest first).
        static List<IGrouping<string, Node>> Group(IEnumerable<Node> nodes, string category, string by)
        {
            var format = by == "day" ? "yyyy-MM-dd" : by == "month" ? "yyyy-MM" : "yyyy";
            IEnumerable<string> Keys(Node n) => category == "time" ? new[] { Taken(n).ToString(format, CultureInfo.InvariantCulture) }
                : !S.customer.recognitionEnabled ? new string[0] : category == "location" ? new[] { n.location } : category == "things" ? n.things : null;
            return nodes.OrderByDescending(Taken).SelectMany(n => (Keys(n) ?? new string[0]).Where(k => k != null).Select(k => (k, n))).GroupBy(x => x.k, x => x.n)
                .OrderByDescending(g => category == "time" ? 0 : g.Count()).ToList();
        }

        // Photos and videos taken on this month/day in earlier years, one group per year, newest first.
        static List<IGrouping<int, Node>> ThisDay(int month, int day) =>
            Media().Where(n => Taken(n).Month == month && Taken(n).Day == day && Taken(n).Year < DateTime.UtcNow.Year)
                .OrderByDescending(Taken).GroupBy(n => Taken(n).Year).ToList();

        static JObject Collection(int year, List<Node> nodes, bool withNodes)
        {
            var first = Taken(nodes[^1]);
            var o = JObject.FromObject(new
            {
                id = $"{S.customer.user_id}-{first.Month}-{first.Day}-{year}", name = year.ToString(), collectionType = "THIS_DAY", coverPhoto = nodes[0].id,
                ownerId = S.customer.user_id, year, startDate = nodes.Min(n => Taken(n)), endDate = nodes.Max(n => Taken(n)), creationDate = DateTime.UtcNow,
                totalCount = nodes.Count
            });
            if (withNodes)
            {
                o["nodes"] = new JArray(nodes.Select(PhotoNode));
            }
            return o;
        }

        static JObject PhotoNode(Node n) => JObject.FromObject(new
        {
            id = n.id, name = n.name, md5 = n.contentProperties.md5, size = n.contentProperties.size, coverPhoto = false, year = Taken(n).Year,
            dateTaken = Taken(n), video = n.contentProperties.contentType.StartsWith("video/"), image = n.contentProperties.contentType.StartsWith("image/"),
            contentProperties = ToJ(n.contentProperties)
        });

        static Task Search(HttpContext c)
        {
            Func<JObject, bool> filter;
            try
            {
                filter = Query.Filter(Q(c, "filters"));
            }
            catch (Exception e) when (e is FormatException || e is ArgumentOutOfRangeException)
            {
                return Send(c, Fail(400, "InvalidParameter", "bad filters: " + e.Message));
            }
            return Send(c, Locked(() =>
            {
                var files = S.nodes.Values.Where(n => n.kind == "FILE" && n.status == "AVAILABLE").ToList();
                var items = files.Select(ToJ).Where(filter).ToList();
                Query.Sort(items, Q(c, "sort"));
                var start = Math.Max(0, QInt(c, "startToken") ?? 0);
                var limit = Math.Clamp(QInt(c, "limit") ?? 200, 1, 200);
                var matched = new HashSet<string>(items.Select(j => (string)j["id"]));
                object Aggregate(string category) => Group(files.Where(n => matched.Contains(n.id) && IsMedia(n)), category, Q(c, "groupByForTime"))
                    .Select(g => new { count = g.Count(), match = g.Key });
                return Ok(new
                {
                    data = items.Skip(start).Take(limit), count = items.Count, nextToken = start + limit < items.Count ? (start + limit).ToString() : null,
                    aggregations = new { things = Aggregate("things"), location = Aggregate("location"), time = Aggregate("time"), favorite = new object[0] }
                });
            }));
        }
    }
}
