/*
 * Names the Jet SQL type keywords for Access table scripts as string constants on a subclass of
 * ProcedureScriptBuilder.
 */
namespace SelbeDor.Data
{
  public class AccessProcedureScriptBuilder : ProcedureScriptBuilder
  {
    public const string TypeOfChar = "CHAR";
    public const string TypeOfVarChar = "VARCHAR";
    public const string TypeOfNote = "NOTE";
    public const string TypeOfDateTime = "DATETIME";
    public const string TypeOfBoolean = "YESNO";
    public const string TypeOfInt = "INTEGER";
    public const string TypeOfCount = "COUNTER";
  }
}
