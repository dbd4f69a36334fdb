// Stand-in for System.Data.OleDb, which works on Windows only, and for SQL Server: the members this
// project calls, handing on to Npgsql against PostgreSQL. The OLE DB connection string is mapped to
// Npgsql's, and each statement is rewritten from SQL Server's dialect before it runs.
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        internal readonly NpgsqlConnection Inner = new NpgsqlConnection();
        internal OleDbTransaction PendingTransaction;

        static readonly (string OleDb, string Npgsql)[] Keys =
            { ("Data Source", "Host"), ("Initial Catalog", "Database"), ("User ID", "Username"), ("Password", "Password") };

        public string ConnectionString
        {
            // Reading gives the mapped Npgsql string, not the OLE DB string that was set, unlike
            // System.Data.OleDb. Keys outside Keys, such as Provider, are dropped.
            get { return Inner.ConnectionString; }
            set
            {
                var oledb = new DbConnectionStringBuilder { ConnectionString = value };
                var npgsql = new NpgsqlConnectionStringBuilder();
                foreach (var key in Keys)
                    if (oledb.TryGetValue(key.OleDb, out object part)) npgsql[key.Npgsql] = part.ToString().Trim();
                Inner.ConnectionString = npgsql.ConnectionString;
            }
        }

        public ConnectionState State => Inner.State;
        public void Open() => Inner.Open();
        public void Close() { PendingTransaction = null; Inner.Close(); }
        public void Dispose() => Inner.Dispose();
        public OleDbCommand CreateCommand() => new OleDbCommand(null, this);

        public OleDbTransaction BeginTransaction()
        {
            PendingTransaction = new OleDbTransaction(this, Inner.BeginTransaction());
            return PendingTransaction;
        }
    }

    public class OleDbTransaction : IDisposable
    {
        readonly OleDbConnection connection;
        internal readonly NpgsqlTransaction Inner;

        internal OleDbTransaction(OleDbConnection connection, NpgsqlTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        public void Commit() { Inner.Commit(); End(); }
        public void Rollback() { Inner.Rollback(); End(); }
        public void Dispose() { Inner.Dispose(); End(); }

        void End()
        {
            if (connection.PendingTransaction == this) connection.PendingTransaction = null;
        }
    }

    public class OleDbParameterCollection
    {
        internal readonly List<object> Values = new List<object>();

        // Markers are positional as in OLE DB: the name is not used, the order of adding is.
        public void AddWithValue(string parameterName, object value) => Values.Add(value ?? DBNull.Value);
    }

    public class OleDbCommand : IDisposable
    {
        public OleDbCommand() { }

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            Connection = connection;
        }

        public OleDbConnection Connection { get; set; }
        public string CommandText { get; set; }
        /// <summary>
        /// CommandType is never read, so every text runs as a plain statement. System.Data.OleDb
        /// runs StoredProcedure as a procedure call.
        /// </summary>
        public CommandType CommandType { get; set; } = CommandType.Text;
        public OleDbTransaction Transaction { get; set; }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public int ExecuteNonQuery()
        {
            using (var command = ToNpgsql()) return command.ExecuteNonQuery();
        }

        public OleDbDataReader ExecuteReader() => new OleDbDataReader(ToNpgsql());

        /// <summary>
        /// Does nothing here, unlike System.Data.OleDb. Each execution disposes of its own Npgsql
        /// command instead.
        /// </summary>
        public void Dispose() { }

        internal NpgsqlCommand ToNpgsql()
        {
            if (Connection.PendingTransaction != Transaction)
                throw new InvalidOperationException("The command's Transaction must be the pending local transaction of its connection.");
            var command = new NpgsqlCommand(Rewrite(CommandText), Connection.Inner, Transaction?.Inner);
            foreach (object value in Parameters.Values) command.Parameters.Add(new NpgsqlParameter { Value = value });
            return command;
        }

        static readonly RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        /// <summary>
        /// Table hints are dropped, "select top N" becomes a trailing "limit N", "exec NAME" calls
        /// the function NAME, and "?" markers outside quotes become $1, $2 ...
        /// </summary>
        internal static string Rewrite(string sql)
        {
            // Unlike System.Data.OleDb, which passes the text on unchanged. For example, "select
            // top 5 name from t with (nolock) where id = ? and note = 'a?'" becomes "select name
            // from t   where id = $1 and note = 'a?' limit 5".
            sql = Regex.Replace(sql, @"\bwith\s*\(\s*(nolock|rowlock)\s*\)", " ", Options);
            Match top = Regex.Match(sql, @"^\s*select\s+top\s+(\d+)\s", Options);
            if (top.Success) sql = "select " + sql.Substring(top.Length) + " limit " + top.Groups[1].Value;
            Match exec = Regex.Match(sql, @"^\s*exec\s+(\w+)\s*$", Options);
            if (exec.Success) sql = "select * from " + exec.Groups[1].Value + "()";

            var text = new StringBuilder();
            bool quoted = false;
            int marker = 0;
            foreach (char c in sql)
            {
                if (c == '\'') quoted = !quoted;
                if (c == '?' && !quoted) text.Append('$').Append(++marker);
                else text.Append(c);
            }
            return text.ToString();
        }
    }

    public class OleDbDataReader : IDisposable
    {
        readonly NpgsqlCommand command;
        readonly NpgsqlDataReader reader;

        internal OleDbDataReader(NpgsqlCommand command)
        {
            this.command = command;
            reader = command.ExecuteReader();
        }

        public bool Read() => reader.Read();
        public object GetValue(int ordinal) => reader.GetValue(ordinal);
        public void Close() => reader.Close();

        public void Dispose()
        {
            reader.Dispose();
            command.Dispose();
        }
    }

    public class OleDbDataAdapter : IDisposable
    {
        public OleDbCommand SelectCommand { get; set; }

        public int Fill(DataSet dataSet)
        {
            using (var command = SelectCommand.ToNpgsql())
                return new NpgsqlDataAdapter(command).Fill(dataSet);
        }

        public void Dispose() { }
    }
}
