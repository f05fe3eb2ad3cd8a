/*
 * Keeps settings in a JSON file that is read lazily into one JObject on first use and rewritten
 * whole on every change. Get checks a cache of deserialized values before a case-insensitive
 * lookup in the JObject, and Flush and Load clear that cache so later reads see the current JSON.
 * Access to the JObject and the file goes through one re-entrant lock, so Set can call Flush and
 * the lazy getter can call Load while holding it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Amazon.CloudDrive.Helpers;
using static System.IO.FileMode;

namespace Amazon.CloudDrive.Database.Settings
{
    public class SettingsDatabase : ISettingsDatabase
    {
        /// <summary>
        /// Static, so every instance shares it, even instances for different paths.
        /// </summary>
        private static readonly object SettingsWriteLock = new object();
        private readonly string _settingsPath;
        private readonly ConcurrentDictionary<string, object> _values;
        private JObject _settings;

        public SettingsDatabase([NotNull] string path)
        {
            _settingsPath = path ?? throw new ArgumentNullException(nameof(path));
            _values = new ConcurrentDictionary<string, object>();
        }

        public string SettingsHash { get; private set; }

        public string SettingsPath => _settingsPath;

        /// <summary>
        /// A missing file is created empty by Load, and a failed Load leaves an empty JObject in
        /// memory.
        /// </summary>
        private JObject SettingsJson
        {
            get
            {
                if (_settings == null)
                {
                    lock (SettingsWriteLock)
                    {
                        // this extra check is for intended behavior, not mistakes.
                        if (_settings == null)
                        {
                            if (!Load(out bool _))
                            {
                                _settings = new JObject();
                            }
                        }
                    }
                }

                return _settings;
            }
        }

        [CanBeNull]
        public T Get<T>([NotNull] string name, T defaultValue = default(T))
        {
            if (name == null) throw new ArgumentNullException(nameof(name));

            var success = false;
            object value = defaultValue;

            try
            {
                // The cache is keyed by the exact name while the JSON lookup ignores case. A value
                // cached as one T and read as another fails the cast below: Get<int> and then
                // Get<long> on one name logs an error and returns the default.
                if (!_values.TryGetValue(name, out value))
                {
                    JToken serializedValue;
                    lock (SettingsWriteLock)
                    {
                        success = SettingsJson.TryGetValue(name, StringComparison.InvariantCultureIgnoreCase, out serializedValue);
                    }

                    if (success)
                    {
                        value = serializedValue.ToObject<T>();
                        _values.TryAdd(name, value);
                    }
                    else
                    {
                        value = defaultValue;
                    }
                }

                return (T) value;
            }
            catch (Exception e)
            {
                App.Logger.Error(e, "Failed to deserialize {0} into an object of {1}", name, typeof(T).Name);
                return defaultValue;
            }
        }

        [CanBeNull]
        public bool Set<T>([NotNull] string name, [CanBeNull] T value)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));

            bool success;
            lock (SettingsWriteLock)
            {
                // Null is stored as an explicit JSON null, so the key stays present in the file.
                SettingsJson[name] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                // Written under the same lock: a reload in between would replace the settings and lose the value.
                success = Flush();
            }

            if (!success)
            {
                App.Logger.Error("Failed to write '{0}' setting.", name);
            }

            return success;
        }

        public bool Flush(JObject settings = null)
        {
            // A caller-supplied object is written without replacing the in-memory settings, and
            // the cache is cleared even if the write fails.
            settings = settings ?? SettingsJson;
            _values.Clear();
            try
            {
                lock (SettingsWriteLock)
                {
                    // Create truncates any existing file, and FileShare.None keeps others out
                    // until the indented JSON is written. SettingsHash is not updated here, so the
                    // next Load after a write reports changed.
                    using (var fs = new FileStream(_settingsPath, Create, FileAccess.ReadWrite, FileShare.None))
                    using (var sw = new StreamWriter(fs, Encoding.UTF8))
                    using (var jw = new JsonTextWriter(sw))
                    {
                        jw.Formatting = Formatting.Indented;
                        settings.WriteTo(jw);
                    }
                }
            }
            catch (Exception e)
            {
                App.Logger.Error(e, "Failed to write settings.");
                return false;
            }

            return true;
        }

        public bool Load(out bool changed)
        {
            changed = false;
            try
            {
                // A missing file becomes an empty one on disk and counts as a change, and
                // SettingsHash is left as it was.
                if (!File.Exists(_settingsPath))
                {
                    _settings = new JObject();
                    Flush();
                    changed = true;
                    return true;
                }

                // The HashStream digests the bytes read while parsing, and changed is set only
                // when that MD5 differs from the last one. The first successful load always sets
                // it.
                lock (SettingsWriteLock)
                using (var fs = new FileStream(_settingsPath, Open, FileAccess.Read, FileShare.Read))
                using (var hs = new HashStream(fs, true, false))
                using (var sr = new StreamReader(hs, Encoding.UTF8))
                using (var jr = new JsonTextReader(sr))
                {
                    _settings = JObject.Load(jr);
                    if (SettingsHash != hs.Md5Hash.ToHexString())
                    {
                        changed = true;
                        SettingsHash = hs.Md5Hash.ToHexString();
                    }
                }

                _values.Clear();
            }
            catch (Exception e)
            {
                App.Logger.Error(e, "Failed to open settings file.");
                return false;
            }

            return true;
        }
    }
}
