// Stand-in for System.Data.OleDb with Jet's OLE DB provider (Microsoft.Jet.OLEDB.4.0): hands the work
// on to System.Data.SQLite on the SQLite file that keeps an Access database (see JetFile.cs).
using System.Data.SQLite;
using JetStandIn;

namespace System.Data.OleDb
{
  public class OleDbConnection
  {
    private readonly string _connectionString;

    public OleDbConnection(string connectionString)
    {
      _connectionString = connectionString;
    }

    internal SQLiteConnection Inner { get; private set; }

    public ConnectionState State
    {
      get { return Inner == null ? ConnectionState.Closed : Inner.State; }
    }

    public void Open()
    {
      Inner = JetFile.Open(_connectionString);
    }

    public void Close()
    {
      if (Inner != null)
      {
        Inner.Dispose();
        Inner = null;
      }
    }

    /// <summary>
    /// Only the "Columns" collection: COLUMN_NAME and ORDINAL_POSITION (Int64, from 1) of the table
    /// named by the third restriction.
    /// </summary>
    public DataTable GetSchema(string collectionName, string[] restrictionValues)
    {
      if (collectionName != "Columns")
      {
        throw new NotSupportedException(collectionName);
      }

      const string ColumnsQuery = "SELECT name AS COLUMN_NAME, cid + 1 AS ORDINAL_POSITION "
        + "FROM pragma_table_info(@table) ORDER BY cid";
      var table = new DataTable(collectionName);

      using (var adapter = new SQLiteDataAdapter(ColumnsQuery, Inner))
      {
        adapter.SelectCommand.Parameters.AddWithValue("@table", restrictionValues[2]);
        adapter.Fill(table);
      }

      return table;
    }
  }

  public class OleDbCommand : IDisposable
  {
    private readonly string _commandText;
    private readonly OleDbConnection _connection;

    public OleDbCommand(string commandText, OleDbConnection connection)
    {
      _commandText = commandText;
      _connection = connection;
    }

    public int ExecuteNonQuery()
    {
      return JetFile.Execute(_connection.Inner, _commandText);
    }

    public void Dispose()
    {
    }
  }

  public class OleDbDataAdapter : IDisposable
  {
    public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
    {
      Inner = new SQLiteDataAdapter(JetFile.ToSqlite(selectCommandText), selectConnection.Inner);
    }

    internal SQLiteDataAdapter Inner { get; private set; }

    internal SQLiteCommandBuilder Builder { get; set; }

    public int Fill(DataTable dataTable)
    {
      return Inner.Fill(dataTable);
    }

    public int Update(DataTable dataTable)
    {
      return Inner.Update(dataTable);
    }

    /// <summary>
    /// Releases the command builder first, since SQLite's cannot be released after its adapter.
    /// </summary>
    public void Dispose()
    {
      if (Builder != null)
      {
        Builder.Dispose();
      }

      Inner.Dispose();
    }
  }

  /// <summary>
  /// Makes the adapter's Update write added, changed and deleted rows.
  /// </summary>
  public class OleDbCommandBuilder : IDisposable
  {
    private readonly OleDbDataAdapter _adapter;

    public OleDbCommandBuilder(OleDbDataAdapter adapter)
    {
      _adapter = adapter;
      _adapter.Builder = new SQLiteCommandBuilder(adapter.Inner);
    }

    public void Dispose()
    {
      _adapter.Builder.Dispose();
    }
  }
}
