/*
 * Checks DatabaseConnectionString's static builders and its round trip from parsing to text for
 * Jet, SQL Server and unrecognized providers. ToString() leaves the login out, while
 * ToString(true) adds it. For the exact Jet provider name, the password goes to the "Jet
 * OLEDB:Database Password" key and "Password=" stays empty; for other providers it goes to
 * "Password". Values holding ';' or quotes are quoted, so they cannot add fields, and they parse
 * back unchanged.
 */
using Xunit;

namespace SelbeDor.Data.Tests
{
  /// <summary>
  /// DatabaseConnectionString: building, parsing and adding login info to connection strings.
  /// </summary>
  public class ConnectionStringTests
  {
    private const string Jet = DatabaseConnectionString.ProviderOfAccess;

    [Fact]
    public void BuildsTheConnectionStringOfAnAccessFile()
    {
      Assert.Equal("Provider=" + Jet + ";Data Source=a.mdb;", DatabaseConnectionString.BuildAccessConnectionString("a.mdb"));
      // An empty value yields an empty phrase, while the overload called below with a null value
      // and false still writes "Password=;".
      Assert.Equal("", DatabaseConnectionString.BuildConnectionStringPhrase("Initial Catalog", ""));
      Assert.Equal("Password=;", DatabaseConnectionString.BuildConnectionStringPhrase("Password", null, false));
    }

    [Fact]
    public void ParsesAConnectionStringIntoItsFields()
    {
      var connection = DatabaseConnectionString.Parse("Provider=" + Jet + ";Data Source=C:\\db\\a.mdb;Initial Catalog=t;User Id=u;");

      Assert.Equal(Jet, connection.Provider);
      Assert.Equal(DatabaseType.Access, connection.ProviderType);
      Assert.Equal("C:\\db\\a.mdb", connection.DataSource);
      Assert.Equal("t", connection.InitialCatalog);
      Assert.Equal("u", connection.UserName);
      // With no Password key in the string, Password parses to an empty string, not null.
      Assert.Equal("", connection.Password);
    }

    [Fact]
    public void AddsLoginInfoToAConnectionString()
    {
      var connection = DatabaseConnectionString.Parse("Provider=" + Jet + ";Data Source=a.mdb;");

      connection.UserName = "u";
      connection.Password = "p";

      // Without true, the user and password set after parsing are left out.
      Assert.Equal("Provider=" + Jet + ";Data Source=a.mdb;", connection.ToString());
      Assert.Equal("Provider=" + Jet + ";Data Source=a.mdb;User Id=u;Password=;Jet OLEDB:Database Password=p;", connection.ToString(true));
      Assert.Equal("Provider=SQLOLEDB;User Id=u;Password=p;",
        DatabaseConnectionString.MergeLoginInfoToConnectionString("Provider=SQLOLEDB;", "u", "p", DatabaseType.Sql));

      connection.Password = "p;Data Source=b.mdb";

      // The value contains ';' and so is wrapped in double quotes; "Data Source=b.mdb" stays part
      // of the password instead of becoming a second Data Source.
      Assert.Equal("Provider=" + Jet + ";Data Source=a.mdb;User Id=u;Password=;Jet OLEDB:Database Password=\"p;Data Source=b.mdb\";", connection.ToString(true));
    }

    [Fact]
    public void PhraseRunsToTheEndAndPasswordFindsTheJetDatabasePassword()
    {
      // The last phrase has no trailing ';', and its value runs to the end of the string, space
      // included.
      Assert.Equal("/db/a b.mdb", DatabaseConnectionString.GetConnectionStringPhrase("Provider=x;Data Source=/db/a b.mdb", "Data Source"));

      var connection = DatabaseConnectionString.Parse("Provider=" + Jet + ";Data Source=a.mdb;");

      connection.Password = "p";

      Assert.Equal("p", DatabaseConnectionString.Parse(connection.ToString(true)).Password);

      connection.Password = "p;\"q\"";

      // A password with embedded quotes and a ';' comes back unchanged through ToString(true) and
      // Parse.
      Assert.Equal("p;\"q\"", DatabaseConnectionString.Parse(connection.ToString(true)).Password);
    }

    [Fact]
    public void OnlyTheExactJetProviderIsAccess()
    {
      // The lowercase provider name is not matched, so the type is Unknown and the password goes
      // to the plain "Password=" key.
      var connection = DatabaseConnectionString.Parse("Provider=microsoft.jet.oledb.4.0;Data Source=a.mdb;");

      connection.Password = "p";

      Assert.Equal(DatabaseType.Unknown, connection.ProviderType);
      Assert.Equal("Provider=microsoft.jet.oledb.4.0;Data Source=a.mdb;Password=p;", connection.ToString(true));
    }
  }
}
