using System.Security.Cryptography;

namespace System
{
    /// <summary>
    /// CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320). As a HashAlgorithm the hash is the
    /// four bytes of the value, most significant first.
    /// </summary>
    public sealed class Crc32 : HashAlgorithm
    {
        private static readonly uint[] Table = CreateTable();
        private uint _state;

        public Crc32()
        {
            HashSizeValue = 32;
            Initialize();
        }

        public override void Initialize()
        {
            _state = uint.MaxValue;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            _state = Update(_state, array, ibStart, cbSize);
        }

        protected override byte[] HashFinal()
        {
            var value = ~_state;
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        public static uint Compute(byte[] buffer)
        {
            return Compute(0, buffer);
        }

        /// <summary>
        /// Continues from the value of the data before buffer, so chunks can be checked one by one.
        /// </summary>
        public static uint Compute(uint seed, byte[] buffer)
        {
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));

            return ~Update(~seed, buffer, 0, buffer.Length);
        }

        private static uint Update(uint state, byte[] buffer, int offset, int count)
        {
            for (var i = offset; i < offset + count; i++)
            {
                state = Table[(state ^ buffer[i]) & 0xFF] ^ (state >> 8);
            }

            return state;
        }

        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                var c = n;
                for (var k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }

                table[n] = c;
            }

            return table;
        }
    }
}
