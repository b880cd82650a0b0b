using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;

namespace SelbeDor.Data
{
  /// <summary>
  /// 数据库连接
  /// </summary>
  public class DatabaseConnectionString
  {
    #region 常量定义

    /// <summary>
    /// Microsoft.Jet.OLEDB.4.0。
    /// </summary>
    public const string ProviderOfAccess = "Microsoft.Jet.OLEDB.4.0";

    public const string OdbcProvider = "Provider";
    public const string OdbcDataSource = "Data Source";
    public const string OdbcInitialCatalog = "Initial Catalog";
    public const string OdbcUserId = "User Id";
    public const string OdbcPassword = "Password";
    public const string OdbcDatabasePassword = "Jet OLEDB:Database Password";

    #endregion

    #region 实例变量

    private string _provider;

    private DatabaseType _providerType;
    private string _dataSource;
    private string _initialCatalog;
    private string _userName;
    private string _password;

    #endregion

    #region 属性

    /// <summary>
    /// 获取、设置 Database供给者(ODBC属性名:Provider)。
    /// </summary>
    public string Provider
    {
      get
      {
        return _provider;
      }
      set
      {
        if (value == null)
        {
          throw new ArgumentNullException(@"value");
        }

        _provider = value;

        // The comparison is exact and case-sensitive, so only the precise Access provider text
        // gives Access. Every other provider, including differently cased Jet text, gives Unknown.
        // Sql is never assigned here.
        if (_provider.Equals(ProviderOfAccess))
        {
          _providerType = DatabaseType.Access;
        }
        else
        {
          _providerType = DatabaseType.Unknown;
        }
      }
    }

    /// <summary>
    /// 获取Database供给者类型。
    /// </summary>
    public DatabaseType ProviderType
    {
      get { return _providerType; }
    }

    /// <summary>
    /// 获取、设置 数据源(文件名称)(ODBC属性名:Data Source)。
    /// </summary>
    public string DataSource
    {
      get
      {
        return _dataSource;
      }

      set
      {
        _dataSource = value;
      }
    }

    /// <summary>
    /// 获取、设置 初始编录(表名)(ODBC属性名为:Initial Catalog)。
    /// </summary>
    public string InitialCatalog
    {
      get
      {
        return _initialCatalog;
      }

      set
      {
        _initialCatalog = value;
      }
    }

    /// <summary>
    /// 获取、设置 用户ID。
    /// </summary>
    public string UserName
    {
      get
      {
        return _userName;
      }

      set
      {
        _userName = value;
      }
    }

    /// <summary>
    /// 获取、设置 密码。
    /// </summary>
    public string Password
    {
      get
      {
        return _password;
      }

      set
      {
        _password = value;
      }
    }

    #endregion

    #region 操作

    #region 连接字符串处理

    /// <summary>
    /// Returns the connection string. Links to GetConnectionString(DatabaseConnectionString).
    /// </summary>
    public override string ToString()
    {
      return GetConnectionString(this);
    }

    /// <summary>
    /// Returns the connection string.
    /// </summary>
    /// <param name="entirity">In <c>true</c>, full of connection string info;
    /// otherwise, only the base information without login info.
    /// </param>
    public string ToString(bool entirity)
    {
      if (entirity)
      {
        return MergeLoginInfoToConnectionString(this);
      }

      return this.ToString();
    }

    /// <summary>
    /// Parse to get an instance of <c>DatabaseConnectionString</c>.
    /// </summary>
    public static DatabaseConnectionString Parse(string connectionString)
    {
      // Each lookup returns "" when the field is absent, never null, so the Provider setter does
      // not throw here. A null connectionString throws from Regex.Match. The Jet database password
      // field is not read back.
      var instance = new DatabaseConnectionString();

      instance.Provider = GetConnectionStringPhrase(connectionString, OdbcProvider);
      instance.DataSource = GetConnectionStringPhrase(connectionString, OdbcDataSource);
      instance.InitialCatalog = GetConnectionStringPhrase(connectionString, OdbcInitialCatalog);
      instance.UserName = GetConnectionStringPhrase(connectionString, OdbcUserId);
      instance.Password = GetConnectionStringPhrase(connectionString, OdbcPassword);

      return instance;
    }

    /// <summary>
    /// Returns the connection string.
    /// </summary>
    public static string GetConnectionString(

      DatabaseConnectionString databaseConnection)

    {
      if (databaseConnection == null)
      {
        throw new ArgumentNullException("databaseConnection");
      }

      // Login fields are left out, and empty fields are skipped. For example:
      // "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=a.mdb;".
      var conns = new StringBuilder(512);

      conns.AppendFormat(@"{0}", BuildConnectionStringPhrase(OdbcProvider, databaseConnection.Provider));
      conns.AppendFormat(@"{0}", BuildConnectionStringPhrase(OdbcDataSource, databaseConnection.DataSource));
      conns.AppendFormat(@"{0}", BuildConnectionStringPhrase(OdbcInitialCatalog, databaseConnection.InitialCatalog));

      return conns.ToString();
    }

    /// <summary>
    /// token User Login info(connection-mode) to ConnectionString.
    /// </summary>
    public static string MergeLoginInfoToConnectionString(

      string connectionString,
      string userName,

      string password,
      DatabaseType providerType)

    {
      var str = new StringBuilder(connectionString, 1024);

      str.AppendFormat(@"{0}", BuildConnectionStringPhrase(OdbcUserId, userName));

      // For Access, an empty "Password=;" is always written, and the real password goes to the Jet
      // database password field, which is dropped when the password is empty. For example, with
      // user "u" and password "p": "...User Id=u;Password=;Jet OLEDB:Database Password=p;".
      if (providerType == DatabaseType.Access)
      {
        // Creates connection string for Access Database.
        str.AppendFormat(@"{0}", BuildConnectionStringPhrase(OdbcPassword, "", false));
        str.AppendFormat(@"{0}", BuildConnectionStringPhrase(OdbcDatabasePassword, password));
      }
      else
      {
        // For other providers, Password is written even when empty, giving "Password=;". User Id
        // above is dropped when empty.
        str.AppendFormat(@"{0}", BuildConnectionStringPhrase(OdbcPassword, password, false));
      }

      return str.ToString();
    }

    /// <summary>
    /// token User Login info(connection-mode) to ConnectionString.
    /// </summary>
    public static string MergeLoginInfoToConnectionString(

      DatabaseConnectionString databaseConnection)

    {
      if (databaseConnection == null)
      {
        throw new ArgumentNullException("databaseConnection");
      }

      // Starts from the base string, so the login phrases always follow Provider, Data Source and
      // Initial Catalog.
      return MergeLoginInfoToConnectionString(

        databaseConnection.ToString(),
        databaseConnection.UserName,
        databaseConnection.Password,
        databaseConnection.ProviderType);

    }

    /// <summary>
    /// Extracts the field value from connection string.
    /// </summary>
    public static string GetConnectionStringPhrase(

      string connectionString,
      string fieldName)

    {
      var culture = CultureInfo.CurrentCulture;

      // Regular Expression: <fieldName> = value;
      var expression = string.Format(culture,

        @"{0}[ ]*=(""(?:[^""]|"""")*""|[^;]+)", // 匹配：-  :  \
        fieldName);

      // The field name goes into the pattern unescaped and unanchored, and the first match in the
      // string wins, so "Password" also matches the tail of "Jet OLEDB:Database Password=...". A
      // value runs up to the next ';' or the end of the string; a value in double quotes runs to
      // its closing quote and may hold ';'.
      var match = Regex.Match(connectionString,

        expression,
        RegexOptions.IgnoreCase);

      if (!match.Success)
      {
        return "";
      }

      // The pattern has exactly one capture group, so Groups.Count is 2 on every successful match.
      if (match.Groups.Count != 2)
      {
        return match.Value;
      }

      string value = match.Groups[1].Value;

      // A quoted value, as BuildConnectionStringPhrase writes it, is returned without its quotes.
      if (value.Length > 1 && value[0] == '"' && value[value.Length - 1] == '"')
      {
        value = value.Substring(1, value.Length - 2).Replace("\"\"", "\"");
      }

      return value;
    }

    /// <summary>
    /// Creates the connection string term of "fieldName=fieldValue;".
    /// </summary>
    /// <param name="fieldName">Field name.</param>
    /// <param name="fieldValue">Field value.</param>
    public static string BuildConnectionStringPhrase(

      string fieldName,
      string fieldValue)

    {
      return BuildConnectionStringPhrase(fieldName, fieldValue, true);
    }

    /// <summary>
    /// Creates the connection string term of "fieldName=fieldValue;".
    /// </summary>
    /// <param name="fieldName">Field name.</param>
    /// <param name="fieldValue">Field value.</param>
    /// <param name="ignoreEmptyValue">Value of <c>true</c> ignores the field that's value is empty.</param>
    public static string BuildConnectionStringPhrase(

      string fieldName,
      string fieldValue,
      bool ignoreEmptyValue)

    {
      if (fieldValue == null)
      {
        fieldValue = "";
      }

      // When empty values are kept, the result is "name=;". A value holding ';', '=' or a quote is
      // written in double quotes, each inner double quote doubled, so it stays one value.
      if (fieldValue.Length == 0)
      {
        if (ignoreEmptyValue)
        {
          return "";
        }
      }

      if (fieldValue.IndexOfAny(new[] { ';', '=', '"', '\'' }) >= 0)
      {
        fieldValue = "\"" + fieldValue.Replace("\"", "\"\"") + "\"";
      }

      return string.Format(

        CultureInfo.CurrentCulture,
        @"{0}={1};",
        fieldName, fieldValue);
    }

    /// <summary>
    /// Only build connection string for Microsoft Access database.
    /// </summary>
    /// <param name="fileName">Database file name.</param>
    public static string BuildAccessConnectionString(string fileName)
    {
      var con = new DatabaseConnectionString();

      con.DataSource = fileName;
      // Setting Provider also sets ProviderType to Access, which later makes the password go to
      // the Jet database password field.
      con.Provider = ProviderOfAccess;

      return con.ToString();
    }

    #endregion

    #endregion
  }


  /// <summary>
  /// 用于将数据库Row保存到对象中。  
  /// </summary>
  [Serializable]
  public class FieldDataDictionary:Dictionary<string,object>
  {
    public FieldDataDictionary():base(){}

    protected FieldDataDictionary(

      SerializationInfo info,
      StreamingContext context)

      :base(info,context){}


    /// <summary>
    /// 使用当前实例中的值替代指定的<paramref name="rows"/>中同名字段的值。
    /// 当前实例中不存在的字段保持不变。
    /// </summary>
    public void ReplaceDataRows(DataRowCollection rows)
    {
      if (rows == null)
      {
        throw new ArgumentNullException("rows");
      }

      // Rows are updated in place, one after another, with the same values.
      foreach (DataRow row in rows)
      {
        ReplaceOneDataRow(row);
      }
    }

    /// <summary>
    /// 使用当前实例中的值替代指定的<paramref name="row"/>中同名字段的值。
    /// 当前实例中不存在的字段保持不变。
    /// </summary>
    protected void ReplaceOneDataRow(DataRow row)
    {
      if (row == null)
      {
        throw new ArgumentNullException(@"row");
      }

      var cols = row.Table.Columns;
      string colName;

      foreach (DataColumn col in cols)
      {
        colName = col.ColumnName;

        // The lookup uses the dictionary's key comparer, which is case-sensitive by default. A
        // column whose name differs only in case is left unchanged.
        if (this.ContainsKey(colName))
        {
          // DataRow assignment converts or rejects the stored value by column type, so a
          // mismatched value throws part-way through and leaves earlier columns already replaced.
          row[colName] = this[colName];
        }
      }
    }
  }

  /// <summary>
  /// 用于生成数据库创建表的脚本。
  /// </summary>
  public class ProcedureScriptBuilder
  {
    private const string CommandNameOfCreateTable = @"create table";

    private string _cmdName;
    private System.Collections.ArrayList _parameters;

    #region 属性

    /// <summary>
    /// 获取、设置 命令名称。
    /// </summary>
    public string CommandName
    {
      get
      {
        return _cmdName;
      }

      set
      {
        _cmdName = value;
      }
    }

    /// <summary>
    /// 返回当前组装的脚本。
    /// </summary>
    public string Script
    {
      get
      {
        // The constructor sets CommandName to "", so it must be set first, for example from
        // CommandBuildOfCreateTable("t"), which gives "create table t".
        var str = new StringBuilder(CommandName);

        str.AppendLine();
        str.AppendLine(@"(");

        // Lines come out in the order they were added and exactly as built, but the last line
        // loses its trailing comma, since ")" follows it.
        foreach (string val in _parameters)
        {
          str.AppendLine(val);
        }

        int lastComma = str.Length - Environment.NewLine.Length - 1;

        if (_parameters.Count > 0 && str[lastComma] == ',')
        {
          str.Remove(lastComma, 1);
        }

        str.AppendLine(@");");

        return str.ToString();
      }
    }

    #endregion

    #region 其他

    /// <summary>
    /// 构造对象
    /// </summary>
    public ProcedureScriptBuilder()
    {
      _cmdName = "";
      _parameters = new System.Collections.ArrayList();
    }

    /// <summary>
    /// 添加脚本的参数。
    /// </summary>
    /// <param name="paramName">参数名称。</param>
    /// <param name="paramType">参数类型。</param>
    /// <param name="allowNull">参数值是否可为null。</param>
    public void AddParameter(string paramName, string paramType, bool allowNull)
    {
      // An empty string also throws ArgumentNullException, not ArgumentException.
      if (string.IsNullOrEmpty(paramName))
      {
        throw new ArgumentNullException("paramName");
      }

      if (string.IsNullOrEmpty(paramType))
      {
        throw new ArgumentNullException("paramType");
      }

      _parameters.Add(BuilderParameter(paramName, paramType, allowNull));
    }

    public void AddParameter(string paramName, string paramType, int size, bool allowNull)
    {
      if (string.IsNullOrEmpty(paramType))
      {
        throw new ArgumentNullException("paramType");
      }

      // For example, ("varchar", 20) gives "varchar(20)". paramName is checked by the overload
      // called next.
      paramType = string.Format(CultureInfo.CurrentCulture, @"{0}({1})", paramType, size);

      AddParameter(paramName, paramType, allowNull);
    }

    /// <summary>
    /// 添加主键。
    /// </summary>
    public void AddPrimaryKey(string name, string field)
    {
      // Name and field are not checked, and field may list several columns separated by commas.
      string str = string.Format(CultureInfo.CurrentCulture,

        @"constraint {0} primary key ({1})",
        name,
        field);

      _parameters.Add(str);
    }

    public static string BuilderParameter(string paramName, string paramType, bool allowNull)
    {
      var str = new StringBuilder(@"    ");

      // The name is left-aligned in 21 columns. A not-null type is padded to 16. For example,
      // ("id","int",false) gives "    id                   int             not null,". A longer
      // name or type is not cut, so the columns shift, but a space still follows it.
      str.AppendFormat(@"{0,-20} ", paramName);

      if (allowNull)
      {
        str.AppendFormat(@"{0},", paramType);
      }
      else
      {
        str.AppendFormat(@"{0,-15} not null,", paramType);
      }

      return str.ToString();
    }

    public static string CommandBuildOfCreateTable(string tableName)
    {
      return CommandNameOfCreateTable + " " + tableName;
    }

    #endregion
  }

  /// <summary>
  /// 数据库类型。
  /// </summary>
  public enum DatabaseType
  {
    /// <summary>
    /// 未知数据库类型。
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// Microsoft Access数据库。
    /// </summary>
    Access,

    /// <summary>
    /// Sql Server数据库。
    /// </summary>
    Sql
  }
}
