// Stand-in of ADODB for tests and tries: Connection, Recordset, Command, Parameters and Fields over
// the SQLite file of the Subiekt GT stand-in. The few T-SQL forms the callers send are translated
// here; values are boxed as Int32, Boolean, DateTime, decimal or string by the column's declared type.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace ADODB
{
    public enum CursorLocationEnum { adUseClient = 3 }
    public enum CursorTypeEnum { adOpenUnspecified = -1, adOpenForwardOnly = 0, adOpenStatic = 3 }
    public enum LockTypeEnum { adLockUnspecified = -1, adLockReadOnly = 1 }
    public enum DataTypeEnum { adInteger = 3, adVarWChar = 202 }
    public enum ParameterDirectionEnum { adParamInput = 1 }

    public class Connection
    {
        internal SqliteConnection Sqlite;

        /// <summary>
        /// Opens the SQLite file named by "Data Source=path" in the connection string.
        /// </summary>
        public void Open(string ConnectionString)
        {
            Sqlite = new SqliteConnection(ConnectionString);
            Sqlite.Open();
        }

        /// <summary>
        /// Runs T-SQL text with its ? placeholders bound in order to the given values.
        /// </summary>
        internal SqliteCommand Polecenie(string tsql, IList<object> wartosci)
        {
            SqliteCommand cmd = Sqlite.CreateCommand();
            StringBuilder sql = new StringBuilder();
            bool wCudzyslowie = false;
            int n = 0;
            foreach (char c in tsql)
            {
                if (c == '\'') wCudzyslowie = !wCudzyslowie;
                if (c == '?' && !wCudzyslowie)
                {
                    sql.Append("@p" + n);
                    cmd.Parameters.AddWithValue("@p" + n, wartosci[n] ?? DBNull.Value);
                    n++;
                }
                else sql.Append(c);
            }
            string tekst = Regex.Replace(sql.ToString(), @"DATEADD\s*\(\s*day\s*,\s*(-?\d+)\s*,\s*GETDATE\(\)\s*\)", "datetime('now','localtime','$1 days')", RegexOptions.IgnoreCase);
            cmd.CommandText = Regex.Replace(tekst, @"GETDATE\(\)", "datetime('now','localtime')", RegexOptions.IgnoreCase);
            return cmd;
        }

        /// <summary>
        /// Boxes a stored value as the column's declared type says, or DBNull.Value for NULL.
        /// </summary>
        internal static object Wartosc(SqliteDataReader r, int i)
        {
            if (r.IsDBNull(i)) return DBNull.Value;
            string typ = r.GetDataTypeName(i).ToLower();
            if (typ == "bit") return r.GetInt64(i) != 0;
            if (typ.StartsWith("int")) return (int)r.GetInt64(i);
            if (typ == "datetime") return r.GetDateTime(i);
            if (typ == "money") return r.GetDecimal(i);
            if (typ == "image") return (byte[])r.GetValue(i);
            object v = r.GetValue(i);
            return v is long l && l >= int.MinValue && l <= int.MaxValue ? (int)l : v;
        }
    }

    public class Parameter
    {
        public object Value { get; set; }
    }

    public class Parameters
    {
        internal List<Parameter> Lista = new List<Parameter>();

        public void Append(object Object)
        {
            Lista.Add((Parameter)Object);
        }
    }

    public class Command
    {
        public Connection ActiveConnection { get; set; }
        public string CommandText { get; set; }
        public Parameters Parameters { get; } = new Parameters();

        public Parameter CreateParameter(string Name, DataTypeEnum Type, ParameterDirectionEnum Direction, int Size, object Value)
        {
            return new Parameter { Value = Value };
        }

        public Recordset Execute()
        {
            Recordset rs = new Recordset();
            rs.Open(this, Type.Missing, CursorTypeEnum.adOpenForwardOnly, LockTypeEnum.adLockReadOnly, -1);
            return rs;
        }
    }

    public class Field
    {
        public object Value { get; internal set; }
    }

    public class Fields
    {
        internal Dictionary<string, Field> Pola = new Dictionary<string, Field>(StringComparer.OrdinalIgnoreCase);

        public Field this[object Index] => Pola[(string)Index];
    }

    public class Recordset
    {
        private List<object[]> wiersze = new List<object[]>();
        private string[] kolumny = new string[0];
        private int pozycja;

        public CursorLocationEnum CursorLocation { get; set; }
        public bool EOF => pozycja >= wiersze.Count;
        public Fields Fields { get; private set; } = new Fields();

        /// <summary>
        /// Runs the query (a T-SQL string on ActiveConnection, or a Command with its parameters)
        /// and reads all its rows at once, as a client-side cursor does.
        /// </summary>
        public void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType = CursorTypeEnum.adOpenUnspecified, LockTypeEnum LockType = LockTypeEnum.adLockUnspecified, int Options = -1)
        {
            Command polecenie = Source as Command;
            Connection polaczenie = polecenie != null ? polecenie.ActiveConnection : (Connection)ActiveConnection;
            List<object> wartosci = new List<object>();
            if (polecenie != null)
                foreach (Parameter p in polecenie.Parameters.Lista) wartosci.Add(p.Value);
            using (SqliteCommand cmd = polaczenie.Polecenie(polecenie != null ? polecenie.CommandText : (string)Source, wartosci))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                kolumny = new string[r.FieldCount];
                for (int i = 0; i < r.FieldCount; i++) kolumny[i] = r.GetName(i);
                while (r.Read())
                {
                    object[] wiersz = new object[r.FieldCount];
                    for (int i = 0; i < r.FieldCount; i++) wiersz[i] = Connection.Wartosc(r, i);
                    wiersze.Add(wiersz);
                }
            }
            pozycja = 0;
            UstawPola();
        }

        public void MoveNext()
        {
            pozycja++;
            UstawPola();
        }

        public void Close()
        {
            wiersze.Clear();
            pozycja = 0;
        }

        private void UstawPola()
        {
            Fields = new Fields();
            for (int i = 0; i < kolumny.Length; i++)
                Fields.Pola[kolumny[i]] = new Field { Value = EOF ? null : wiersze[pozycja][i] };
        }
    }

    public class RecordsetClass : Recordset
    {
    }
}
