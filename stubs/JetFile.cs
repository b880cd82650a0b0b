// Stand-in for the Jet 4.0 database engine behind the OLE DB provider, ADO and ADOX: each Access
// database is an SQLite file at the connection string's Data Source, and its database password is
// kept in a one-row table inside that file.
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Text.RegularExpressions;

namespace JetStandIn
{
  /// <summary>
  /// Opens, creates and runs Jet SQL on the SQLite files that stand in for Access databases.
  /// </summary>
  internal static class JetFile
  {
    private const string DataSourceField = "Data Source";
    private const string DatabasePasswordField = "Jet OLEDB:Database Password";

    /// <summary>
    /// Jet's "SELECT TOP n rest", which SQLite writes as "SELECT rest LIMIT n".
    /// </summary>
    private static readonly Regex TopPattern = new Regex(@"^\s*SELECT\s+TOP\s+(\d+)\s+(.*)$",
      RegexOptions.IgnoreCase | RegexOptions.Singleline);

    private static readonly Regex AlterPasswordPattern = new Regex(
      @"^\s*ALTER\s+DATABASE\s+PASSWORD\s+\[([^\]]*)\]\s+\[([^\]]*)\]\s*;?\s*$", RegexOptions.IgnoreCase);

    /// <summary>
    /// Opens an existing database; fails when the file is missing or the password is not its own.
    /// </summary>
    public static SQLiteConnection Open(string connectionString)
    {
      var jet = new DbConnectionStringBuilder { ConnectionString = connectionString };
      var connection = Connect(jet, true);

      try
      {
        CheckPassword(connection, Field(jet, DatabasePasswordField));
      }
      catch
      {
        connection.Dispose();
        throw;
      }

      return connection;
    }

    /// <summary>
    /// Makes a new database without a password and returns it open; fails when the file is there.
    /// </summary>
    public static SQLiteConnection Create(string connectionString)
    {
      var jet = new DbConnectionStringBuilder { ConnectionString = connectionString };

      if (File.Exists(Field(jet, DataSourceField)))
      {
        throw new IOException("Database already exists.");
      }

      var connection = Connect(jet, false);

      Run(connection, "CREATE TABLE MSysDatabasePassword (Password TEXT NOT NULL)", null);
      Run(connection, "INSERT INTO MSysDatabasePassword (Password) VALUES (@password)", "");

      return connection;
    }

    /// <summary>
    /// Runs one Jet statement and returns the count of rows it changed.
    /// </summary>
    public static int Execute(SQLiteConnection connection, string commandText)
    {
      var alter = AlterPasswordPattern.Match(commandText);

      if (!alter.Success)
      {
        return Run(connection, ToSqlite(commandText), null);
      }
      CheckPassword(connection, alter.Groups[2].Value);
      Run(connection, "UPDATE MSysDatabasePassword SET Password = @password", alter.Groups[1].Value);

      return 0;
    }

    /// <summary>
    /// Rewrites Jet's TOP clause as SQLite's LIMIT; other SQL is returned unchanged.
    /// </summary>
    public static string ToSqlite(string commandText)
    {
      return TopPattern.Replace(commandText, "SELECT $2 LIMIT $1");
    }

    private static SQLiteConnection Connect(DbConnectionStringBuilder jet, bool failIfMissing)
    {
      var sqlite = new SQLiteConnectionStringBuilder
      {
        DataSource = Field(jet, DataSourceField),
        FailIfMissing = failIfMissing,
        Pooling = false
      };
      var connection = new SQLiteConnection(sqlite.ConnectionString);

      connection.Open();

      return connection;
    }

    private static void CheckPassword(SQLiteConnection connection, string password)
    {
      using (var command = new SQLiteCommand("SELECT Password FROM MSysDatabasePassword", connection))
      {
        if ((string)command.ExecuteScalar() != password)
        {
          throw new InvalidOperationException("Not a valid password.");
        }
      }
    }

    private static int Run(SQLiteConnection connection, string commandText, string password)
    {
      using (var command = new SQLiteCommand(commandText, connection))
      {
        if (password != null)
        {
          command.Parameters.AddWithValue("@password", password);
        }

        return command.ExecuteNonQuery();
      }
    }

    private static string Field(DbConnectionStringBuilder builder, string name)
    {
      object value;

      return builder.TryGetValue(name, out value) ? value.ToString() : "";
    }
  }
}
