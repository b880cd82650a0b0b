/*
 * Wraps one Access database behind an OLE DB connection that Connect creates and the Connection
 * property opens on demand, so Connect must run before any query, append, update or schema call.
 * Instance methods format table names and where clauses into SQL text, run it through a command or
 * adapter, and dispose that object afterwards. NewRow keeps a cache of schema tables, keyed by
 * name, for the life of the instance. Static methods use ADOX and ADODB instead, to create
 * database files, set their password and run a script of statements read from a file.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;

namespace SelbeDor.Data
{
  public class AccessDatabase : IDisposable
  {
    /// <summary>
    /// Each match is one character other than a parenthesis, slash or asterisk, then a run of
    /// spaces, commas, quotes, line breaks, tabs, word characters, parentheses, angle brackets,
    /// dollar signs and dots, ending at a semicolon.
    /// </summary>
    private const string ProcedurePattern = @"[^(/\*)][ ,'\r\n\t\v\w\d\(\)\<\>\$\.]*;";

    private OleDbConnection _connection;
    /// <summary>
    /// Holds schema-only tables from GetDataTableFromDatabase, keyed by table name; NewRow fills it
    /// and nothing removes entries.
    /// </summary>
    private Hashtable _dataTables;

    public OleDbConnection Connection
    {
      get
      {
        // The connection is reopened whenever it is closed, so callers never open it themselves;
        // before Connect, _connection is null and this line throws.
        if (_connection.State == ConnectionState.Closed)
        {
          _connection.Open();
        }
        return _connection;
      }
    }

    public AccessDatabase()
    {
      _dataTables = new Hashtable();
    }

    public void Connect(string connectionString)
    {
      _connection = new OleDbConnection(connectionString);
    }

    /// <summary>
    /// Uses its own ADODB connection, not an instance one, and runs the statements in array order,
    /// so later statements can rely on objects that earlier ones created.
    /// </summary>
    public static void BuildDatabaseConstruct(string connectionString, string[] procedureCollection)
    {
      ADODB.Connection connection = new ADODB.Connection();

      connection.Open(connectionString, "", "", (int)ADODB.ConnectOptionEnum.adConnectUnspecified);
      try
      {
        foreach (string procedure in procedureCollection)
        {
          object recordsAffected;

          connection.Execute(procedure, out recordsAffected, (int)ADODB.CommandTypeEnum.adCmdText);
        }
      }
      finally
      {
        // A failed statement stops the build and reaches the caller; this runs in finally so the
        // file is released even then.
        connection.Close();
        connection = null;
      }
    }

    public static void BuildDatabaseConstruct(string connectionString, string procedureFile)
    {
      string[] procedureCollection = GetProcedureCollection(procedureFile);

      BuildDatabaseConstruct(connectionString, procedureCollection);
    }

    public static string[] GetProcedureCollection(string fileName)
    {
      StreamReader reader = new StreamReader(fileName);
      string procedureScript = reader.ReadToEnd();

      reader.Close();

      // For example, the script "CREATE TABLE A (Id INTEGER);" yields the single statement "CREATE
      // TABLE A (Id INTEGER);" once the match is trimmed.
      MatchCollection matches = Regex.Matches(procedureScript, ProcedurePattern);
      string[] sqlProcedures = new string[matches.Count];

      int i = 0;
      foreach (Match match in matches)
      {
        sqlProcedures[i] = match.Value.Trim();
        i++;
      }

      return sqlProcedures;
    }

    public int ExecuteNonQuery(string cmdLine)
    {
      // The connection is opened here if needed and stays open afterwards; only the command is
      // disposed.
      OleDbCommand cmd = new OleDbCommand(cmdLine, Connection);
      int rowsAffected;

      rowsAffected = cmd.ExecuteNonQuery();
      cmd.Dispose();
      cmd = null;

      return rowsAffected;
    }

    public DataTable ExecuteSqlCommand(string cmdLine)
    {
      OleDbDataAdapter dataAdapter = new OleDbDataAdapter(cmdLine, Connection);
      DataTable dataTable = new DataTable();

      dataTable.Locale = CultureInfo.CurrentCulture;
      dataAdapter.Fill(dataTable);
      dataAdapter.Dispose();
      dataAdapter = null;

      return dataTable;
    }

    /// <summary>
    /// At most one row is read, only so that the table gets the database's columns and the command
    /// builder can generate an INSERT. rowData is taken in column order, and Update writes only the
    /// added row because the fetched row is unchanged.
    /// </summary>
    public void AppendData(string tableName, object[] rowData)
    {
      CultureInfo culture = CultureInfo.CurrentCulture;
      string format = "SELECT TOP 1 * FROM {0}";
      string cmdLine = string.Format(culture, format, tableName);
      OleDbDataAdapter dataAdapter = new OleDbDataAdapter(cmdLine, Connection);
      OleDbCommandBuilder builder = new OleDbCommandBuilder(dataAdapter);
      DataTable table = new DataTable();

      table.Locale = CultureInfo.CurrentCulture;
      dataAdapter.Fill(table);
      table.Rows.Add(rowData);
      dataAdapter.Update(table);
      dataAdapter.Dispose();
      dataAdapter = null;
      table.Dispose();
      table = null;
      builder.Dispose();
      builder = null;
    }

    public void UpdateData(string tableName, string where, FieldDataDictionary fieldDataSet)
    {
      if (fieldDataSet == null)
      {
        throw new ArgumentNullException("fieldDataSet");
      }
      if (string.IsNullOrEmpty(tableName))
      {
        throw new ArgumentNullException("tableName");
      }
      if (string.IsNullOrEmpty(where))
      {
        throw new ArgumentNullException("where");
      }

      CultureInfo culture = CultureInfo.CurrentCulture;
      string format = "SELECT * FROM {0} WHERE {1}";
      string cmdLine = string.Format(culture, format, tableName, where);
      OleDbDataAdapter dataAdapter = new OleDbDataAdapter(cmdLine, Connection);
      OleDbCommandBuilder builder = new OleDbCommandBuilder(dataAdapter);
      DataTable dataTable = new DataTable();

      dataTable.Locale = CultureInfo.CurrentCulture;
      dataAdapter.Fill(dataTable);
      // Update writes back whatever changes fieldDataSet makes to these rows, using UPDATE
      // commands the builder generates from the SELECT.
      fieldDataSet.ReplaceDataRows(dataTable.Rows);
      dataAdapter.Update(dataTable);
      dataAdapter.Dispose();
      dataAdapter = null;
    }

    public DataRow NewRow(string tableName)
    {
      if (tableName == null)
      {
        throw new ArgumentNullException("tableName");
      }

      DataTable dataTable;

      if (_dataTables.ContainsKey(tableName))
      {
        dataTable = _dataTables[tableName] as DataTable;
      }
      else
      {
        dataTable = GetDataTableFromDatabase(tableName);
        _dataTables.Add(tableName, dataTable);
      }


      // The row carries the cached table's schema, but it is not added to that table or written to
      // the database here.
      return dataTable.NewRow();
    }

    public DataTable GetDataTableFromDatabase(string tableName)
    {
      CultureInfo culture = CultureInfo.CurrentCulture;
      string format = "SELECT TOP 1 * FROM {0}";
      string cmdLine = string.Format(culture, format, tableName);
      OleDbDataAdapter dataAdapter = new OleDbDataAdapter(cmdLine, Connection);
      DataTable dataTable = new DataTable(tableName);

      dataTable.Locale = CultureInfo.CurrentCulture;
      dataAdapter.Fill(dataTable);
      dataAdapter.Dispose();
      dataAdapter = null;

      return dataTable;
    }

    public string[] GetTalbeColumnNames(string tableName)
    {
      // The restrictions are catalog, schema, table and column; only the table is fixed, so every
      // column of that table comes back.
      string[] restrictions = new string[] { null, null, tableName, null };
      DataTable table = Connection.GetSchema("Columns", restrictions);

      if (table == null)
      {
        return null;
      }
      if (table.Rows.Count == 0)
      {
        return null;
      }

      string[] results = new string[table.Rows.Count];

      foreach (DataRow row in table.Rows)
      {
        // ORDINAL_POSITION starts at 1, so a column at position 3 lands in results[2], which gives
        // the names in table order whatever order the rows arrive in.
        long indexRank = (long)row["ORDINAL_POSITION"] - 1;

        results[indexRank] = row["COLUMN_NAME"].ToString();
      }

      return results;
    }

    ~AccessDatabase()
    {
      Dispose(false);
    }

    #region IDisposable 成员

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the managed connection is closed, and only on an explicit Dispose; the finalizer path
    /// does nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing && _connection != null)
      {
        _connection.Close();
        _connection = null;
      }
    }

    #endregion
    #region 数据库文件建立管理
    public static void CreateEmptyDatabase(string connectionString, string userName, string password)
    {
      // The new file is then given a password, with the old password passed as empty.
      CreateEmptyDatabase(connectionString);
      SetAccessDatabasePassword(connectionString, password, "");
    }
    public static void CreateEmptyDatabase(string connectionString)
    {
      ADOX.Catalog catalog = new ADOX.Catalog();

      catalog.Create(connectionString);

      // Create leaves the catalog holding an open connection to the new file; closing it releases
      // the file for later opens.
      ADODB.Connection connection = catalog.ActiveConnection as ADODB.Connection;

      connection.Close();
      connection = null;
      catalog = null;
    }

    public static void SetAccessDatabasePassword(string connectionString, string newPassword, string oldPassword)
    {
      ADODB.Connection connection = new ADODB.Connection();
      string newConnectionString = DatabaseConnectionString.MergeLoginInfoToConnectionString(connectionString, "Admin", oldPassword, DatabaseType.Access);

      // ALTER DATABASE PASSWORD needs the database opened exclusively; the old password is merged
      // into the string so that a protected file can still be opened as Admin.
      connection.Mode = ADODB.ConnectModeEnum.adModeShareExclusive;
      connection.Open(newConnectionString, "Admin", "", (int)ADODB.ConnectOptionEnum.adConnectUnspecified);

      CultureInfo culture = CultureInfo.CurrentCulture;
      // For example, newPassword b and oldPassword a give ALTER DATABASE PASSWORD [b] [a].
      string format = "ALTER DATABASE PASSWORD [{0}] [{1}] ";
      string commandText = string.Format(culture, format, newPassword, oldPassword);
      object recordsAffected;

      try
      {
        connection.Execute(commandText, out recordsAffected, (int)ADODB.CommandTypeEnum.adCmdText);
      }
      finally
      {
        // The exclusively opened file is released even when the change fails.
        connection.Close();
        connection = null;
      }
    }
    public static bool Exists(string dbFileName)
    {
      return File.Exists(dbFileName);
    }
    #endregion
  }
}
