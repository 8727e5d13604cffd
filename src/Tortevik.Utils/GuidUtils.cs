/*
 * Produces time-ordered version 1 GUIDs and converts GUIDs to and from a 26-character base 32
 * form. On Windows it calls the native rpcrt4 generator and on Linux a managed generator that
 * keeps its clock, counter, clock sequence and node address in static fields guarded by a lock. A
 * generated value is used only when the status is RPC_S_OK; an exception, another status or any
 * other platform falls back to a random Guid.NewGuid. The same byte swap is applied to generated
 * GUIDs and on both sides of the base 32 conversion, so parsing undoes encoding.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;

namespace Tortevik.Utils;

public static class GuidUtils
{
	private const uint RPC_S_OK = 0;
	private const uint RPC_S_UUID_LOCAL_ONLY = 1824;

	#region guid sort order fix

	[DllImport("rpcrt4.dll", SetLastError = true)]
	[SupportedOSPlatform("windows")]
	static extern int UuidCreateSequential(out Guid guid);

	/// <summary>
	/// Reverses the first 4 bytes and swaps each of the next two byte pairs, flipping the
	/// endianness of the first three GUID fields as new Guid(bytes) reads them; applying it twice
	/// restores the input.
	/// </summary>
	static void SwapGuidBytes(ref byte[] guidBytes)
	{
		(guidBytes[0], guidBytes[3]) = (guidBytes[3], guidBytes[0]);
		(guidBytes[1], guidBytes[2]) = (guidBytes[2], guidBytes[1]);
		(guidBytes[4], guidBytes[5]) = (guidBytes[5], guidBytes[4]);
		(guidBytes[6], guidBytes[7]) = (guidBytes[7], guidBytes[6]);
	}

	/// <summary>
	/// Creates and returns sequential guid based on operation system knowledge of sequentials.
	/// </summary>
	public static Guid GetSequentialGuid()
	{
		Guid result;

		#region WINDOWS

		if (OperatingSystem.IsWindows())
		{
			try
			{
				if (UuidCreateSequential(out result) == RPC_S_OK)
				{
					var guidBytes = result.ToByteArray();
					SwapGuidBytes(ref guidBytes);
					return new(guidBytes);
				}
			}
			catch
			{
				// Exceptions, such as the native library failing to load, are discarded so the
				// random fallback below runs.
				;
			}
		}

		#endregion WINDOWS

		#region LINUX

		else if (OperatingSystem.IsLinux())
		{
			try
			{
				// A node address built from random bytes gives RPC_S_UUID_LOCAL_ONLY, so on such a
				// machine every call ends in the random fallback.
				if (GuidGenerator.UuidCreateSequential(out result) == RPC_S_OK)
				{
					var guidBytes = result.ToByteArray();
					SwapGuidBytes(ref guidBytes);
					return new(guidBytes);
				}
			}
			catch
			{
				;
			}
		}

		#endregion LINUX

		return Guid.NewGuid();
	}

	#endregion guid sort order fix

	#region guid to and from base32

	public const int GuidBase32Length = 26;

	public const string GuidBase32CheckPattern = "[a-vA-V0-9]{26}";

	#region GuidUtils.ToBase32String

	/// <summary>
	/// Returns a new base 32 representation of a <see cref="Guid"/>, without padding.
	/// </summary>
	public static string ToBase32String(this Guid guid)
	{
		var guidBytes = guid.ToByteArray();

		SwapGuidBytes(ref guidBytes);
		// Reversing all 16 bytes after the swap decides which GUID bytes lead the encoded string;
		// TryParseFromBase32String reverses first and swaps second to undo this.
		guidBytes = [.. guidBytes.Reverse()];

		// 16 bytes are 128 bits, which need 26 base 32 characters plus 6 padding characters to
		// fill 32; only the padding is trimmed.
		return Base32Encoding.ToBase32String(guidBytes).TrimEnd(Base32Encoding.Base32PadChar); // base 32 string is lowercase and is shorter than hex;
	}

	/// <summary>
	/// Returns a new <see cref="Guid"/> using the specified value.
	/// </summary>
	/// <param name="s">A base 32 string of length 26 or 32 (with /or w/o padding)</param>
	public static bool TryParseFromBase32String(string s, out Guid result)
	{
		if (s.Length is GuidBase32Length or 32)
		{
			try
			{
				// A 26-character input is padded back to 32 so the decoder sees whole blocks; a
				// failure while decoding is discarded and reported as false.
				var guidBytes = Base32Encoding.FromBase32String(s.PadRight(32, Base32Encoding.Base32PadChar));
				guidBytes = [.. guidBytes.Reverse()];
				SwapGuidBytes(ref guidBytes);
				result = new(guidBytes);
				return true;
			}
			catch
			{
				;
			}
		}

		result = default;
		return false;
	}

	#endregion GuidUtils.ToBase32String

	#endregion guid to and from base32

	#region copy of microsoft GuidGenerator

	#region UuidCreateSequential

	private static class GuidGenerator
	{
		const int TICKS_PER_CLOCK_TICK = 1000;

		/// <summary>
		/// Offset subtracted from DateTimeOffset ticks to get the timestamp, so the time counts
		/// 100-nanosecond ticks from that date.
		/// </summary>
		const ulong TICKS_15_OCT_1582 = 499_163_040_000_000_000;

		const int ADDRESS_BYTES_NEEDED = 6;

		const int MAX_ADAPTER_ADDRESS_LENGTH = 8;

		private static int _count;
		private static ushort _sequence;
		private static ulong _timeLast;
		private static byte[] _address = new byte[MAX_ADAPTER_ADDRESS_LENGTH];
		private static bool _isInitialized = false;
		private static uint _status;

		static bool UuidGetNodeAddress(ref byte[] address)
		{
			static bool NetworkInterfaceFilter(System.Net.NetworkInformation.NetworkInterface networkInterface) =>
				networkInterface.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback;

			// Loopback interfaces are skipped, then interfaces are ordered by operational status
			// and id, and the first with at least 6 address bytes is taken.
			var addressBytes =
				System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
				.Where(NetworkInterfaceFilter)
				.OrderBy(o => o.OperationalStatus)
				.ThenBy(o => o.Id)
				.Select(o => o.GetPhysicalAddress().GetAddressBytes())
				.FirstOrDefault(p => p.Length >= ADDRESS_BYTES_NEEDED);
			if (addressBytes == null)
				return false;

			for (int i = 0; i < ADDRESS_BYTES_NEEDED; i++)
				address[i] = addressBytes[i];

			return true;
		}

		static ulong UuidGetSystemTime() => (ulong)(DateTimeOffset.UtcNow.Ticks - (long)TICKS_15_OCT_1582);

		public static uint UuidCreateSequential(out Guid guid)
		{
			lock (_address)
			{
				if (!_isInitialized)
				{
					_timeLast = UuidGetSystemTime();
					_count = TICKS_PER_CLOCK_TICK;
					_sequence =
						(ushort)(
						  ((RandomNumberGenerator.GetInt32(256) & 0xff) << 8)
						+ (RandomNumberGenerator.GetInt32(256) & 0xff)
						);
					// Clears the top 3 bits of the random clock sequence; the same mask is kept
					// when the sequence is bumped.
					_sequence &= unchecked((ushort)~0xe000);

					//  Per section 4.4 Node IDs that are generated without a spatially unique system identifier
					//  http://www.opengroup.org/dce/info/draft-leach-uuids-guids-01.txt
					if (UuidGetNodeAddress(ref _address))
					{
						_status = RPC_S_OK;
					}
					else
					{
						RandomNumberGenerator.Fill(_address);
						// Sets the multicast bit so a random node cannot equal a real adapter
						// address.
						_address[0] |= 0x01;
						_status = RPC_S_UUID_LOCAL_ONLY;
					}

					_isInitialized = true;
				}

				ulong time;
				// On a repeated clock reading the counter adds up to 1000 distinct values; once it
				// reaches 1000 the loop spins until the clock changes. Because initialization sets
				// the counter to 1000, the first call waits for the clock to move past the initial
				// reading.
				while (true)
				{
					time = UuidGetSystemTime();

					//  If clock reading changed since last Guid generated,
					//  reset count so new values are based on new clock reading)
					if (time > _timeLast)
					{
						_count = 0;
						break;
					}

					if (time < _timeLast)
					{
						//  If clock went backwards change clockseq
						_sequence = (ushort)((_sequence + 1) & unchecked((ushort)~0xe000));
						_count = 0;
						break;
					}

					if (_count < TICKS_PER_CLOCK_TICK) // optimisation
					{
						_count++;
						break;
					}
				}

				_timeLast = time;
				time += (ulong)_count;

				uint clockLow = (uint)(time & 0xffffffff);
				ushort clockMid = (ushort)((time >> 32) & 0xffff);
				// Takes 12 bits of the 60-bit timestamp for the high field; the 0x1000 below marks
				// version 1.
				ushort clockHighAndVersion = (ushort)((time >> 48) & 0x0fff);
				clockHighAndVersion |= 0x1000;  //  Set the version to 1

				// Each time field is stored low byte first, as new Guid(bytes) expects; byte 9
				// holds bits 8 to 13 of the sequence with the top two bits set to 10, followed by
				// the 6 node bytes.
				byte[] uuidBytes = [
					(byte)(clockLow & 0xff),
					(byte)((clockLow >> 8)  & 0xff),
					(byte)((clockLow >> 16) & 0xff),
					(byte)((clockLow >> 24) & 0xff),
					(byte) (clockMid       & 0xff),
					(byte)((clockMid >> 8) & 0xff),
					(byte) (clockHighAndVersion      & 0xff),
					(byte)((clockHighAndVersion >> 8) & 0xff),
					(byte) (_sequence       & 0xff),
					(byte)(((_sequence      & 0x3f00) >> 8) | 0x80),
					.. _address[..ADDRESS_BYTES_NEEDED]
				];

				guid = new Guid(uuidBytes);
			}

			return _status;
		}
	}

	#endregion UuidCreateSequential

	#endregion copy of microsoft GuidGenerator
}
