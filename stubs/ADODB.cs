// Stand-in for ADO (ADODB), the Windows COM library: a Connection runs Jet SQL on the SQLite file
// that keeps an Access database (see JetFile.cs).
using System.Data.SQLite;
using JetStandIn;

namespace ADODB
{
  public enum ConnectOptionEnum
  {
    adConnectUnspecified = -1
  }

  public enum CommandTypeEnum
  {
    adCmdText = 1
  }

  public enum ConnectModeEnum
  {
    adModeShareExclusive = 12
  }

  /// <summary>
  /// An open session on one database file.
  /// </summary>
  public class Connection
  {
    private SQLiteConnection _connection;

    public Connection()
    {
    }

    internal Connection(SQLiteConnection connection)
    {
      _connection = connection;
    }

    /// <summary>
    /// Gets, sets the sharing mode asked for; the stand-in opens every file the same way.
    /// </summary>
    public ConnectModeEnum Mode { get; set; }

    /// <summary>
    /// Opens the database; the user and password arguments are Jet user-level logins, not the
    /// database password, which comes from the connection string.
    /// </summary>
    public void Open(string connectionString, string userId, string password, int options)
    {
      _connection = JetFile.Open(connectionString);
    }

    public void Execute(string commandText, out object recordsAffected, int options)
    {
      recordsAffected = JetFile.Execute(_connection, commandText);
    }

    public void Close()
    {
      _connection.Dispose();
      _connection = null;
    }
  }
}
