namespace App
{
    using System;
    /// <summary>
    /// Статический класс форматирования
    /// объема памяти.
    /// </summary>
    public static class ByteSizeFormatter
    {
        private static readonly string[] SizeSuffixes
            = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

        /// <summary>
        /// Формат строки описания объема памяти.
        /// </summary>
        /// <param name="value">Размер в байтах.</param>
        /// <param name="decimalPlaces">Количество
        /// знаков после запятой.</param>
        /// <returns>(число, единица измерения).</returns>
        private static Tuple<string, int> SplitByteSize(long value, int decimalPlaces = 1)
        {
            if (decimalPlaces < 0)
            {
                throw new ArgumentOutOfRangeException("decimalPlaces");
            }
            if (value < 0)
            {
                var positive = SplitByteSize(-value, decimalPlaces);
                return new Tuple<string, int>("-" + positive.Item1, positive.Item2);
            }
            if (value == 0)
            {
                return new Tuple<string, int>(string.Format("{0:n" + decimalPlaces
                    .ToString() + "}", 0), 0);
            }
            // mag is 0 for bytes, 1 for KB, 2, for MB, etc.
            int mag = (int)Math.Log(value, 1024);
            // 1L << (mag * 10) == 2 ^ (10 * mag) 
            // [i.e. the number of bytes in the unit corresponding to mag]
            decimal adjustedSize = (decimal)value / (1L << mag * 10);
            // make adjustment when the value is large enough that
            // it would round up to 1000 or more
            if (Math.Round(adjustedSize, decimalPlaces) >= 1000)
            {
                mag += 1;
                adjustedSize /= 1024;
            }
            return new Tuple<string, int>(string.Format("{0:n" + decimalPlaces
                .ToString() + "}", adjustedSize), mag);
        }
        /// <summary>
        /// Форматирует объем памяти в строку.
        /// </summary>
        /// <param name="value">Размер в байтах.</param>
        /// <param name="decimalPlaces">Количество
        /// знаков после запятой.</param>
        /// <returns>Объем памяти как строка.</returns>
        public static string FormatByteSize(long value, int decimalPlaces = 1)
        {
            return SplitByteSize(value, decimalPlaces).Item1;
        }
        /// <summary>
        /// Размер в байтах в строку в желаемой единице измерения
        /// с округлением оценки.
        /// </summary>
        /// <param name="value">Размер в байтах.</param>
        /// <param name="decimalPlaces">Количество
        /// знаков после запятой.</param>
        /// <returns>Объем памяти как строка с суффиксом
        /// единицы измерения.</returns>
        public static string FormatBytesWithUnit(long value, int decimalPlaces = 1)
        {
            var parts = SplitByteSize(value, decimalPlaces);
            var number = parts.Item1;
            var unitIndex = parts.Item2;
            return string.Format(number + " " + SizeSuffixes[unitIndex]);
        }
        /// <summary>
        /// Размер в байтах в строку в мегабайтах
        /// с отбрасыванием дробной части.
        /// </summary>
        /// <param name="value">Размер в байтах.</param>
        /// <returns>Объем памяти как строка, с мегабайтами (MB).</returns>
        public static string FormatMegabytes(double value)
        {
            var megabytes = Math.Truncate(value / 1048576);
            return string.Format("{0} " + $"MB", megabytes);
        }
    }
}
