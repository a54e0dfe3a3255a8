/*
 * Turns a file name of exactly two parts into a digit string built from left-shifted UTF-8 bytes
 * of both parts, cut to at most length characters.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Checksum;
using System.Security.Cryptography;

namespace App
{
	public class CodeGenerator
	{
		public static string GenerateCode(string fileName, int length)
		{
			var parts = Path.GetFileNameWithoutExtension(fileName).Split(AppConfig.Separator);
			if (parts.Length != 2)
				return string.Empty;

			var firstPart = parts[0];
			var secondPart = parts[1];

			var firstBytes = System.Text.Encoding.UTF8.GetBytes(firstPart);
			var secondBytes = System.Text.Encoding.UTF8.GetBytes(secondPart);

			var shift = firstBytes.Length + secondBytes.Length;
			string code = "";

			// Runs only while both parts still have a byte at i; for parts "A" and "B" the shift
			// is 2, 65<<2 = 260 is even and appended, 66<<2 = 264 is not odd and skipped, so the
			// code is "260".
			for (var i = 0; code.Length < length && (firstBytes.Length > i && secondBytes.Length > i); i++)
			{
				var firstValue = firstBytes[i] << shift;
				var secondValue = secondBytes[i] << shift;

				if (firstValue % 2 == 0)
					code += firstValue.ToString();
				if (secondValue % 2 != 0)
					code += secondValue.ToString();
			}

			return code.Substring(0, Math.Min(length, code.Length)).Replace("-", "");
		}
	}
}
