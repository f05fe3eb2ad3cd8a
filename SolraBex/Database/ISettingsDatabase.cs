using JetBrains.Annotations;
using Newtonsoft.Json.Linq;

namespace Amazon.CloudDrive.Database
{
  /// <summary>
  /// JSON-backed settings store; Load reads the file and Flush writes it back.
  /// </summary>
  public interface ISettingsDatabase
  {
    string SettingsPath { get; }
    /// <summary>
    /// changed reports whether the file content differs from what was held in memory.
    /// </summary>
    bool Load(out bool changed);
    /// <summary>
    /// With null, the settings currently held are written; otherwise the given object is.
    /// </summary>
    bool Flush(JObject settings = null);

    /// <summary>
    /// Gets the value from the nested heirarchy.
    /// </summary>
    /// <param name="name">uses / to delimit progressions deeper into namespace</param>
    /// <returns>The value from the settings file if one exists. otherwise the default value</returns>
    [CanBeNull]
    T Get<T>(string name, [CanBeNull] T defaultValue = default);

    /// <summary>
    /// Sets a particular nested value of type <see cref="T"/>. If the value does not exist, create it.
    /// </summary>
    /// <param name="name">uses / to delimit progressions deeper into namespace</param>
    /// <param name="value">The value to set</param>
    bool Set<T>(string name, [CanBeNull] T value);
  }
}
