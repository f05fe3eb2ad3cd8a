using System;
using System.IO;

namespace Amazon.Client.Metrics.Infrastructure {
	/// <summary>
	/// Abstracts interactions with the file system.
	/// Makes testing deterministic and easy.
	/// </summary>
	internal interface IFileSystem
	{
		bool Exists(string path);
		long GetFileSize(string path);
		void Delete(string path);
		/// <summary>
		/// Returns file paths found in the given folder.
		/// </summary>
		string[] GetFiles(string folderPath);

		DateTimeOffset GetFileCreationTime(string filePath);
		/// <summary>
		/// The caller owns and disposes the returned stream.
		/// </summary>
		Stream OpenFile(string filePath);
	}
}
