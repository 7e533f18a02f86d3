// Stand-in of the InsERT nexo API for tests and tries: the database connection of the session.
// It answers, from the in-memory rows, the one SQL shape the ERPnexo part sends:
// SELECT <column> FROM ModelDanychContainer.Asortymenty WHERE ID IN (<ids>) ORDER BY <column> [ASC|DESC];
// Anything else is refused. Not the real nexo.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using InsERT.Moria.API;
using InsERT.Moria.ModelDanych;

namespace InsERT.Mox.DatabaseAccess
{
    [Flags]
    public enum DbConnectionFlags
    {
        None = 0,
        DontProfile = 1,
        UseSfera = 2
    }

    public interface IDbConnectionFactory
    {
        /// <summary>A closed connection to the company database.</summary>
        DbConnection CreateConnection(DbConnectionFlags flagi);
    }

    internal class FabrykaPolaczen : IDbConnectionFactory
    {
        internal Baza Baza;

        public DbConnection CreateConnection(DbConnectionFlags flagi)
        {
            return new PolaczenieSfery(Baza);
        }
    }

    internal class PolaczenieSfery : DbConnection
    {
        private static readonly Dictionary<string, Func<Asortyment, object>> kolumny = new Dictionary<string, Func<Asortyment, object>>(StringComparer.OrdinalIgnoreCase)
        {
            { "ID", a => a.Id },
            { "Naglowek_Zmieniono", a => a.Naglowek.Zmieniono.DateTime }
        };

        private static readonly Regex zapytanie = new Regex(@"^\s*SELECT\s+(\w+)\s+FROM\s+ModelDanychContainer\.Asortymenty\s+WHERE\s+ID\s+IN\s*\(\s*(\d+(?:\s*,\s*\d+)*)\s*\)\s+ORDER\s+BY\s+(\w+)(?:\s+(ASC|DESC))?\s*;?\s*$", RegexOptions.IgnoreCase);

        private readonly Baza baza;
        private ConnectionState stan = ConnectionState.Closed;

        public PolaczenieSfery(Baza baza)
        {
            this.baza = baza;
        }

        internal DbDataReader Wykonaj(string sql)
        {
            if (stan != ConnectionState.Open)
            {
                throw new InvalidOperationException("Połączenie nie jest otwarte.");
            }
            Match m = zapytanie.Match(sql ?? "");
            if (!m.Success || !kolumny.ContainsKey(m.Groups[1].Value) || !kolumny.ContainsKey(m.Groups[3].Value))
            {
                throw new NotSupportedException("Stand-in nexo nie obsługuje zapytania: " + sql);
            }
            Func<Asortyment, object> wybierz = kolumny[m.Groups[1].Value];
            Func<Asortyment, object> sortuj = kolumny[m.Groups[3].Value];
            HashSet<int> idy = new HashSet<int>(m.Groups[2].Value.Split(',').Select(s => int.Parse(s.Trim())));
            IEnumerable<Asortyment> wiersze = baza.Tabela<Asortyment>().Where(a => idy.Contains(a.Id));
            wiersze = m.Groups[4].Value.Equals("DESC", StringComparison.OrdinalIgnoreCase) ? wiersze.OrderByDescending(sortuj) : wiersze.OrderBy(sortuj);

            DataTable tabela = new DataTable();
            tabela.Columns.Add(m.Groups[1].Value, wybierz(new Asortyment()).GetType());
            foreach (Asortyment a in wiersze)
            {
                tabela.Rows.Add(wybierz(a));
            }
            return tabela.CreateDataReader();
        }

        public override string ConnectionString { get; set; } = "";
        public override string Database => "Nexo";
        public override string DataSource => "pamięć";
        public override string ServerVersion => "stand-in";
        public override ConnectionState State => stan;
        /// <summary>
        /// Open and Close only set the state flag. No server is reached and ConnectionString is
        /// never read, whereas a real ADO.NET connection opens a session described by that string.
        /// </summary>
        public override void Open() { stan = ConnectionState.Open; }
        public override void Close() { stan = ConnectionState.Closed; }
        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException();
        protected override DbCommand CreateDbCommand() => new PolecenieSfery { Connection = this };
    }

    internal class PolecenieSfery : DbCommand
    {
        public override string CommandText { get; set; } = "";
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        /// <summary>
        /// Parameters are not supported, unlike a real DbCommand, which has a parameter collection.
        /// The ids must therefore be written into CommandText.
        /// </summary>
        protected override DbParameterCollection DbParameterCollection => throw new NotSupportedException();
        protected override DbTransaction DbTransaction { get; set; }
        public override void Cancel() { }
        public override void Prepare() { }
        public override int ExecuteNonQuery() => throw new NotSupportedException();
        public override object ExecuteScalar() => throw new NotSupportedException();
        protected override DbParameter CreateDbParameter() => throw new NotSupportedException();
        /// <summary>
        /// Every command runs as a reader over fully buffered DataTable rows. CommandBehavior and
        /// CommandTimeout are ignored here, whereas SqlCommand honours them; for example,
        /// CloseConnection closes the connection together with the reader.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ((PolaczenieSfery)DbConnection).Wykonaj(CommandText);
    }
}
