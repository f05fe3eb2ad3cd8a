/*
 * Exposes embedded SQL scripts as strings. Each property reads its script again from the
 * assembly's manifest resources on every access, and nothing is cached between calls.
 */
using System.IO;
using System.Reflection;

namespace Amazon.CloudDrive.Resources
{
    public static class Assets
    {
        public static string cloud_drive_scanner_cold_boot => GetAsset("cloud_drive_scanner_cold_boot.sql");
        public static string cleanup_filerecord_dupes => GetAsset("cleanup_filerecord_dupes.sql");

        private static string GetAsset(string fileName)
        {
            var thisType = typeof(Assets);
            var thisAssembly = thisType.GetTypeInfo().Assembly;
            // The resource name is the fixed namespace-and-class prefix plus the file name, e.g.
            // "Amazon.CloudDrive.Resources.Assets.cleanup_filerecord_dupes.sql".
            Stream sqlStream = thisAssembly.GetManifestResourceStream($"Amazon.CloudDrive.Resources.Assets.{fileName}");

            string query = "";
            using (StreamReader reader = new StreamReader(sqlStream))
            {
                query = reader.ReadToEnd();
            }

            return query;
        }
    }
}
