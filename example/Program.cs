/*
 * Creates a password-protected Access database from two command-line arguments, then builds a
 * Person table from a generated script file, inserts two rows, renames one and prints the column
 * names and rows. The password is set when the database is created and then travels with every
 * later step in the connection string from ToString(true). The script has to be written and run
 * before Connect, because AppendData and UpdateData need the table to exist. Returns 1 for the
 * wrong argument count and 0 otherwise, including an early return that leaves an existing file
 * untouched.
 */
using System;
using System.Data;
using System.IO;

namespace SelbeDor.Data.Example
{
  /// <summary>
  /// Makes an Access database with a password, builds a table from a script, appends two rows,
  /// changes one and prints the table.
  /// </summary>
  public static class Program
  {
    public static int Main(string[] args)
    {
      if (args.Length != 2)
      {
        Console.WriteLine("usage: <file.mdb> <password>");
        return 1;
      }

      string fileName = args[0];
      string password = args[1];

      if (AccessDatabase.Exists(fileName))
      {
        Console.WriteLine("{0} is already there.", fileName);
        return 0;
      }

      AccessDatabase.CreateEmptyDatabase(DatabaseConnectionString.BuildAccessConnectionString(fileName), "Admin", password);

      var login = new DatabaseConnectionString();

      login.Provider = DatabaseConnectionString.ProviderOfAccess;
      login.DataSource = fileName;
      login.UserName = "Admin";
      login.Password = password;

      // ToString(true) adds the login; for the Jet provider the password goes to the "Jet
      // OLEDB:Database Password" key, and "Password=" is left empty.
      string connectionString = login.ToString(true);
      var builder = new AccessProcedureScriptBuilder();

      builder.CommandName = ProcedureScriptBuilder.CommandBuildOfCreateTable("Person");
      builder.AddParameter("Id", AccessProcedureScriptBuilder.TypeOfInt, false);
      builder.AddParameter("Name", AccessProcedureScriptBuilder.TypeOfVarChar, 40, false);
      builder.AddParameter("Born", AccessProcedureScriptBuilder.TypeOfDateTime, true);
      builder.AddParameter("Active", AccessProcedureScriptBuilder.TypeOfBoolean, true);
      builder.AddPrimaryKey("PK_Person", "Id");

      // For example, "people.mdb" gives "people.sql" in the same folder, and WriteAllText
      // overwrites any file already at that path.
      string scriptFile = Path.ChangeExtension(fileName, ".sql");

      File.WriteAllText(scriptFile, builder.Script);
      AccessDatabase.BuildDatabaseConstruct(connectionString, scriptFile);

      using (var database = new AccessDatabase())
      {
        database.Connect(connectionString);
        database.AppendData("Person", new object[] { 1, "Ann", new DateTime(1990, 1, 2), true });
        database.AppendData("Person", new object[] { 2, "Bob", new DateTime(1985, 6, 7), false });

        var fields = new FieldDataDictionary();

        fields.Add("Name", "Robert");
        // Only the row matching the filter text "Id = 2" gets the Name "Robert"; row 1 keeps
        // "Ann".
        database.UpdateData("Person", "Id = 2", fields);

        Console.WriteLine(string.Join(", ", database.GetTalbeColumnNames("Person")));

        // ORDER BY Id keeps the printout in Id order, 1 then 2.
        foreach (DataRow row in database.ExecuteSqlCommand("SELECT * FROM Person ORDER BY Id").Rows)
        {
          Console.WriteLine(string.Join(", ", row.ItemArray));
        }
      }

      return 0;
    }
  }
}
