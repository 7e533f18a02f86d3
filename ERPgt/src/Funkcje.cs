/*
 * Offers string helpers that test for empty text and split text at the first occurrence of a
 * separator. Also runs parameterised SQL through ADODB. Zapytanie builds a Command, appends one
 * input parameter per value in call order, then either executes it or reads every row into object
 * arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ADODB;

namespace ERPgt
{
    /// <summary>
    /// <para>(ERPgt) Ponizej sa funkcje GT</para>
    /// </summary>
    internal static class Funkcje
    {
        public static bool CzyPusty(string str)
        {
            // Only null and the zero-length string count as empty; a string of spaces such as " "
            // returns false.
            return str == null || str == "";
        }

        public static string PobierzNazwePrzedSeparatorem(string str, string separator)
        {
            int pos = str.IndexOf(separator);
            // The result is non-empty only when the separator sits after index 0: "abc:def" with
            // ":" gives "abc", while ":def" or "abc" gives "".
            if (pos > 0)
            {
                return str.Substring(0, pos);
            }
            return "";
        }

        public static string PobierzNazwePoSeparatorze(string str, string separator)
        {
            int pos = str.IndexOf(separator);
            // Skips exactly one character past the separator's position, so "abc:def" with ":"
            // gives "def". A separator at index 0 or one that is absent gives "".
            if (pos > 0 && pos + 1 <= str.Length)
            {
                return str.Substring(pos + 1);
            }
            return "";
        }

        /// <summary>
        /// Runs SQL on the Subiekt database with its ? placeholders bound in order to the given
        /// values, and returns the named columns of each row; with no columns it only executes.
        /// </summary>
        public static List<object[]> Zapytanie(Connection polaczenie, string sql, string[] kolumny, params object[] parametry)
        {
            Command cmd = new Command();
            cmd.ActiveConnection = polaczenie;
            cmd.CommandText = sql;
            // Parameters are appended in call order, which is how they line up with the positional
            // placeholders. An int binds as an integer of size 4. Anything else binds as wide
            // text, sized to the string's length or to 4 for non-strings.
            foreach (object p in parametry)
                cmd.Parameters.Append(cmd.CreateParameter(null, p is int ? DataTypeEnum.adInteger : DataTypeEnum.adVarWChar, ParameterDirectionEnum.adParamInput, p is string s ? s.Length : 4, p));

            List<object[]> wynik = new List<object[]>();
            // A null column list means a statement with no result set; it runs once and the empty
            // list is returned.
            if (kolumny == null)
            {
                cmd.Execute();
                return wynik;
            }

            Recordset rs = new Recordset();
            rs.CursorLocation = CursorLocationEnum.adUseClient;
            rs.Open(cmd, Type.Missing, CursorTypeEnum.adOpenForwardOnly, LockTypeEnum.adLockReadOnly, -1);
            while (!rs.EOF)
            {
                // Each row becomes an array whose items follow the order of kolumny, read by field
                // name from the current record.
                wynik.Add(kolumny.Select(k => rs.Fields[k].Value).ToArray());
                rs.MoveNext();
            }
            rs.Close();
            return wynik;
        }
    }
}
