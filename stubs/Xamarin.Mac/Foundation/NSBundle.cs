// Stand-in for the Apple Foundation framework (Xamarin.Mac is not available on Linux): the main bundle (a
// folder shipped beside the program), user defaults and process information (the macOS version among it).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Foundation
{
    /// <summary>
    /// Unlike Foundation, the bundle reads only an XML Info.plist and .strings text from its
    /// folder, and it chooses localised resources without regard to the user's language settings.
    /// </summary>
    public class NSBundle : NSObject
    {
        static readonly string[] ImageTypes = { "png", "tiff", "tif", "jpg", "jpeg", "gif", "icns", "pdf" };
        static NSBundle main;
        readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>>();
        NSDictionary info;

        // bundlePath is the .app folder; its Contents holds Info.plist and Resources/.
        public NSBundle(string bundlePath)
        {
            BundlePath = bundlePath;
            string contents = Path.Combine(bundlePath, "Contents");
            ResourcePath = Directory.Exists(contents) ? Path.Combine(contents, "Resources") : bundlePath;
            InfoPlistPath = Path.Combine(Directory.Exists(contents) ? contents : bundlePath, "Info.plist");
        }

        // <program folder>/SolraBex.app when it exists, otherwise the program folder itself.
        public static NSBundle MainBundle
        {
            get
            {
                if (main == null)
                {
                    string app = Path.Combine(AppContext.BaseDirectory, "SolraBex.app");
                    main = new NSBundle(Directory.Exists(app) ? app : AppContext.BaseDirectory.TrimEnd('/'));
                }

                return main;
            }
        }

        string InfoPlistPath { get; }
        public string BundlePath { get; }
        public string ResourcePath { get; }
        public string BundleIdentifier => ObjectForInfoDictionary("CFBundleIdentifier")?.ToString();

        public NSDictionary InfoDictionary
        {
            get
            {
                lock (tables)
                {
                    return info ??= File.Exists(InfoPlistPath) ? PropertyList.ReadFile(InfoPlistPath) as NSDictionary ?? new NSDictionary() : new NSDictionary();
                }
            }
        }

        public NSObject ObjectForInfoDictionary(string key) => InfoDictionary.ObjectForKey(new NSString(key));

        public string PathForResource(string name, string ofType) => PathForResource(name, ofType, null);

        public string PathForResource(string name, string ofType, string subpath)
        {
            string file = string.IsNullOrEmpty(ofType) ? name : name + "." + ofType.TrimStart('.');
            string dir = string.IsNullOrEmpty(subpath) ? ResourcePath : Path.Combine(ResourcePath, subpath);
            // After the resource folder itself, only the English and Base localisation folders are
            // searched. Foundation searches the .lproj folders in the order of the user's
            // preferred languages.
            foreach (string d in new[] { dir, Path.Combine(dir, "en.lproj"), Path.Combine(dir, "Base.lproj") })
            {
                string p = Path.Combine(d, file);
                if (File.Exists(p) || Directory.Exists(p))
                {
                    return p;
                }
            }

            return null;
        }

        public string PathForImageResource(string name)
        {
            if (Path.HasExtension(name) && PathForResource(name, null) is string exact)
            {
                return exact;
            }

            return ImageTypes.Select(t => PathForResource(name, t)).FirstOrDefault(p => p != null);
        }

        // The translation from <table>.strings (default Localizable), else value, else the key.
        public string LocalizedString(string key, string value, string table)
        {
            if (key == null)
            {
                return value ?? string.Empty;
            }

            Dictionary<string, string> strings;
            lock (tables)
            {
                string name = string.IsNullOrEmpty(table) ? "Localizable" : table;
                if (!tables.TryGetValue(name, out strings))
                {
                    string path = PathForResource(name, "strings");
                    tables[name] = strings = path == null ? new Dictionary<string, string>() : StringsFile.Parse(File.ReadAllText(path));
                }
            }

            return strings.TryGetValue(key, out string found) ? found : string.IsNullOrEmpty(value) ? key : value;
        }

        public NSString GetLocalizedString(string key, string value = null, string table = null) =>
            new NSString(LocalizedString(key, value, table));

        public NSString GetLocalizedString(NSString key, NSString value, NSString table) =>
            GetLocalizedString((string)key, (string)value, (string)table);
    }

    // Reads "key" = "value"; lines of a .strings file (comments and escapes as Apple writes them).
    static class StringsFile
    {
        public static Dictionary<string, string> Parse(string text)
        {
            var result = new Dictionary<string, string>();
            int i = 0;
            while (true)
            {
                string key = Next(text, ref i);
                if (key == null || !Expect(text, ref i, '='))
                {
                    return result;
                }

                string value = Next(text, ref i);
                if (value == null)
                {
                    return result;
                }

                result[key] = value;
                Expect(text, ref i, ';');
            }
        }

        static void SkipSpace(string s, ref int i)
        {
            while (i < s.Length)
            {
                if (char.IsWhiteSpace(s[i]))
                {
                    i++;
                }
                else if (s.AsSpan(i).StartsWith("//"))
                {
                    int end = s.IndexOf('\n', i);
                    i = end < 0 ? s.Length : end + 1;
                }
                else if (s.AsSpan(i).StartsWith("/*"))
                {
                    int end = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? s.Length : end + 2;
                }
                else
                {
                    return;
                }
            }
        }

        static bool Expect(string s, ref int i, char c)
        {
            SkipSpace(s, ref i);
            if (i < s.Length && s[i] == c)
            {
                i++;
                return true;
            }

            return false;
        }

        static string Next(string s, ref int i)
        {
            SkipSpace(s, ref i);
            if (i >= s.Length)
            {
                return null;
            }

            var sb = new StringBuilder();
            if (s[i] != '"')
            {
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '.'))
                {
                    sb.Append(s[i++]);
                }

                return sb.Length == 0 ? null : sb.ToString();
            }

            for (i++; i < s.Length && s[i] != '"'; i++)
            {
                if (s[i] != '\\' || i + 1 >= s.Length)
                {
                    sb.Append(s[i]);
                    continue;
                }

                char e = s[++i];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 't': sb.Append('\t'); break;
                    case 'r': sb.Append('\r'); break;
                    case 'U':
                    case 'u':
                        if (i + 4 < s.Length && int.TryParse(s.AsSpan(i + 1, 4), NumberStyles.HexNumber, null, out int code))
                        {
                            sb.Append((char)code);
                            i += 4;
                        }

                        break;
                    default: sb.Append(e); break;
                }
            }

            i++;
            return sb.ToString();
        }
    }

    // XML property lists: dict, array, string, integer, real, true/false, date, data.
    static class PropertyList
    {
        /// <summary>
        /// Only XML property lists can be read. Foundation also reads the binary format, which
        /// XDocument.Load rejects with an XmlException.
        /// </summary>
        public static NSObject ReadFile(string path)
        {
            XElement root = XDocument.Load(path).Root;
            return root?.Elements().Select(Convert).FirstOrDefault();
        }

        static NSObject Convert(XElement e)
        {
            switch (e.Name.LocalName)
            {
                case "dict":
                    var d = new NSMutableDictionary();
                    foreach (XElement k in e.Elements("key"))
                    {
                        XElement v = k.ElementsAfterSelf().FirstOrDefault();
                        if (v != null)
                        {
                            d[new NSString(k.Value)] = Convert(v);
                        }
                    }

                    return d;
                case "array":
                    var a = new NSMutableArray();
                    foreach (XElement x in e.Elements())
                    {
                        a.Add(Convert(x));
                    }

                    return a;
                case "string": return new NSString(e.Value);
                case "integer": return NSNumber.FromInt64(long.Parse(e.Value.Trim(), CultureInfo.InvariantCulture));
                case "real": return NSNumber.FromDouble(double.Parse(e.Value.Trim(), CultureInfo.InvariantCulture));
                case "true": return NSNumber.FromBoolean(true);
                case "false": return NSNumber.FromBoolean(false);
                case "date": return (NSDate)DateTime.Parse(e.Value.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
                case "data": return NSData.FromArray(System.Convert.FromBase64String(string.Concat(e.Value.Where(c => !char.IsWhiteSpace(c)))));
                default: return null;
            }
        }
    }

    public class NSUserDefaults : NSObject
    {
        readonly Dictionary<string, NSObject> values = new Dictionary<string, NSObject>();

        public static NSUserDefaults StandardUserDefaults { get; } = new NSUserDefaults();

        public NSObject this[string key]
        {
            get { lock (values) return values.TryGetValue(key, out var v) ? v : null; }
            set { lock (values) if (value == null) values.Remove(key); else values[key] = value; }
        }

        /// <summary>
        /// A stored NSNumber gives null here. Foundation's stringForKey: returns the number's
        /// string value and gives nil only for other types.
        /// </summary>
        public string StringForKey(string defaultName) => (this[defaultName] as NSString)?.ToString();
        public void SetBool(bool value, string defaultName) => this[defaultName] = NSNumber.FromBoolean(value);
        public void SetString(string value, string defaultName) => this[defaultName] = value == null ? null : new NSString(value);
        /// <summary>
        /// Returns true without writing anything, because the values live only in this object's
        /// dictionary. Foundation persists user defaults for later launches.
        /// </summary>
        public bool Synchronize() => true;
    }

    public class NSProcessInfo : NSObject
    {
        public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo();

        // The program path first, then the arguments, as on macOS.
        public string[] Arguments => Environment.GetCommandLineArgs();

        /// <summary>
        /// Reports the memory that the .NET garbage collector treats as available, which can be a
        /// container or configured limit. Foundation's physicalMemory reports the installed RAM.
        /// </summary>
        public ulong PhysicalMemory => (ulong)GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;

        // The macOS release these frameworks stand in for (README), not this machine's kernel.
        public NSOperatingSystemVersion OperatingSystemVersion => new NSOperatingSystemVersion(11, 7, 0);

        // Activities (App Nap / sleep prevention) have no effect here; the token is kept for EndActivity.
        public NSObject BeginActivity(NSActivityOptions options, string reason) => new NSObject();
        public void EndActivity(NSObject activity) { }
    }

    public struct NSOperatingSystemVersion
    {
        public nint Major;
        public nint Minor;
        public nint PatchVersion;

        public NSOperatingSystemVersion(nint major, nint minor, nint patchVersion)
        {
            Major = major;
            Minor = minor;
            PatchVersion = patchVersion;
        }
    }
}
