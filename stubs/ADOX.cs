// Stand-in for ADOX, the Windows COM library: Catalog.Create makes a new Access database, kept as an
// SQLite file (see JetFile.cs).
using JetStandIn;

namespace ADOX
{
  public class Catalog
  {
    /// <summary>
    /// After Create, the open ADODB.Connection on the new file.
    /// </summary>
    public object ActiveConnection { get; private set; }

    public void Create(string connectionString)
    {
      ActiveConnection = new ADODB.Connection(JetFile.Create(connectionString));
    }
  }
}
