/*
 * Tests AccessDatabase against a fresh database file for each test. Each test instance gets a
 * GUID-named .mdb path in the temp folder, and xUnit calls Dispose after each test to delete that
 * file and its .sql companion. The helpers make a connection string with a chosen database
 * password, open a connection, or create a Person table from the script builder, so most tests run
 * create, then build, then connect in that order. Password checks go through a helper that reports
 * whether a connection string opens the database.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using Xunit;

namespace SelbeDor.Data.Tests
{
  /// <summary>
  /// AccessDatabase on a temporary database file.
  /// </summary>
  public class AccessDatabaseTests : IDisposable
  {
    /// <summary>
    /// xUnit makes one class instance per test, so a new GUID here keeps tests from sharing a file.
    /// </summary>
    private readonly string _fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mdb");

    public void Dispose()
    {
      // File.Delete does nothing when the file is absent, so tests that never create the database
      // or script still clean up without error.
      File.Delete(_fileName);
      File.Delete(Path.ChangeExtension(_fileName, ".sql"));
    }

    [Fact]
    public void CreatesAnEmptyDatabaseAndTellsWhetherItExists()
    {
      Assert.False(AccessDatabase.Exists(_fileName));

      AccessDatabase.CreateEmptyDatabase(DatabaseConnectionString.BuildAccessConnectionString(_fileName));

      Assert.True(AccessDatabase.Exists(_fileName));
    }

    [Fact]
    public void CreatesWithAPasswordAndChangesIt()
    {
      string connectionString = DatabaseConnectionString.BuildAccessConnectionString(_fileName);

      AccessDatabase.CreateEmptyDatabase(connectionString, "Admin", "one");

      Assert.True(Opens(Login("one")));
      // Once "one" is set, an empty password no longer opens the database, so the password is
      // checked on open.
      Assert.False(Opens(Login("")));

      // After this call "two" opens and "one" no longer does, so the second argument is the new
      // password and the third is the old one.
      AccessDatabase.SetAccessDatabasePassword(Login("one"), "two", "one");

      Assert.True(Opens(Login("two")));
      Assert.False(Opens(Login("one")));
    }

    [Fact]
    public void BuildsTablesFromAScriptFile()
    {
      string scriptFile = Path.ChangeExtension(_fileName, ".sql");

      File.WriteAllText(scriptFile, "create table a (x INTEGER);\r\ncreate table b (y NOTE);\r\n");
      AccessDatabase.CreateEmptyDatabase(Login(""));
      AccessDatabase.BuildDatabaseConstruct(Login(""), scriptFile);

      using (var database = Connected())
      {
        Assert.Equal(new[] { "x" }, database.GetTalbeColumnNames("a"));
        Assert.Equal(new[] { "y" }, database.GetTalbeColumnNames("b"));
      }

      // A misspelled keyword makes the overload that takes a string array throw; ThrowsAny accepts
      // any exception type.
      Assert.ThrowsAny<Exception>(() => AccessDatabase.BuildDatabaseConstruct(Login(""), new[] { "create tabel c (z INTEGER);" }));
    }

    [Fact]
    public void GetProcedureCollectionSkipsCommentsAndTrims()
    {
      string scriptFile = Path.ChangeExtension(_fileName, ".sql");

      File.WriteAllText(scriptFile, "  create table a (x INTEGER);\r\n/* a comment */\r\n  drop table a;  \r\n");

      Assert.Equal(new[] { "create table a (x INTEGER);", "drop table a;" }, AccessDatabase.GetProcedureCollection(scriptFile));
    }

    [Fact]
    public void ConnectsRunsACommandAndReleasesTheConnection()
    {
      var database = CreatePersonTable();
      // The connection is kept before disposal so that its state can still be read afterwards.
      OleDbConnection connection = database.Connection;

      Assert.Equal(ConnectionState.Open, connection.State);
      Assert.Equal(1, database.ExecuteNonQuery("INSERT INTO Person (Id, Name) VALUES (1, 'Ann')"));
      // A second Dispose must not throw, and afterwards the kept connection reports Closed.
      database.Dispose();
      database.Dispose();
      Assert.Equal(ConnectionState.Closed, connection.State);
    }

    [Fact]
    public void QueriesRowsIntoATable()
    {
      using (var database = CreatePersonTable())
      {
        database.ExecuteNonQuery("INSERT INTO Person (Id, Name) VALUES (1, 'Ann')");

        DataTable table = database.ExecuteSqlCommand("SELECT Name FROM Person");

        Assert.Equal(1, table.Rows.Count);
        Assert.Equal("Ann", table.Rows[0]["Name"]);
      }
    }

    [Fact]
    public void AppendsRowsAndUpdatesTheMatchingOne()
    {
      using (var database = CreatePersonTable())
      {
        database.AppendData("Person", new object[] { 1, "Ann" });
        database.AppendData("Person", new object[] { 2, "Bob" });

        var fields = new FieldDataDictionary();

        fields.Add("Name", "Robert");
        database.UpdateData("Person", "Id = 2", fields);

        DataTable table = database.ExecuteSqlCommand("SELECT Id, Name FROM Person ORDER BY Id");

        // Ids come back as Int64 although they were appended as int, so the expected values use
        // long literals.
        Assert.Equal(new object[] { 1L, "Ann" }, table.Rows[0].ItemArray);
        Assert.Equal(new object[] { 2L, "Robert" }, table.Rows[1].ItemArray);
      }
    }

    [Fact]
    public void UpdateDataThrowsOnMissingArguments()
    {
      using (var database = new AccessDatabase())
      {
        // A null field set, an empty table name and an empty filter each throw
        // ArgumentNullException, even with no connection open.
        Assert.Throws<ArgumentNullException>(() => database.UpdateData("Person", "Id = 1", null));
        Assert.Throws<ArgumentNullException>(() => database.UpdateData("", "Id = 1", new FieldDataDictionary()));
        Assert.Throws<ArgumentNullException>(() => database.UpdateData("Person", "", new FieldDataDictionary()));
      }
    }

    [Fact]
    public void GivesABlankRowShapedLikeATable()
    {
      using (var database = CreatePersonTable())
      {
        DataRow row = database.NewRow("Person");

        Assert.Equal("Person", row.Table.TableName);
        Assert.Equal(2, row.Table.Columns.Count);
        Assert.Equal(DataRowState.Detached, row.RowState);
        // Two calls for the same table return rows of the same DataTable instance.
        Assert.Same(row.Table, database.NewRow("Person").Table);
      }
    }

    [Fact]
    public void ListsColumnNamesInOrderAndNullForAMissingTable()
    {
      using (var database = CreatePersonTable())
      {
        Assert.Equal(new[] { "Id", "Name" }, database.GetTalbeColumnNames("Person"));
        // A table that does not exist gives null, not an empty array.
        Assert.Null(database.GetTalbeColumnNames("Missing"));
      }
    }

    private string Login(string password)
    {
      var connection = new DatabaseConnectionString();

      connection.Provider = DatabaseConnectionString.ProviderOfAccess;
      connection.DataSource = _fileName;
      connection.UserName = "Admin";
      connection.Password = password;

      return connection.ToString(true);
    }

    private static bool Opens(string connectionString)
    {
      using (var database = new AccessDatabase())
      {
        database.Connect(connectionString);

        // Only an InvalidOperationException raised while reading State counts as a failed open;
        // exceptions from Connect itself are not caught here.
        try
        {
          return database.Connection.State == ConnectionState.Open;
        }
        catch (InvalidOperationException)
        {
          return false;
        }
      }
    }

    private AccessDatabase Connected()
    {
      var database = new AccessDatabase();

      database.Connect(Login(""));

      return database;
    }

    /// <summary>
    /// A new database with table Person (Id, Name), built from AccessProcedureScriptBuilder's script.
    /// </summary>
    private AccessDatabase CreatePersonTable()
    {
      var builder = new AccessProcedureScriptBuilder();

      builder.CommandName = ProcedureScriptBuilder.CommandBuildOfCreateTable("Person");
      builder.AddParameter("Id", AccessProcedureScriptBuilder.TypeOfInt, false);
      // Id is the not-null primary key; Name may be null.
      builder.AddParameter("Name", AccessProcedureScriptBuilder.TypeOfVarChar, 20, true);
      builder.AddPrimaryKey("PK_Person", "Id");
      // The database is made without a password, which is why Login("") opens it afterwards.
      AccessDatabase.CreateEmptyDatabase(DatabaseConnectionString.BuildAccessConnectionString(_fileName));
      // Passing the script as a one-element array runs it without writing a .sql file.
      AccessDatabase.BuildDatabaseConstruct(Login(""), new[] { builder.Script });

      return Connected();
    }
  }
}
