using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace App
{
    internal static class StringExtensions
    {
        // Расширение первого символа строки
        internal static string Capitalize(this string input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));
            if (input == "")
                throw new ArgumentException("input cannot be empty", nameof(input));
            return input.First<char>().ToString().ToUpper() + input.Substring(1);
        }

        // Расширение для замены не алфавитно-цифровых симолов
        internal static string ReplaceNonAlphanumeric(this string value, string target)
        {
            return new Regex("[^a-zA-Z0-9а-яА-Я]").Replace(value, target);
        }

        // The company's choice of replacing installed apps, by the enum's name.
        internal static PackageAssistant.Data.Enums.ReplaceApk ConvertReplaceApkToReplaceType(this string value)
            => Enum.TryParse(value, true, out PackageAssistant.Data.Enums.ReplaceApk replaceApk) ? replaceApk : PackageAssistant.Data.Enums.ReplaceApk.AsUserChose;

        // Расширение для конвертации строки в число
        internal static long ToLongOrZero(this string data)
        {
            long result;
            if (!long.TryParse(data, out result))
                return 0;
            return result;
        }

        // Расширение для конвертации строки в число
        internal static long? ToNullableLong(this string data)
        {
            long result;
            if (!long.TryParse(data, out result))
                return new long?();
            return result;
        }

        // Расширение для экранирования символа маской
        internal static string EscapeSpecialCharacters(this string value)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (char ch in value)
            {
                string input = ch.ToString();
                string replacement = nsPattern.IsMatch(input) ? input : "\\" + ch;
                stringBuilder.Append(replacement);
            }
            return stringBuilder.ToString();
        }

        // Регулярное выражение для фильтрации alfanumeric символов из строки
        private static readonly Regex nsPattern = new Regex("^[a-zA-Z0-9а-яА-Я]+$");
    }
}
