/*
 * Inspects exceptions: one method pulls a line number out of the stack trace text, and the other
 * walks the inner-exception chain looking for a socket timeout.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace App
{
    internal static class ExceptionExtensions
    {
        // Расширение для поиска номера строки из ошибки
        internal static bool TryGetLineNumber(this Exception e, out int lineNumber)
        {
            lineNumber = -1;
            try
            {
                if (e?.StackTrace == null)
                    return false;
                Match match = Regex.Match(e.StackTrace, ".:\\s?\\S+\\s(\\d+)");
                if (match.Success && match.Groups.Count > 1 && match.Groups[1].Success)
                {
                    lineNumber = int.Parse(match.Groups[1].Value);
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        // Расширение для поиска ошибки времени ожидания соединения из WebException
        internal static bool IsTimedOut(this WebException webException)
        {
            // The walk starts at the inner exception, so the WebException itself is never tested.
            for (Exception innerException = webException.InnerException; innerException != null; innerException = innerException.InnerException)
            {
                if (innerException is SocketException && (innerException as SocketException).SocketErrorCode == SocketError.TimedOut)
                    return true;
            }
            return false;
        }
    }
}
