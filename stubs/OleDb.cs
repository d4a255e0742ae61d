// Stand-in for the Microsoft Jet OLE DB provider, which Mono does not implement and which does not
// exist off Windows. Only the members that DataControl calls are here, each handing on to the
// matching Mono.Data.Sqlite class, so data.mdb is an SQLite database (made from src/data.sql).
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    //SQLite的错误和Jet的一样以OleDbException抛出
    public class OleDbException : Exception
    {
        /// <summary>
        /// Derives from Exception, whereas the real OleDbException derives from DbException, so a
        /// catch for DbException misses these.
        /// </summary>
        OleDbException(SqliteException e) : base(e.Message, e) { }

        internal static T Run<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (SqliteException e)
            {
                throw new OleDbException(e);
            }
        }
    }

    public class OleDbConnection
    {
        internal readonly SqliteConnection sqlite;

        public OleDbConnection(string connectionString)
        {
            sqlite = new SqliteConnection(ToSqlite(connectionString));
        }

        //Jet的Data Source就是数据库文件；文件不存在时打开失败，不新建空库
        internal static string ToSqlite(string connectionString)
        {
            DbConnectionStringBuilder jet = new DbConnectionStringBuilder { ConnectionString = connectionString };
            return new SqliteConnectionStringBuilder { DataSource = (string)jet["Data Source"], FailIfMissing = true }.ConnectionString;
        }

        public void Open()
        {
            OleDbException.Run(() => { sqlite.Open(); return 0; });
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand(this);
        }

        public void Close()
        {
            sqlite.Close();
        }
    }

    public class OleDbCommand
    {
        readonly SqliteCommand sqlite;

        internal OleDbCommand(OleDbConnection connection)
        {
            Connection = connection;
            sqlite = connection.sqlite.CreateCommand();
            Parameters = new OleDbParameterCollection(sqlite.Parameters);
        }

        public OleDbConnection Connection { get; }

        public OleDbParameterCollection Parameters { get; }

        //Jet接受 set 表名.列名=?，SQLite不接受，所以去掉SET后列名前的表名
        public string CommandText
        {
            get { return sqlite.CommandText; }
            // The real OleDbCommand keeps the text as given; here a table prefix after SET is cut,
            // so set Student.Mark=? is sent as set Mark=?.
            set { sqlite.CommandText = Regex.Replace(value, @"(?i)\bset\s+\w+\.", "set "); }
        }

        public int ExecuteNonQuery()
        {
            return OleDbException.Run(() => sqlite.ExecuteNonQuery());
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(OleDbException.Run(() => sqlite.ExecuteReader()));
        }
    }

    public class OleDbParameterCollection
    {
        readonly SqliteParameterCollection sqlite;

        internal OleDbParameterCollection(SqliteParameterCollection parameters)
        {
            sqlite = parameters;
        }

        //Jet按位置绑定参数，不看名字；名为?的参数SQLite不绑定，所以不给名字
        public void AddWithValue(string name, object value)
        {
            // The name is ignored here, while the real collection keeps it as ParameterName and
            // returns the new parameter; both bind by position.
            sqlite.Add(new SqliteParameter { Value = value });
        }

        public void Clear()
        {
            sqlite.Clear();
        }
    }

    public class OleDbDataReader
    {
        readonly SqliteDataReader sqlite;

        internal OleDbDataReader(SqliteDataReader reader)
        {
            sqlite = reader;
        }

        public bool HasRows
        {
            get { return sqlite.HasRows; }
        }

        public void Close()
        {
            sqlite.Close();
        }
    }

    public class OleDbDataAdapter
    {
        internal readonly SqliteDataAdapter sqlite;

        public OleDbDataAdapter(string selectCommandText, string selectConnectionString)
        {
            sqlite = new SqliteDataAdapter(selectCommandText, OleDbConnection.ToSqlite(selectConnectionString));
        }

        public int Fill(DataSet dataSet, string srcTable)
        {
            return OleDbException.Run(() => sqlite.Fill(dataSet, srcTable));
        }

        public int Update(DataSet dataSet, string srcTable)
        {
            return OleDbException.Run(() => sqlite.Update(dataSet, srcTable));
        }
    }

    public class OleDbCommandBuilder
    {
        readonly SqliteCommandBuilder sqlite;

        public OleDbCommandBuilder(OleDbDataAdapter adapter)
        {
            sqlite = new SqliteCommandBuilder(adapter.sqlite);
        }
    }
}
