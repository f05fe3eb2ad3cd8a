// Stand-in for the Apple Foundation framework (Xamarin.Mac is not available on Linux): cookies and sort
// descriptors (data holders).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
    /// <summary>
    /// Cookies live only in this process's memory, unlike Foundation's shared cookie storage, which
    /// keeps them on disk. A cookie holds just its name, value, path and domain, so expiry and
    /// secure-only flags play no part in CookiesForUrl.
    /// </summary>
    public class NSHttpCookie : NSObject
    {
        public NSHttpCookie(string name, string value, string path, string domain)
        {
            Name = name;
            Value = value;
            Path = string.IsNullOrEmpty(path) ? "/" : path;
            Domain = domain;
        }

        public string Name { get; }
        public string Value { get; }
        public string Path { get; }
        public string Domain { get; }
    }

    public class NSHttpCookieStorage : NSObject
    {
        readonly List<NSHttpCookie> cookies = new List<NSHttpCookie>();

        public static NSHttpCookieStorage SharedStorage { get; } = new NSHttpCookieStorage();

        public NSHttpCookie[] Cookies
        {
            get { lock (cookies) return cookies.ToArray(); }
        }

        // Replaces a cookie with the same name, domain and path.
        public void SetCookie(NSHttpCookie cookie)
        {
            lock (cookies)
            {
                cookies.RemoveAll(c => c.Name == cookie.Name && c.Domain == cookie.Domain && c.Path == cookie.Path);
                cookies.Add(cookie);
            }
        }

        public void DeleteCookie(NSHttpCookie cookie)
        {
            lock (cookies)
            {
                cookies.Remove(cookie);
            }
        }

        public NSHttpCookie[] CookiesForUrl(NSUrl url)
        {
            string host = url?.Host ?? string.Empty, path = url?.Path ?? "/";
            return Cookies.Where(c =>
            {
                string d = (c.Domain ?? string.Empty).TrimStart('.');
                return (host == d || host.EndsWith("." + d, StringComparison.OrdinalIgnoreCase)) && path.StartsWith(c.Path, StringComparison.Ordinal);
            }).ToArray();
        }
    }

    public class NSSortDescriptor : NSObject
    {
        public NSSortDescriptor(string key, bool ascending)
        {
            Key = key;
            Ascending = ascending;
        }

        public string Key { get; }
        public bool Ascending { get; }
    }
}
