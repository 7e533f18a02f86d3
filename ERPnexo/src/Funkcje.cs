/*
 * Splits a string at the first occurrence of a separator, e.g. "kolor:czerwony" with ":" gives
 * "kolor" and "czerwony". Both return "" when the separator is missing or starts the string, since
 * IndexOf then gives -1 or 0.
 */
using System;
using InsERT;

namespace ERPnexo
{
    /// <summary>
    /// <para>(ERPnexo) Ponizej sa funkcje NEXO</para>
    /// </summary>
    internal static class Funkcje
    {
        public static string PobierzNazwePrzedSeparatorem(string str, string separator)
        {
            int pos = str.IndexOf(separator);
            if (pos > 0)
            {
                return str.Substring(0, pos);
            }
            return "";
        }

        public static string PobierzNazwePoSeparatorze(string str, string separator)
        {
            int pos = str.IndexOf(separator);
            // Skips exactly one character past the match, which fits one-character separators.
            if (pos > 0 && pos + 1 <= str.Length)
            {
                return str.Substring(pos + 1);
            }
            return "";
        }
    }
}
