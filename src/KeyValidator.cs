/*
 * Checks a key string against a name and, when every check passes, unpacks three bytes from it.
 * The key's substitute characters are mapped back and the key is Base64-decoded. Its first eight
 * bytes are checked against their SHA-1 hash, scrambled by MixBits and checked again, then tied to
 * a hash of the name. The method returns 0 on any failed check and 1 or 2 otherwise.
 */
namespace XmlEditor
{
	using System;
	using System.Globalization;
	using System.Security.Cryptography;
	using System.Text;
	using System.Threading;

	internal static class KeyValidator
	{
		public static int VerifyKeyChecksum(string licenseName, string licenseKey, ref byte firstValue, ref byte secondValue, ref byte thirdValue, int delay)
		{
			SHA1Managed sha1 = new SHA1Managed();
			int value;
			int result = 0;
			ulong rawValue;
			ulong mixedValue;
			byte highNibble;
			byte[] keyBytes;
			byte[] keyHash;
			string normalizedKey = licenseKey;
			normalizedKey = normalizedKey.Replace('#', '1');
			// Each of the five Sleep calls blocks for delay milliseconds, so decoding starts no
			// earlier than five times delay.
			Thread.Sleep(delay);
			normalizedKey = normalizedKey.Replace('@', 'I');
			Thread.Sleep(delay);
			normalizedKey = normalizedKey.Replace('%', 'l');
			Thread.Sleep(delay);
			normalizedKey = normalizedKey.Replace('&', 'O');
			Thread.Sleep(delay);
			normalizedKey = normalizedKey.Replace('\\', '0');
			Thread.Sleep(delay);
			normalizedKey = normalizedKey.Replace('$', 'o');
			try
			{
				keyBytes = Convert.FromBase64String(normalizedKey);
				// A key decoding to fewer than 8 bytes makes ComputeHash throw, and the catch
				// returns 0. Exactly 8 bytes passes here but fails the length test below.
				keyHash = sha1.ComputeHash(keyBytes, 0, 8);
			}
			catch
			{
				return result;
			}
			if (keyBytes.Length < 9 || keyHash[5] != keyBytes[8])
			{
				return result;
			}
			rawValue = BitConverter.ToUInt64(keyBytes, 0);
			mixedValue = MixBits(rawValue);
			byte[] mixedBytes = BitConverter.GetBytes(mixedValue);
			byte[] mixedHash = sha1.ComputeHash(mixedBytes, 0, 6);
			if (mixedBytes[7] != mixedHash[2] || mixedBytes[6] != mixedHash[3])
			{
				return result;
			}
			// The name is hashed as UTF-8 with NewLineText before it and a NUL after it.
			byte[] nameBytes = Encoding.UTF8.GetBytes(TableConstants.NewLineText + licenseName + "\0");
			byte[] nameHash = sha1.ComputeHash(nameBytes);
			if (mixedBytes[0] != nameHash[0] || mixedBytes[1] != nameHash[1] || mixedBytes[2] != nameHash[3])
			{
				return result;
			}
			// The checks above forced each subtracted difference to zero. So firstValue is
			// mixedBytes[3], secondValue is mixedBytes[4], and packed is mixedBytes[5] raised to
			// at least 1.
			value = Math.Max((int)mixedBytes[3] - 307 * Math.Abs((int)keyHash[5] - (int)keyBytes[8]), 0);
			firstValue = (byte)value;
			value = Math.Max((int)mixedBytes[4] - 309 * ((int)mixedBytes[7] - (int)mixedHash[2]), 0);
			secondValue = (byte)value;
			value = Math.Max((int)mixedBytes[5] - 305 * ((int)mixedBytes[1] - (int)nameHash[1]), 1);
			byte packed = (byte)value;
			thirdValue = packed;
			highNibble = (byte)(packed >> 4);
			// With ThresholdByte at 1, a packed byte below 16 returns 1 and keeps the whole byte
			// (0x0C gives 12). Otherwise thirdValue keeps only the low nibble, so 0x3A gives 10
			// and result 2.
			if (highNibble < TableConstants.ThresholdByte)
			{
				return result + 1;
			}
			thirdValue = (byte)(packed & 15);
			if (mixedBytes[2] == nameHash[3])
			{
				result = 2;
			}
			return result;
		}

		private static ulong MixBits(ulong value)
		{
			ulong temp = value - (value << 31);
			value -= temp << 31;
			temp = (value ^ (value >> 28));
			value ^= temp >> 28;
			value *= 14933078535860113213uL;
			temp = (value ^ (value >> 14));
			temp = (value ^ (temp >> 14));
			temp = (value ^ (temp >> 14));
			value ^= temp >> 14;
			value *= 15244667743933553977uL;
			temp = (value ^ (value >> 24));
			value ^= temp >> 24;
			temp = (~value);
			temp = ~(value - (temp << 21));
			temp = ~(value - (temp << 21));
			value = ~(value - (temp << 21));
			return value;
		}

		/// <summary>
		/// Null, a boxed int or any other type gives an empty string. A double always uses a dot as
		/// its decimal separator.
		/// </summary>
		public static string ToInvariantString(object value)
		{
			if (value is string)
			{
				return (string)value;
			}
			if (value is StringBuilder)
			{
				return (value as StringBuilder).ToString();
			}
			if (value is long)
			{
				return ((long)value).ToString(CultureInfo.InvariantCulture);
			}
			if (value is double)
			{
				return ((double)value).ToString(CultureInfo.InvariantCulture);
			}
			return string.Empty;
		}
	}
}
