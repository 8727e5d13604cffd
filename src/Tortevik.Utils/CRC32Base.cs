/*
 * Computes CRC-32 checksums as a HashAlgorithm: HashCore feeds each chunk through AppendInternal
 * into the subclass's SafeProxy, which carries the running value in _currentCrc, and HashFinal
 * emits it as four bytes. Each SafeProxy gets a lookup table built once per polynomial and shared
 * through a static cache. Append processes sixteen bytes per step with that table, then finishes
 * the remainder one byte at a time.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Tortevik.Utils;

/// <summary>
/// An abstract base class for CRC-32 algorithms.
/// </summary>
public abstract class CRC32Base : HashAlgorithm
{
    private readonly bool _isBigEndian;
    protected abstract SafeProxy Proxy { get; }

    /// <summary>
    /// Holds the finished CRC after each chunk, not the inverted working register. Append undoes
    /// the final inversion on entry, so successive chunks continue the same checksum.
    /// </summary>
    private uint _currentCrc = 0;

    /// <summary>
    /// Initializes a new instance of <see cref="CRC32Base"/> class.
    /// </summary>
    /// <param name="isBigEndian">Whether the hash bytes are emitted in big-endian order.</param>
    protected CRC32Base(bool isBigEndian)
    {
        _isBigEndian = isBigEndian;
        // Thirty-two bits, matching the four bytes that HashFinal returns.
        HashSizeValue = 32;
    }

    /// <inheritdoc />
    public override void Initialize() => _currentCrc = 0;

    /// <inheritdoc />
    protected override void HashCore(byte[] input, int offset, int length)
        => _currentCrc = AppendInternal(_currentCrc, input, offset, length);

    /// <inheritdoc />
    protected override byte[] HashFinal()
        => _isBigEndian
            ? [(byte)(_currentCrc >> 24), (byte)(_currentCrc >> 16), (byte)(_currentCrc >> 8), (byte)_currentCrc]
            : [(byte)_currentCrc, (byte)(_currentCrc >> 8), (byte)(_currentCrc >> 16), (byte)(_currentCrc >> 24)];

    /// <summary>
    /// A zero-length chunk returns the running value unchanged without reaching the proxy.
    /// </summary>
    private uint AppendInternal(uint initial, byte[] input, int offset, int length)
        => length > 0
            ? Proxy.Append(initial, input, offset, length)
            : initial;

    /// <summary>
    /// The 'real' CRC32 implementation.
    /// </summary>
    protected class SafeProxy
    {
        /// <summary>
        /// Initializes a new instance of <see cref="SafeProxy"/> class.
        /// </summary>
        /// <param name="poly">The type of polynomial to use.</param>
        public SafeProxy(uint poly)
            => _table = GetTable(poly);

        /// <summary>
        /// Builds one table per polynomial and caches it in _tables, so every instance sharing a
        /// polynomial reuses the same array.
        /// </summary>
        private static uint[] GetTable(uint poly)
        {
            uint[]? table;
            if (!_tables.TryGetValue(poly, out table))
            {
                lock (_tables)
                {
                    if (!_tables.TryGetValue(poly, out table))
                    {
                        // Holds sixteen slices of 256 entries each. Entry t*256+i is the value of
                        // byte i after it has been shifted through 8*(t+1) zero bits.
                        table = new uint[16 * 256];
                        for (uint i = 0; i < 256; i++)
                        {
                            var res = i;
                            for (var t = 0; t < 16; t++)
                            {
                                // Shifts one bit, in reflected form, XORing in the polynomial when
                                // the low bit is 1.
                                for (var k = 0; k < 8; k++)
                                    res = ((res & 1) == 1) ? poly ^ (res >> 1) : (res >> 1);

                                // Each slice continues from the previous slice's value for the
                                // same byte, so slice t adds eight more shifts.
                                table[(t * 256) + i] = res;
                            }
                        }
                    }

                    _tables[poly] = table;
                }
            }

            return table;
        }

        private readonly uint[] _table;
        private static readonly Dictionary<uint, uint[]> _tables = [];

        public uint Append(uint crc, byte[] input, int offset, int length)
        {
            // With the initial 0 this gives 0xFFFFFFFF, the usual starting register.
            var crcLocal = uint.MaxValue ^ crc;

            // 16 bytes at once
            while (length >= 16)
            {
                var a = _table[768 + input[offset + 12]]
                    ^ _table[512 + input[offset + 13]]
                    ^ _table[256 + input[offset + 14]]
                    ^ _table[0 + input[offset + 15]];

                var b = _table[1792 + input[offset + 8]]
                    ^ _table[1536 + input[offset + 9]]
                    ^ _table[1280 + input[offset + 10]]
                    ^ _table[1024 + input[offset + 11]];

                var c = _table[2816 + input[offset + 4]]
                    ^ _table[2560 + input[offset + 5]]
                    ^ _table[2304 + input[offset + 6]]
                    ^ _table[2048 + input[offset + 7]];

                // Bytes 0–3 absorb the current register in little-endian order. Byte j uses slice
                // 15-j, so byte 0 reads at 3840 (slice 15) and byte 15 reads at 0 (slice 0).
                var d = _table[3840 + (((int)crcLocal & 0xFF) ^ input[offset])]
                    ^ _table[3584 + (((int)(crcLocal >> 8) & 0xFF) ^ input[offset + 1])]
                    ^ _table[3328 + (((int)(crcLocal >> 16) & 0xFF) ^ input[offset + 2])]
                    ^ _table[3072 + (((int)(crcLocal >> 24) & 0xFF) ^ input[offset + 3])];

                crcLocal = d ^ c ^ b ^ a;
                offset += 16;
                length -= 16;
            }

            // 1 byte at once
            while (length-- > 0)
                crcLocal = _table[(int)(crcLocal ^ input[offset++]) & 0xFF] ^ (crcLocal >> 8);

            // Applies the final inversion.
            return crcLocal ^ uint.MaxValue;
        }
    }

}
