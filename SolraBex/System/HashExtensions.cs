/*
 * Extension methods that turn strings, byte arrays and streams into digests (MD5 by default,
 * CRC32, or any name HashAlgorithm.Create accepts) and convert digests to and from text. String
 * overloads encode with Encoding.Default unless given an encoding, then hand the bytes to the
 * byte-array overloads, which get their algorithm from CreateHashAlgorithm. Stream overloads seek
 * to the start before and after reading, so the stream must be seekable and is left rewound for
 * the caller. ToMd5AndCrc reads the stream once and feeds both algorithms from the same buffer.
 * ToHexString and ToByteArray are inverses over lowercase or uppercase two-digit hex.
 */
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Amazon.CloudDrive.Helpers;

namespace System
{
    public static class HashExtensions
    {
        /// <summary>
        /// Passed to HashAlgorithm.Create by name; CRC32 below is instead matched in
        /// CreateHashAlgorithm and built locally.
        /// </summary>
        public const string MD5 = "MD5";
        public const string CRC32 = "CRC32";
        
        public const string DefaultHashAlgorithm = MD5;
        /// <summary>
        /// Bytes requested per Read in the stream loops; a Read may return fewer.
        /// </summary>
        private const int BufferSize = 4096;

        public static string ToBase64String(this byte[] content)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));

            return Convert.ToBase64String(content);
        }
        
        /// <summary>
        /// Base64url form: '+' and '/' become '-' and '_' and padding is dropped, e.g. bytes {0xFB,
        /// 0xFF} give "+/8=" and then "-_8".
        /// </summary>
        public static string ToBase64UrlString(this byte[] content)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));

            return Convert.ToBase64String(content)
                .Replace('+', '-')
                .Replace('/', '_')
                .TrimEnd('=');
        }

        public static uint ToCrc32(this string content)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));

            // Encoding.Default depends on the runtime and platform, so the CRC of non-ASCII text
            // can differ between machines unless an explicit encoding is passed.
            return ToCrc32(content, Encoding.Default);
        }

        public static uint ToCrc32(this string content, Encoding encoding)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));

            if (encoding == null)
                throw new ArgumentNullException(nameof(encoding));

            return ToCrc32(encoding.GetBytes(content));
        }

        public static uint ToCrc32(this byte[] content)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));

            return Crc32.Compute(content);
        }

        public static uint ToCrc32(this Stream content, CancellationToken cancellationToken)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));

            // Starts at zero and is passed back into Crc32.Compute with each chunk, so the chunks
            // are combined into one running value; an empty stream returns 0.
            uint hash = 0;
            content.Seek(0, SeekOrigin.Begin);
            var buffer = new byte[BufferSize];
            int length;
            while ((length = content.Read(buffer, 0, BufferSize)) > 0)
            {
                // The token is checked only after a successful read, so cancellation is noticed
                // between chunks and never during a blocking Read.
                cancellationToken.ThrowIfCancellationRequested();

                var chunk = buffer;
                // Crc32.Compute takes a whole array, so a short read is copied into an array of
                // exactly that length; otherwise leftover bytes from the previous read would be
                // hashed too. For a 5000-byte stream the reads are 4096 and then 904, and the
                // second one becomes a 904-byte array.
                if (length < BufferSize)
                {
                    var subBuffer = new byte[length];
                    Array.ConstrainedCopy(buffer, 0, subBuffer, 0, length);
                    chunk = subBuffer;
                }
                hash = Crc32.Compute(hash, chunk);
            }
            // Rewinds so the caller can read or upload the same stream next.
            content.Seek(0, SeekOrigin.Begin);
            return hash;
        }

        public static byte[] ToHash(this string content)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));

            return ToHash(content, MD5);
        }

        public static byte[] ToHash(this string content, string hashName)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));

            if (hashName == null)
                throw new ArgumentNullException(nameof(hashName));

            return ToHash(content, hashName, Encoding.Default);
        }

        public static byte[] ToHash(this string content, string hashName, Encoding encoding)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));

            if (hashName == null)
                throw new ArgumentNullException(nameof(hashName));

            if (encoding == null)
                throw new ArgumentNullException(nameof(encoding));

            return ToHash(encoding.GetBytes(content), hashName);
        }

        public static byte[] ToHash(this byte[] content)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));

            return ToHash(content, MD5);
        }
        public static byte[] ToHash(this byte[] content, string hashName)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));

            if (hashName == null)
                throw new ArgumentNullException(nameof(hashName));

            // The algorithm is disposed after one ComputeHash, so each call gets a fresh instance
            // with no shared state.
            using (var hashAlgorithm = CreateHashAlgorithm(hashName))
                return hashAlgorithm.ComputeHash(content);
        }

        public static byte[] ToHash(this Stream content, CancellationToken cancellationToken)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));

            return ToHash(content, MD5, cancellationToken);
        }

        public static byte[] ToHash(this Stream content, string hashName, CancellationToken cancellationToken)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));

            if (hashName == null)
                throw new ArgumentNullException(nameof(hashName));

            using (var cancellableStream = new CancellableStream(content, cancellationToken, leaveOpen: true))
            using (var hashAlgorithm = CreateHashAlgorithm(hashName))
            {
                // ComputeHash reads from the current position to the end, so seeking first makes
                // the digest cover the whole stream wherever the caller left it.
                cancellableStream.Seek(0, SeekOrigin.Begin);
                var hash = hashAlgorithm.ComputeHash(cancellableStream);
                cancellableStream.Seek(0, SeekOrigin.Begin);
                return hash;
            }
        }

        public static Md5AndCrcValue ToMd5AndCrc(this Stream content, CancellationToken cancellationToken)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));

            // Checked before any Seek, so a call that is already cancelled leaves the stream
            // position untouched.
            cancellationToken.ThrowIfCancellationRequested();

            using (var cancellableStream = new CancellableStream(content, cancellationToken, leaveOpen: true))
            using (var md5HashAlgorithm = CreateHashAlgorithm(MD5))
            using (var crc32HashAlgorithm = CreateHashAlgorithm(CRC32))
            {
                cancellableStream.Seek(0, SeekOrigin.Begin);
                
                var buffer = new byte[BufferSize];
                int length;

                while ((length = cancellableStream.Read(buffer, 0, BufferSize)) > 0)
                {
                    // Only the first length bytes of the buffer are used, so no copy is needed for
                    // short reads; a null output buffer means the transformed bytes are not kept.
                    md5HashAlgorithm.TransformBlock(buffer, 0, length, null, 0);
                    crc32HashAlgorithm.TransformBlock(buffer, 0, length, null, 0);
                }
                
                // Finalising with an empty block completes both digests; Hash may only be read
                // after TransformFinalBlock.
                md5HashAlgorithm.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
                crc32HashAlgorithm.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
                
                var md5 = md5HashAlgorithm.Hash;
                var crc32 = crc32HashAlgorithm.Hash;

                cancellableStream.Seek(0, SeekOrigin.Begin);
                return new Md5AndCrcValue(md5, crc32);
            }
        }
        
        /// <summary>
        /// Pairs the MD5 and CRC32 digests of one stream; the arrays are stored as given, and the
        /// hex strings are rebuilt on each property access.
        /// </summary>
        public sealed class Md5AndCrcValue
        {
            public Md5AndCrcValue(byte[] md5, byte[] crc32)
            {
                if (md5 == null) throw new ArgumentNullException(nameof(md5));
                if (crc32 == null) throw new ArgumentNullException(nameof(crc32));

                Md5 = md5;
                Crc32 = crc32;
            }

            public byte[] Crc32 { get; }
            public byte[] Md5 { get; }

            public string Crc32String => HashExtensions.ToHexString(Crc32);
            public string Md5String => HashExtensions.ToHexString(Md5);
        }

        public static string ToHashString(this string content)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));

            return ToHashString(content, MD5);
        }

        public static string ToHashString(this string content, string hashName)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));

            if (hashName == null)
                throw new ArgumentNullException(nameof(hashName));

            return ToHashString(content, hashName, Encoding.Default);
        }

        public static string ToHashString(this string content, string hashName, Encoding encoding)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));

            if (hashName == null)
                throw new ArgumentNullException(nameof(hashName));

            if (encoding == null)
                throw new ArgumentNullException(nameof(encoding));

            var hash = ToHash(content, hashName, encoding);
            return ToHexString(hash);
        }

        public static string ToHashString(this Stream content, CancellationToken cancellationToken)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));

            return ToHashString(content, MD5, cancellationToken);
        }

        public static string ToHashString(this Stream content, string hashName, CancellationToken cancellationToken)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));

            if (hashName == null)
                throw new ArgumentNullException(nameof(hashName));

            return ToHexString(ToHash(content, hashName, cancellationToken));
        }

        /// <summary>
        /// Each byte becomes exactly two lowercase digits, so {0x0A, 0xFF} gives "0aff" and the
        /// builder's capacity is exact.
        /// </summary>
        public static string ToHexString(this byte[] content)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));

            var hexString = new StringBuilder(content.Length * 2);
            foreach (var c in content)
                hexString.Append(c.ToString("x2"));
            return hexString.ToString();
        }

        /// <summary>
        /// Reads two characters per byte, so "0aff" or "0AFF" gives {0x0A, 0xFF}; an odd length is
        /// rejected up front, and a pair that is not hex makes byte.Parse throw.
        /// </summary>
        public static byte[] ToByteArray(this string hexString)
        {
            if (hexString == null)
                throw new ArgumentNullException(nameof(hexString));

            if (hexString.Length % 2 != 0)
                throw new ArgumentException(
                    string.Format(CultureInfo.InvariantCulture, "The binary key cannot have an odd number of digits: {0}",
                        hexString));

            var bytes = new byte[hexString.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                var hex = hexString.Substring(i * 2, 2);
                bytes[i] = byte.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return bytes;
        }

        public static HashAlgorithm CreateHashAlgorithm(string hashName)
        {
            if (hashName == null)
                throw new ArgumentNullException(nameof(hashName));

            // Only the CRC32 name is matched case-insensitively, so "crc32" also works; every
            // other name goes to HashAlgorithm.Create unchanged.
            switch (hashName.ToUpperInvariant())
            {
                 case CRC32:
                    // Crc32 is returned as a HashAlgorithm, so it serves through ComputeHash and
                    // TransformBlock like MD5 in the methods above.
                    return new Crc32();
                default:
                    return HashAlgorithm.Create(hashName);
            }
        }
    }
}
