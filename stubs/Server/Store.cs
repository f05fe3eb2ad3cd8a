// Stand-in server for the cloud drive, sign-in and other outside hosts: the one customer's cloud
// (nodes, content blobs, change log, tokens) kept as JSON files and blobs in the data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn.Server
{
    public class Node
    {
        public string id, name, kind, status;
        public List<string> parents = new List<string>();
        public bool isRoot;
        public int version = 1;
        public string createdDate, modifiedDate, description, purgeReason, createdBy;
        public bool isShared, restricted, protectedFolder;
        // false: on the list of nodes the client is asked to upload again (set in state.json); true once it has.
        public bool? removeFromReupdateList;
        public List<string> labels = new List<string>();
        public NodeSettings settings = new NodeSettings();
        public JObject clientProperties;
        public ContentProps contentProperties;
        public Dictionary<string, Dictionary<string, string>> properties;
        // What the service's recognition found in a photo (set in state.json): the place it was taken, the things in it.
        public string location;
        public List<string> things;
    }

    public class NodeSettings
    {
        public bool hidden;
    }

    public class ContentProps
    {
        public string md5, contentType, extension, contentDate;
        public long size;
        public int version;
    }

    public class Customer
    {
        public string user_id, name = "Local Customer", email = "customer@localhost", postal_code = "", mobile_number = "";
        public string status = "ACTIVE", termsOfUse = "1.0.0";
        public long quota = 5L << 30;
        public List<string> plans = new List<string>();
        public JArray benefits = new JArray();
        public Dictionary<string, string> features = new Dictionary<string, string> { ["this_day"] = "enabled", ["stories"] = "enabled" };
        // The account's setting for recognising places and things in its photos (set in state.json).
        public bool recognitionEnabled;
    }

    // A story the service made of the customer's photos (set in state.json): its title, subtitle and photos, the first its cover.
    public class Story
    {
        public string id, name, subtitle, activationDate;
        public List<string> nodes = new List<string>();
    }

    public class Upload
    {
        public string uploadId, nodeId, md5, status, errorCode;
        public long fileSize, partSize;
        public SortedDictionary<int, JObject> parts = new SortedDictionary<int, JObject>();
    }

    public class State
    {
        public Customer customer = new Customer();
        public string secret, rootId;
        public long seq;
        public Dictionary<string, Node> nodes = new Dictionary<string, Node>();
        public Dictionary<string, long> nodeSeq = new Dictionary<string, long>();
        public Dictionary<string, string> localIds = new Dictionary<string, string>(), trashedWith = new Dictionary<string, string>(), sources = new Dictionary<string, string>();
        public Dictionary<string, Upload> uploads = new Dictionary<string, Upload>();
        public List<Story> stories = new List<Story>();
    }

    public class Tokens
    {
        public Dictionary<string, JObject> codes = new Dictionary<string, JObject>(), access = new Dictionary<string, JObject>(), refresh = new Dictionary<string, JObject>();
        // Website session cookie value → the refresh token it was given for.
        public Dictionary<string, string> cookies = new Dictionary<string, string>();
    }

    // Content sent by a client, saved to a temporary file with its md5.
    public class Incoming
    {
        public JObject Meta = new JObject();
        public string Tmp, Md5, ContentMd5;
        public long Size;
    }

    public static class Store
    {
        public static readonly object Lock = new object();
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, DateParseHandling = DateParseHandling.None };
        static readonly JsonSerializer Serializer = JsonSerializer.Create(Settings);
        public static string Dir, BaseUrl;
        public static State S;
        public static Tokens T;
        public static event Action Changed;
        // The application making the request (set per request): the creator of the nodes it makes.
        public static readonly AsyncLocal<string> Caller = new AsyncLocal<string>();
        static bool dirty, changed;

        public static void Load(string dir)
        {
            Dir = dir;
            foreach (var d in new[] { "content", "parts", "tmp", "files", "uploads" })
            {
                Directory.CreateDirectory(Path.Combine(dir, d));
            }
            S = Read<State>("state.json") ?? new State();
            T = Read<Tokens>("tokens.json") ?? new Tokens();
            S.secret ??= Rand(32);
            S.customer.user_id ??= "C" + Convert.ToHexString(RandomNumberGenerator.GetBytes(7));
            S.stories.ForEach(s => s.id ??= NewId());
            Save();
        }

        static TV Read<TV>(string name)
        {
            var path = Path.Combine(Dir, name);
            return File.Exists(path) ? JsonConvert.DeserializeObject<TV>(File.ReadAllText(path), Settings) : default;
        }

        static void Write(string name, object o)
        {
            var path = Path.Combine(Dir, name);
            File.WriteAllText(path + ".tmp", JsonConvert.SerializeObject(o, Formatting.Indented, Settings));
            File.Move(path + ".tmp", path, true);
        }

        public static void Save()
        {
            Write("state.json", S);
            Write("tokens.json", T);
        }

        public static void MarkDirty() => dirty = true;

        // Called after each request: persists what it changed and tells push listeners about cloud changes.
        public static void Flush()
        {
            var notify = false;
            lock (Lock)
            {
                if (dirty)
                {
                    Save();
                }
                notify = changed;
                dirty = changed = false;
            }
            if (notify)
            {
                Changed?.Invoke();
            }
        }

        public static string Now() => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);

        public static string Rand(int bytes) => Convert.ToBase64String(RandomNumberGenerator.GetBytes(bytes)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        public static string NewId() => Rand(16);

        public static string BlobPath(string id) => Path.Combine(Dir, "content", id);

        public static JObject ToJ(object o) => JObject.FromObject(o, Serializer);

        // Every mutation of a node gets the next change number and a line in changes.jsonl.
        public static void Record(Node n, string op)
        {
            S.seq++;
            S.nodeSeq[n.id] = S.seq;
            File.AppendAllText(Path.Combine(Dir, "changes.jsonl"),
                JsonConvert.SerializeObject(new { seq = S.seq, time = Now(), op, id = n.id, status = n.status }) + "\n");
            dirty = changed = true;
        }

        public static void Touch(Node n, string op)
        {
            n.version++;
            n.modifiedDate = Now();
            Record(n, op);
        }

        public static Node Get(string id) => id != null && S.nodes.TryGetValue(id, out var n) ? n : null;

        public static Node Live(string id) => Get(id) is Node n && n.status != "PURGED" ? n : null;

        public static Node EnsureRoot()
        {
            if (Get(S.rootId) is Node root)
            {
                return root;
            }
            root = NewNode("FOLDER", null, null);
            root.isRoot = true;
            S.rootId = root.id;
            Record(root, "create");
            return root;
        }

        public static Node NewNode(string kind, string name, string parentId)
        {
            var now = Now();
            var n = new Node { id = NewId(), kind = kind, name = name, status = "AVAILABLE", createdDate = now, modifiedDate = now, createdBy = Caller.Value };
            if (parentId != null)
            {
                n.parents.Add(parentId);
            }
            S.nodes[n.id] = n;
            return n;
        }

        public static IEnumerable<Node> Children(string id) => S.nodes.Values.Where(n => n.status != "PURGED" && n.parents.Contains(id));

        public static List<Node> Descendants(Node n)
        {
            var list = new List<Node>();
            var queue = new Queue<Node>(new[] { n });
            while (queue.Count > 0)
            {
                foreach (var child in Children(queue.Dequeue().id).Where(x => !list.Contains(x)))
                {
                    list.Add(child);
                    queue.Enqueue(child);
                }
            }
            return list;
        }

        public static Node Sibling(string parentId, string name, Node except = null) =>
            S.nodes.Values.FirstOrDefault(n => n != except && n.status == "AVAILABLE" && n.name == name && n.parents.Contains(parentId));

        public static string FreeName(string parentId, string name)
        {
            var ext = Path.GetExtension(name);
            var stem = name.Substring(0, name.Length - ext.Length);
            for (var i = 1; ; i++)
            {
                var candidate = $"{stem}({i}){ext}";
                if (Sibling(parentId, candidate) == null)
                {
                    return candidate;
                }
            }
        }

        public static int Depth(Node n)
        {
            var depth = 0;
            while (n != null && n.parents.Count > 0 && depth < 1000)
            {
                n = Get(n.parents[0]);
                depth++;
            }
            return depth;
        }

        public static long UsedBytes() =>
            S.nodes.Values.Where(n => n.kind == "FILE" && (n.status == "AVAILABLE" || n.status == "TRASH")).Sum(n => n.contentProperties?.size ?? 0);

        static readonly Dictionary<string, string> Mimes = new Dictionary<string, string>
        {
            ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["png"] = "image/png", ["gif"] = "image/gif", ["heic"] = "image/heic",
            ["tif"] = "image/tiff", ["tiff"] = "image/tiff", ["bmp"] = "image/bmp", ["webp"] = "image/webp",
            ["mp4"] = "video/mp4", ["mov"] = "video/quicktime", ["m4v"] = "video/x-m4v", ["avi"] = "video/x-msvideo",
            ["txt"] = "text/plain", ["pdf"] = "application/pdf", ["json"] = "application/json", ["html"] = "text/html", ["zip"] = "application/zip"
        };

        public static string Mime(string ext) => ext != null && Mimes.TryGetValue(ext, out var m) ? m : "application/octet-stream";

        public static async Task<Incoming> SaveTmp(Stream body, Incoming inc)
        {
            inc.Tmp = Path.Combine(Dir, "tmp", Guid.NewGuid().ToString("n"));
            using (var md5 = IncrementalHash.CreateHash(HashAlgorithmName.MD5))
            using (var file = File.Create(inc.Tmp))
            {
                var buffer = new byte[81920];
                int read;
                while ((read = await body.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    md5.AppendData(buffer, 0, read);
                    await file.WriteAsync(buffer, 0, read);
                    inc.Size += read;
                }
                inc.Md5 = Convert.ToHexString(md5.GetHashAndReset()).ToLowerInvariant();
            }
            return inc;
        }

        public static void Drop(Incoming inc)
        {
            if (inc?.Tmp != null && File.Exists(inc.Tmp))
            {
                File.Delete(inc.Tmp);
            }
        }
    }

    // The filter and sort grammar the client sends: field:value terms, AND/OR/NOT, (groups), value* prefixes.
    public static class Query
    {
        static readonly Regex Tokens = new Regex(@"\(|\)|(?:\\.|[^\s()\\])+");

        public static Func<JObject, bool> Filter(string filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
            {
                return _ => true;
            }
            var t = Tokens.Matches(filter).Select(m => m.Value).ToList();
            var i = 0;
            string Peek() => i < t.Count ? t[i] : null;

            Func<JObject, bool> Or()
            {
                var a = And();
                while (Peek() == "OR")
                {
                    i++;
                    var l = a;
                    var r = And();
                    a = n => l(n) || r(n);
                }
                return a;
            }

            Func<JObject, bool> And()
            {
                var a = Not();
                while (Peek() != null && Peek() != "OR" && Peek() != ")")
                {
                    if (Peek() == "AND")
                    {
                        i++;
                    }
                    var l = a;
                    var r = Not();
                    a = n => l(n) && r(n);
                }
                return a;
            }

            Func<JObject, bool> Not()
            {
                if (Peek() != "NOT")
                {
                    return Term();
                }
                i++;
                var x = Not();
                return n => !x(n);
            }

            Func<JObject, bool> Term()
            {
                var w = t[i++];
                if (w == "(")
                {
                    var e = Or();
                    if (t[i++] != ")")
                    {
                        throw new FormatException("missing )");
                    }
                    return e;
                }
                var colon = w.IndexOf(':');
                if (colon <= 0)
                {
                    throw new FormatException("bad term " + w);
                }
                var field = w.Substring(0, colon);
                var values = new List<string>();
                var all = false;
                if (colon == w.Length - 1 && Peek() == "(")
                {
                    for (i++; t[i] != ")"; i++)
                    {
                        if (t[i] == "AND")
                        {
                            all = true;
                        }
                        else if (t[i] != "OR")
                        {
                            values.Add(t[i]);
                        }
                    }
                    i++;
                }
                else
                {
                    values.Add(w.Substring(colon + 1));
                }
                values = values.Select(v => Regex.Replace(v, @"\\(.)", "$1")).ToList();
                if (field == "all")
                {
                    return n => values.All(v => ((string)n["name"] ?? "").Contains(v, StringComparison.OrdinalIgnoreCase));
                }
                return n => all ? values.All(v => Match(n, field, v)) : values.Any(v => Match(n, field, v));
            }

            var result = Or();
            if (i < t.Count)
            {
                throw new FormatException("unexpected " + t[i]);
            }
            return result;
        }

        // An unknown or missing field matches nothing.
        static bool Match(JObject n, string field, string value)
        {
            if (field == "ownerOnly")
            {
                return value == "true";
            }
            if (field == "type")
            {
                var type = (string)n.SelectToken("contentProperties.contentType") ?? "";
                return value == "PHOTOS" ? type.StartsWith("image/") : value == "VIDEOS" && type.StartsWith("video/");
            }
            JToken token;
            try
            {
                token = n.SelectToken(field);
            }
            catch (JsonException)
            {
                return false;
            }
            if (token == null)
            {
                return false;
            }
            foreach (var x in token is JArray a ? a.ToArray() : new[] { token })
            {
                var s = x.Type == JTokenType.Boolean ? ((bool)x ? "true" : "false") : x.ToString();
                if (value.EndsWith("*") ? s.StartsWith(value.TrimEnd('*'), StringComparison.OrdinalIgnoreCase) : s.Equals(value, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        // sort = ["field DIR", ...] (double or single quotes); ties fall back to createdDate, then id.
        public static void Sort(List<JObject> list, string sort)
        {
            var keys = (sort ?? "").Trim('[', ']', ' ').Split(',')
                .Select(s => s.Trim(' ', '"', '\'').Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .Where(p => p.Length > 0)
                .Select(p => (field: p[0], desc: p.Length > 1 && p[1].Equals("DESC", StringComparison.OrdinalIgnoreCase)))
                .Append(("createdDate", false)).Append(("id", false)).ToList();
            list.Sort((a, b) =>
            {
                foreach (var (field, desc) in keys)
                {
                    var r = Compare(a.SelectToken(field), b.SelectToken(field));
                    if (r != 0)
                    {
                        return desc ? -r : r;
                    }
                }
                return 0;
            });
        }

        static int Compare(JToken a, JToken b)
        {
            if (a == null || b == null)
            {
                return a == null ? (b == null ? 0 : -1) : 1;
            }
            if ((a.Type == JTokenType.Integer || a.Type == JTokenType.Float) && (b.Type == JTokenType.Integer || b.Type == JTokenType.Float))
            {
                return ((double)a).CompareTo((double)b);
            }
            return string.CompareOrdinal(a.ToString(), b.ToString());
        }
    }
}
