/*
 * Reads a whole file into memory and returns either its CRC-32 from SharpZipLib or its SHA-256
 * digest as text.
 */
namespace App
{
	using System;
	using System.IO;
	using System.Security.Cryptography;
	using ICSharpCode.SharpZipLib.Checksum;

	public class FileChecksum
	{
		public static long ComputeFileCrc32(string filePath)
		{
			return ComputeCrc32(File.ReadAllBytes(filePath));
		}

		public static long ComputeCrc32(byte[] data)
		{
			Crc32 crc = new Crc32();
			crc.Update(data);
			return crc.Value;
		}

		public static string ComputeFileSha256(string filePath)
		{
			return ComputeSha256(File.ReadAllBytes(filePath));
		}

		public static string ComputeSha256(byte[] data)
		{
			// The 32 hash bytes become 64 lowercase hex characters once the dashes from
			// BitConverter are removed.
			using (SHA256 sha256 = SHA256.Create())
				return BitConverter.ToString(sha256.ComputeHash(data)).Replace("-", "").ToLower();
		}
	}
}
