/*
 * Thin wrapper over System.IO that the retention policy uses to list, size, date and delete batch
 * files.
 */
using System;
using System.IO;

namespace Amazon.Client.Metrics.Infrastructure {
    internal class FileSystem : IFileSystem {
        public bool Exists(string path) {
            return File.Exists(path);
        }

        public long GetFileSize(string path) {
            return new FileInfo(path).Length;
        }

        public void Delete(string path) {
            File.Delete(path);
        }

        public string[] GetFiles(string folderPath) {
            // Lists only metricBatch*.log files, returned with folderPath as their prefix.
            return Directory.GetFiles(folderPath, "metricBatch*.log");
        }

        public DateTimeOffset GetFileCreationTime(string filePath) {
            // The local creation time, converted to a DateTimeOffset with the local offset.
            return new FileInfo(filePath).CreationTime;
        }

        public Stream OpenFile(string filePath) {
            return File.OpenRead(filePath);
        }
    }
}
