using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// Reads a changes response, which is a series of JSON objects, one per line. Each call to
    /// GetJsonTextReader gives a reader over the next line only, so a fresh reader never loses
    /// text buffered by the previous one.
    /// </summary>
    public sealed class GetChangesStreamReader : IDisposable
    {
        private readonly StreamReader _reader;

        public GetChangesStreamReader(BufferedStream stream)
        {
            _reader = new StreamReader(stream, Encoding.UTF8, false, 4096, leaveOpen: true);
        }

        public bool EndOfStream => _reader.EndOfStream;

        public JsonTextReader GetJsonTextReader() => new JsonTextReader(new StringReader(_reader.ReadLine() ?? string.Empty));

        public void Dispose() => _reader.Dispose();
    }
}
