/*
 * Checks the CREATE TABLE text that the script builder produces and how FieldDataDictionary copies
 * values into DataTable rows. The builder writes each column on its own padded line and ends every
 * line with Environment.NewLine, so the expected strings are built from it. FieldDataDictionary
 * sets a value only where a column name matches exactly, leaving unknown names and case variants
 * alone.
 */
using System;
using System.Data;
using Xunit;

namespace SelbeDor.Data.Tests
{
  /// <summary>
  /// The CREATE TABLE script builder and FieldDataDictionary.
  /// </summary>
  public class ScriptAndFieldTests
  {
    [Fact]
    public void WritesACreateTableScript()
    {
      var builder = new AccessProcedureScriptBuilder();

      builder.CommandName = ProcedureScriptBuilder.CommandBuildOfCreateTable("t");
      builder.AddParameter("id", AccessProcedureScriptBuilder.TypeOfInt, false);
      builder.AddParameter("name", AccessProcedureScriptBuilder.TypeOfVarChar, 20, true);
      builder.AddPrimaryKey("pk", "id");

      var n = Environment.NewLine;

      // Names and types are padded into aligned columns; "not null" follows only when the nullable
      // argument is false, and a length of 20 gives "VARCHAR(20)".
      Assert.Equal("create table t" + n + "(" + n
        + "    id                   INTEGER         not null," + n
        + "    name                 VARCHAR(20)," + n
        + "constraint pk primary key (id)" + n + ");" + n, builder.Script);

      builder = new AccessProcedureScriptBuilder();
      builder.CommandName = ProcedureScriptBuilder.CommandBuildOfCreateTable("t");
      builder.AddParameter("id", AccessProcedureScriptBuilder.TypeOfInt, false);

      // With a single column there is no trailing comma and no constraint line.
      Assert.Equal("create table t" + n + "(" + n + "    id                   INTEGER         not null" + n + ");" + n, builder.Script);
    }

    [Fact]
    public void BuilderParameterLayoutAndEmptyArgumentsThrow()
    {
      Assert.Equal("    id                   int             not null,", ProcedureScriptBuilder.BuilderParameter("id", "int", false));
      // A name longer than its padded column is followed by one space instead of being cut.
      Assert.Equal("    a_name_longer_than_21_columns text,", ProcedureScriptBuilder.BuilderParameter("a_name_longer_than_21_columns", "text", true));
      Assert.Equal("    x                    DOUBLE PRECISION not null,", ProcedureScriptBuilder.BuilderParameter("x", "DOUBLE PRECISION", false));

      var builder = new ProcedureScriptBuilder();

      // An empty name or type throws ArgumentNullException in both overloads, not only for null.
      Assert.Throws<ArgumentNullException>(() => builder.AddParameter("", "int", false));
      Assert.Throws<ArgumentNullException>(() => builder.AddParameter("id", "", false));
      Assert.Throws<ArgumentNullException>(() => builder.AddParameter("id", "", 20, false));
    }

    [Fact]
    public void CopiesFieldValuesIntoDataRows()
    {
      var table = NewTable();
      var fields = new FieldDataDictionary();

      fields.Add("Id", 9);
      // "Other" matches no column and is skipped without error; Id becomes 9 in every row while
      // Name keeps its value.
      fields.Add("Other", "ignored");
      fields.ReplaceDataRows(table.Rows);

      Assert.Equal(new object[] { 9, "a" }, table.Rows[0].ItemArray);
      Assert.Equal(new object[] { 9, "b" }, table.Rows[1].ItemArray);
    }

    [Fact]
    public void AColumnThatDiffersOnlyInCaseKeepsItsValue()
    {
      var table = NewTable();
      var fields = new FieldDataDictionary();

      fields.Add("name", "z");
      // "name" differs from "Name" only in case, and the row keeps "a", so the name match is
      // case-sensitive.
      fields.ReplaceDataRows(table.Rows);

      Assert.Equal("a", table.Rows[0]["Name"]);
    }

    private static DataTable NewTable()
    {
      var table = new DataTable();

      table.Columns.Add("Id", typeof(int));
      table.Columns.Add("Name", typeof(string));
      table.Rows.Add(1, "a");
      table.Rows.Add(2, "b");

      return table;
    }
  }
}
