/*
 * Wraps a SQL Server connection string so the program can run statements, run queries and do a few
 * server-side administration tasks. Each operation opens its own connection, runs its commands and
 * disposes everything. The only instance state is the connection string and the timeout, plus a
 * static registry of per-type property setters that all instances share. Query first classifies
 * the target type with ParseData_Init, then matches lower-cased column names to DbAttribute
 * properties, then turns each row into an object through ParseData and ParseValue. Failures are
 * logged and reported as false, zero or null rather than thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace PEMSCommon
{
    public class PiDbSQLServer
    {
        /// <summary>
        /// Connection string used for every connection this instance creates through
        /// CreateDbConnection; the static GetDataFileStorePath takes its own string instead.
        /// </summary>
        internal string ConnStr = "";
        /// <summary>
        /// Command timeout in seconds, applied to each command in the Execute, Query and
        /// QueryToDataSet methods; 30 * 60 is 1800 seconds, thirty minutes. QueryColumnNames and
        /// GetDataFileStorePath leave the provider default.
        /// </summary>
        int CommandTimeout = 30 * 60;

        /// <summary>
        /// The string is only stored here and nothing connects until a method runs, so a bad
        /// connection string shows up as a logged failure on first use.
        /// </summary>
        public PiDbSQLServer(string connStr, int commandTimeout = 30 * 60)
        {
            this.ConnStr = connStr;
            this.CommandTimeout = commandTimeout;
        }

        #region SQL

        internal string GenerateSql_DbVersion()
        {
            // Yields a single value, suited to ExecuteScalar.
            string sql = @"SELECT SERVERPROPERTY('productversion')";

            return sql;
        }

        internal string GenerateSql_DbNames()
        {
            // Lists every database on the server from the master catalog, sorted by name, one Name
            // column per row.
            string sql = @"SELECT [Name] FROM [Master].[dbo].[Sysdatabases] ORDER BY [Name]";

            return sql;
        }

        internal string GenerateSql_GetTables()
        {
            // Selects the names of user tables in the database the connection points at; the
            // IsUserTable test leaves out system objects.
            string sql = @"SELECT [Name] FROM dbo.sysobjects WHERE  OBJECTPROPERTY(id, N'IsUserTable') = 1";


            return sql;
        }

        /// <summary>
        /// 转义 SQL 字符串常量中的单引号。
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            // Doubling a quote keeps it inside a '...' literal, so O'Brien becomes O''Brien. A
            // null input stays null, which string.Format later renders as empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 转义方括号内 SQL 名称中的右方括号。
        /// </summary>
        private static string EscapeSqlName(string value)
        {
            // Doubling the closing bracket keeps it inside a [...] identifier, so a]b becomes
            // a]]b.
            return value == null ? null : value.Replace("]", "]]");
        }

        /// <summary>
        /// 将命令行参数放入双引号内（去掉其中的双引号）。
        /// </summary>
        private static string QuoteCmdArg(string value)
        {
            // Double quotes are removed rather than escaped, so a"b becomes "ab" and null becomes
            // "". The result still needs EscapeSqlLiteral before it goes into a SQL literal.
            return "\"" + (value ?? "").Replace("\"", "") + "\"";
        }
        #endregion

        #region 数据库基本操作

        /// <summary>
        /// 创建 DbParameter。
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        internal DbParameter CreateDbParameter(string parameterName, object value)
        {
            // Always builds a SqlParameter to match the SqlConnection from CreateDbConnection; the
            // SQL type is inferred from value.
            return new SqlParameter(parameterName, value);
        }

        /// <summary>
        /// 创建 SqlConnection。
        /// </summary>
        /// <returns></returns>
        protected DbConnection CreateDbConnection()
        {
            // Returns a new, unopened connection on each call; callers open it and dispose it
            // through using blocks.
            return new SqlConnection(ConnStr);
        }

        /// <summary>
        /// 创建 SqlDataAdapter。
        /// </summary>
        /// <returns></returns>
        protected DbDataAdapter CreateDbDataAdapter()
        {
            // Returned without a SelectCommand; QueryToDataSet assigns one before Fill.
            return new SqlDataAdapter();
        }

        /// <summary>
        /// 定制字段的赋值过程。
        /// </summary>
        static Dictionary<Type, Action<object, string, object>> _DictAll_DbSetValue = new Dictionary<Type, Action<object, string, object>>();
        /// <summary>
        /// Registers a setter that Query uses, in place of PropertyInfo.SetValue, for every mapped
        /// property of the given type. It receives the new object, the property name and the
        /// converted value. The registry is static and shared by all instances, and registering the
        /// same type again replaces the earlier handler.
        /// </summary>
        public static void InitDelegate_DbSetValue(Type type, Action<object, string, object> handle)
        {
            _DictAll_DbSetValue[type] = handle;
        }

        public static Action<object, string, object> GetDelegate_DbSetValue(Type type)
        {
            Action<object, string, object> handle;
            // Returns null when no handler is registered, and ParseData then falls back to
            // reflection.
            if (_DictAll_DbSetValue.TryGetValue(type, out handle))
            {
                return handle;
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Maps the reflection names of the generic Tuple definitions, Tuple`1 to Tuple`7, to their
        /// argument counts. ParseData_Init looks a type up by Name, so any closed Tuple with one to
        /// seven arguments matches. The eight-argument Tuple is not listed and is handled as an
        /// ordinary object.
        /// </summary>
        private static readonly Dictionary<string, int> _DictTupleType = new Dictionary<string, int>()
        {
            { typeof(Tuple<>).Name ,  1 },
            { typeof(Tuple<,>).Name ,  2 },
            { typeof(Tuple<,,>).Name ,  3 },
            { typeof(Tuple<,,,>).Name ,  4 },
            { typeof(Tuple<,,,,>).Name ,  5 },
            { typeof(Tuple<,,,,,>).Name ,  6 },
            { typeof(Tuple<,,,,,,>).Name ,  7 },
        };
        /// <summary>
        /// Tells ParseData how to build a result when no properties are mapped: String, Value and
        /// NullableValue read column 0, Tuple reads the first columns in order, and obj can only be
        /// filled through mapped properties.
        /// </summary>
        protected enum eCustomDataType
        {
            String,
            Value,
            NullableValue,
            Tuple,
            obj,

        }

        /// <summary>
        /// Classifies the target type once per query so ParseData does not repeat reflection for
        /// every row. The result holds the kind, the type to convert column values to, the Tuple
        /// constructor and the Tuple argument types. The last two are filled only for the Tuple
        /// kind; the obj fallbacks may carry whatever had already been read.
        /// </summary>
        private Tuple<eCustomDataType, Type, ConstructorInfo, Type[]> ParseData_Init(Type type)
        {
            ConstructorInfo constructorInfo = null;
            Type[] genericTypes = null;
            // Checks run from most to least specific and the first match wins: string, then
            // non-nullable value types, then whatever value type the nullable helper yields, then
            // the Tuple shapes. Anything else is obj.
            try
            {
                // 检验是否是字符串类型
                if (type == typeof(string))
                    return Tuple.Create(eCustomDataType.String, type, constructorInfo, genericTypes);

                // 检验是否是基础数据类型
                if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
                    return Tuple.Create(eCustomDataType.Value, type, constructorInfo, genericTypes);

                // 检验是否是可空数值类型 
                Type returnType = ApiHelper.GetGenericType_Nullable(type);
                // Only reference types and Nullable<T> reach this check, because other value types
                // returned above. When the helper yields a value type, that type, not the declared
                // one, becomes the conversion target.
                if (returnType.IsValueType)
                    return Tuple.Create(eCustomDataType.NullableValue, returnType, constructorInfo, genericTypes);

                // 检验是否是C#元组类型
                if (!_DictTupleType.TryGetValue(type.Name, out int numArgs))
                    return Tuple.Create(eCustomDataType.obj, type, constructorInfo, genericTypes);

                // 检验类型参数的个数
                genericTypes = type.GetGenericArguments();
                // A name such as Tuple`2 is not enough on its own. The generic argument count, and
                // then the parameter count of the first public constructor, must both equal the
                // expected number, or the type falls back to obj.
                if (genericTypes.Length != numArgs)
                    return Tuple.Create(eCustomDataType.obj, type, constructorInfo, genericTypes);

                // 检验构造函数
                constructorInfo = type.GetConstructors().FirstOrDefault();
                if (constructorInfo == null || constructorInfo.GetParameters().Length != numArgs)
                    return Tuple.Create(eCustomDataType.obj, type, constructorInfo, genericTypes);

                return Tuple.Create(eCustomDataType.Tuple, type, constructorInfo, genericTypes);
            }
            catch (Exception ex)
            {
                // Any reflection error during classification is logged and the type is treated as
                // obj, so Query then needs mapped properties to produce rows.
                LogHelper.WriteLog("PiDbBase.ParseData_Init", ex);
                return Tuple.Create(eCustomDataType.obj, type, constructorInfo, genericTypes);
            }
        }

        /// <summary>
        /// 将一行数据解析为类型为 type 的对象。
        /// </summary>
        /// <param name="type">解析后的对象类型</param>
        /// <param name="row">被解析的引用记录 DbDataReader</param>
        /// <param name="succeed">如果解析成功就设为 true；如果解析过程出错就设为 false</param>
        /// <returns>解析后的对象</returns>
        protected object ParseData(Type type, DbDataReader row, List<KeyValuePair<PropertyInfo, int>> listColumn, Action<object, string, object> handleDbSetValue, Stopwatch stopwatch, Tuple<eCustomDataType, Type, ConstructorInfo, Type[]> typeDetail, out bool succeed)
        {
            int i = -1;
            succeed = true;
            try
            {
                // An empty column map means no DbAttribute property of the type matched a result
                // column, so the row is converted as a whole instead of field by field.
                if (listColumn.Count == 0) // 直接转换成5种类型
                {
                    switch (typeDetail.Item1)
                    {
                        case eCustomDataType.String:
                            // A NULL first column gives "" rather than null, so string results
                            // never hold null; blank output lines from xp_cmdshell, for example,
                            // arrive as "". A non-string value also becomes "", because ParseValue
                            // returns it unchanged and the as cast fails.
                            return ParseValue(typeDetail.Item2, row[0]) as string ?? "";
                        case eCustomDataType.Value:
                            {
                                object obj = ParseValue(typeDetail.Item2, row[0]);
                                // A non-nullable value cannot hold NULL, so a NULL in column 0
                                // marks the row as failed, and Query then returns null for the
                                // whole result.
                                if (obj == null)
                                {
                                    succeed = false;
                                }
                                return obj;
                            }
                        case eCustomDataType.NullableValue:
                            // Here NULL is allowed and comes back as a null item in the list.
                            return ParseValue(typeDetail.Item2, row[0]);
                        case eCustomDataType.Tuple:
                            {
                                // Tuple items come from columns 0 to n-1 by position, each
                                // converted to its own argument type. For Tuple<string,int> over
                                // xp_fixeddrives output, column 0 gives the drive and column 1 the
                                // free megabytes. A row with too few columns makes the indexer
                                // throw, and the catch marks the row as failed.
                                object[] args = new object[typeDetail.Item4.Length];
                                for (int j = 0; j < args.Length; j++)
                                {
                                    args[j] = ParseValue(typeDetail.Item4[j], row[j]);
                                }
                                return typeDetail.Item3.Invoke(args);
                            }
                        default:
                            // An obj type with no mapped columns cannot be filled, so the row
                            // fails.
                            succeed = false;
                            return null;
                    }
                }

                // The type needs a public parameterless constructor; without one CreateInstance
                // throws and the row fails through the catch.
                object target = Activator.CreateInstance(type);

                for (i = 0; i < listColumn.Count; ++i)
                {
                    var pair = listColumn[i];
                    var prop = pair.Key;
                    // pair.Value is the column ordinal that Query found, so property order and
                    // column order need not match.
                    object obj = ParseValue(prop.PropertyType, row[pair.Value]);
                    // NULL columns are skipped, leaving the property at whatever the constructor
                    // set.
                    if (obj == null)
                        continue;
                    // The stopwatch is only started and stopped, never reset. Across all rows it
                    // therefore totals just the time spent assigning values, which Query logs for
                    // large results.
                    stopwatch.Start();
                    if (handleDbSetValue != null)
                        handleDbSetValue(target, prop.Name, obj);
                    else
                        prop.SetValue(target, obj, null);
                    stopwatch.Stop();
                }

                return target;
            }
            catch (Exception ex)
            {
                // Any conversion or assignment error is logged and the row is reported as failed,
                // which Query turns into a null result for the whole query.
                LogHelper.WriteLog("ParseData", ex);
                succeed = false;
                return null;
            }
        }
        /// <summary>
        /// 将数据库中的值解析为具体的数据。
        /// </summary>
        /// <param name="type">返回结果的类型</param>
        /// <param name="value">被解析的 DbDataReader 对象</param>
        /// <returns>解析后的数据对象</returns>
        protected virtual object ParseValue(Type type, object value)
        {
            // Both null and DBNull become null, which ParseData treats as nothing to assign. Each
            // branch below accepts the nullable form as well, so int and int? convert the same
            // way.
            if (value == null || value == System.DBNull.Value)
            {
                return null;
            }
            else if (type == typeof(int) || type == typeof(int?))
            {
                // The listed integer types are unboxed directly, because unboxing needs the exact
                // type. Anything else goes through Convert.ToInt32, which throws on values it
                // cannot convert.
                if (value is int)
                {
                    return value;
                }
                else if (value is long)
                {
                    return (int)((long)value);
                }
                else if (value is byte)
                {
                    return (int)((byte)value);
                }
                else if (value is short)
                {
                    return (int)((short)value);
                }
                else if (value is decimal)
                {
                    try
                    {
                        // decimal.ToInt32 drops the fraction toward zero, so 2.7m gives 2. A value
                        // outside the int range throws and the catch clamps it by sign, so
                        // 3000000000m gives int.MaxValue and -3000000000m gives int.MinValue.
                        return decimal.ToInt32((decimal)value);
                    }
                    catch
                    {
                        return (decimal)value > 0 ? int.MaxValue : int.MinValue;
                    }
                }
                else
                {
                    return Convert.ToInt32(value);
                }
            }
            else if (type == typeof(long) || type == typeof(long?))
            {
                if (value is long)
                {
                    return value;
                }
                else if (value is decimal)
                {
                    try
                    {
                        // Same clamping for long: a decimal beyond the long range becomes
                        // long.MaxValue or long.MinValue according to its sign.
                        return decimal.ToInt64((decimal)value);
                    }
                    catch
                    {
                        return (decimal)value > 0 ? long.MaxValue : long.MinValue;
                    }
                }
                else
                {
                    return Convert.ToInt64(value);
                }
            }
            else if (type == typeof(double) || type == typeof(double?))
            {
                if (value is double)
                {
                    return value;
                }
                else if (value is float)
                {
                    // A float widens to double exactly, so 0.1f gives about 0.10000000149 rather
                    // than 0.1.
                    return (double)(float)value;
                }
                else if (value is decimal)
                {
                    return decimal.ToDouble((decimal)value);
                }
                else
                {
                    return Convert.ToDouble(value);
                }
            }
            else if (type == typeof(bool) || type == typeof(bool?))
            {
                // bit columns arrive as bool, and integer columns count as true when non-zero. A
                // value of any other type is unboxed as int, so a string or decimal value throws
                // InvalidCastException and the row fails in ParseData.
                if (value is bool)
                {
                    return value;
                }
                else if (value is sbyte)
                {
                    return (sbyte)value != 0;
                }
                else if (value is byte)
                {
                    return (byte)value != 0;
                }
                else if (value is short)
                {
                    return (short)value != 0;
                }
                else if (value is ulong)
                {
                    return ((ulong)value != 0u);
                }
                else if (value is long)
                {
                    return (long)value != 0;
                }
                else
                {
                    return (int)value != 0;
                }
            }
            else if (type == typeof(byte[]))
            {
                // An empty byte array is treated like NULL, so ParseData leaves the property unset
                // instead of assigning a zero-length array.
                var values = value as byte[];
                if (values == null || values.Length == 0)
                {
                    return null;
                }
                else
                {
                    return values;
                }
            }
            else if (type == typeof(decimal) || type == typeof(decimal?))
            {
                if (value is decimal)
                {
                    return value;
                }
                else if (value is double)
                {
                    try
                    {
                        // Convert.ToDecimal(double) throws for magnitudes beyond the decimal
                        // range, and the catch clamps by sign, so 1e30 gives decimal.MaxValue.
                        return Convert.ToDecimal((double)value);
                    }
                    catch
                    {
                        return (double)value > 0 ? decimal.MaxValue : decimal.MinValue;
                    }
                }
                else if (value is float)
                {
                    try
                    {
                        return Convert.ToDecimal((float)value);
                    }
                    catch
                    {
                        return (float)value > 0 ? decimal.MaxValue : decimal.MinValue;
                    }
                }
                else
                {
                    return Convert.ToDecimal(value);
                }
            }
            else if (type == typeof(byte) || type == typeof(byte?))
            {
                // Exact bytes unbox and the listed signed types are cast. Anything else goes
                // through Convert.ToByte, which throws outside 0 to 255.
                if (value is byte)
                {
                    return value;
                }
                else if (value is sbyte)
                {
                    return (byte)(sbyte)value;
                }
                else if (value is short)
                {
                    return (byte)(short)value;
                }
                else if (value is int)
                {
                    return (byte)(int)value;
                }
                else if (value is long)
                {
                    return (byte)(long)value;
                }
                else
                {
                    return Convert.ToByte(value);
                }
            }
            else if (type == typeof(short) || type == typeof(short?))
            {
                // Same pattern for short: an exact short unboxes, the listed integer types are
                // cast, and anything else goes through Convert.ToInt16.
                if (value is short)
                {
                    return value;
                }
                else if (value is int)
                {
                    return (short)((int)value);
                }
                else if (value is long)
                {
                    return (short)((long)value);
                }
                else if (value is byte)
                {
                    return (short)((byte)value);
                }
                else
                {
                    return Convert.ToInt16(value);
                }
            }
            else
            {
                // Any other target type, including string, DateTime and Guid, gets the provider
                // value unchanged. A mismatched type then makes SetValue throw in ParseData.
                return value;
            }
        }

        /// <summary>
        /// 获得属性 property 在数据表中对应的列名。
        /// </summary>
        /// <param name="property"></param>
        /// <param name="dbAttr">property 的 DbField 自定义属性的引用。</param>
        /// <returns></returns>
        public static string GetColumnName(PropertyInfo property, DbAttribute dbAttr)
        {
            // A DbAttribute name, when given, overrides the property name; dbAttr must not be
            // null. Query lowers both names before comparing, so case does not matter.
            if (string.IsNullOrEmpty(dbAttr.Name))
            {
                return property.Name;
            }
            else
            {
                return dbAttr.Name;
            }
        }

        /// <summary>
        /// 按照传入的SQL语句和参数信息，更新数据库。
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="listParam">List, 装着SQL语句对应的参数</param>
        /// <param name="isProcedure">是否是执行存储过程，如果是执行存储过程，需要传 true，默认为 false。</param>
        /// <returns>如果执行成功，返回true，否则返回false。</returns>
        internal bool ExecuteNonQuery_NoTransaction(string sql, List<DbParameter> listParam, bool isProcedure = false)
        {
            // Wraps the single statement as a one-item batch so it shares the multi-statement
            // path, including the stored-procedure option; listParam may be null.
            var listNewSql = new List<KeyValuePair<string, List<DbParameter>>>();
            listNewSql.Add(new KeyValuePair<string, List<DbParameter>>(sql, listParam));
            return ExecuteNonQuery_NoTransaction(listNewSql, isProcedure);
        }


        /// <summary>
        /// 按照传入的SQL语句和参数信息，使用Transaction更新数据库。
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="listParam">List, 装着SQL语句对应的参数</param>
        /// <returns>如果执行成功，返回true，否则返回false。</returns>
        internal bool ExecuteNonQuery_Transaction(string sql, List<DbParameter> listParam)
        {
            // Same wrapping for the transactional path, which has no stored-procedure option, so
            // sql always runs as text.
            var listNewSql = new List<KeyValuePair<string, List<DbParameter>>>();
            listNewSql.Add(new KeyValuePair<string, List<DbParameter>>(sql, listParam));
            return ExecuteNonQuery_Transaction(listNewSql);
        }

        /// <summary>
        /// 按照传入的SQL语句，列表方式更新数据库。
        /// </summary>
        /// <param name="listSql">SQL语句的列表</param>
        /// <returns>如果执行成功，返回true，否则返回false。</returns>
        internal bool ExecuteNonQuery_Transaction(List<string> listSql)
        {
            if (listSql.Count == 0)
            {
                return true;
            }

            // Each statement gets a null parameter list, which the batch method skips when
            // building commands.
            var listNewSql = new List<KeyValuePair<string, List<DbParameter>>>();
            foreach (var sql in listSql)
            {
                listNewSql.Add(new KeyValuePair<string, List<DbParameter>>(sql, null));
            }
            return ExecuteNonQuery_Transaction(listNewSql);
        }

        /// <summary>
        /// 按照传入的SQL语句和参数信息，保证按顺序执行并使用Transaction，更新数据库。
        /// </summary>
        /// <param name="listSql">SQL语句和相关参数的列表</param>
        /// <returns>如果执行成功，返回true，否则返回false。</returns>
        internal bool ExecuteNonQuery_Transaction(List<KeyValuePair<string, List<DbParameter>>> listSql)
        {
            if (listSql.Count == 0)
            {
                return true;
            }
            try
            {
                using (DbConnection connection = CreateDbConnection())
                {
                    connection.Open();
                    // All statements share one connection and one transaction and run in list
                    // order. The commit comes only after the last statement succeeds, so the batch
                    // applies entirely or not at all.
                    using (DbTransaction transaction = connection.BeginTransaction())
                    {
                        int i = 0;
                        try
                        {
                            for (i = 0; i < listSql.Count; ++i)
                            {
                                var kvSql = listSql[i];
                                using (DbCommand command = CreateDbCommand(connection))
                                {
                                    command.CommandText = kvSql.Key;
                                    // Each command must be enlisted in the transaction explicitly,
                                    // because SqlClient rejects a command on a connection that has
                                    // a pending local transaction otherwise.
                                    command.Transaction = transaction;
                                    command.CommandTimeout = CommandTimeout;
                                    if (kvSql.Value != null)
                                    {
                                        command.Parameters.AddRange(kvSql.Value.ToArray());
                                    }
                                    command.ExecuteNonQuery();
                                }
                            }
                            transaction.Commit();
                            return true;
                        }
                        catch (Exception ex)
                        {
                            // The first exception rolls back every earlier statement and the
                            // method returns false. The outer catch covers failures to open the
                            // connection or begin the transaction.
                            transaction.Rollback();
                            LogHelper.WriteLog("ExecuteNonQuery_Transaction", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("ExecuteNonQuery_Transaction", ex);
            }
            return false;
        }

        /// <summary>
        /// 按照传入的SQL语句和参数信息，保证按顺序执行并 不使用Transaction，更新数据库。
        /// </summary>
        /// <param name="listSql">SQL语句和相关参数的列表</param>
        /// <returns>如果执行成功，返回true，否则返回false。</returns>
        internal bool ExecuteNonQuery_NoTransaction(List<string> listSql)
        {
            if (listSql.Count == 0)
            {
                return true;
            }

            var listNewSql = new List<KeyValuePair<string, List<DbParameter>>>();
            foreach (var sql in listSql)
            {
                listNewSql.Add(new KeyValuePair<string, List<DbParameter>>(sql, null));
            }
            return ExecuteNonQuery_NoTransaction(listNewSql);
        }

        /// <summary>
        /// 按照传入的SQL语句和参数信息，保证按顺序执行并 不使用Transaction，更新数据库。
        /// </summary>
        /// <param name="listSql">SQL语句和相关参数的列表</param>
        /// <returns>如果执行成功，返回true，否则返回false。</returns>
        internal bool ExecuteNonQuery_NoTransaction(List<KeyValuePair<string, List<DbParameter>>> listSql, bool isProcedure = false)
        {
            if (listSql.Count == 0)
            {
                return true;
            }
            int i = 0;
            try
            {
                using (DbConnection connection = CreateDbConnection())
                {
                    connection.Open();
                    // Statements run in order on one connection without a transaction, so those
                    // before a failing one stay applied. The first exception ends the loop and the
                    // method returns false. isProcedure applies to every item in the list.
                    for (i = 0; i < listSql.Count; ++i)
                    {
                        var kvSql = listSql[i];
                        using (DbCommand command = CreateDbCommand(connection))
                        {
                            command.CommandText = kvSql.Key;
                            command.CommandTimeout = CommandTimeout;
                            if (isProcedure)
                            {
                                command.CommandType = CommandType.StoredProcedure;
                            }
                            if (kvSql.Value != null)
                            {
                                command.Parameters.AddRange(kvSql.Value.ToArray());
                            }
                            command.ExecuteNonQuery();
                        }
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("ExecuteNonQuery_NoTransaction", ex);
            }
            return false;
        }

        /// <summary>
        /// 按照传入的SQL语句和参数信息，逐条执行并 不使用Transaction，更新数据库。
        /// </summary>
        /// <param name="sqlCreate">先执行的SQL语句，可为空</param>
        /// <param name="listSql">SQL语句和相关参数的列表</param>
        /// <returns>执行成功的语句条数。</returns>
        internal int ExecuteNonQuery_OneByOne(string sqlCreate, List<KeyValuePair<string, List<DbParameter>>> listSql)
        {
            if (listSql.Count == 0)
            {
                return 0;
            }
            int count = 0;
            try
            {
                using (DbConnection connection = CreateDbConnection())
                {
                    connection.Open();

                    // sqlCreate runs first and outside the per-statement catch, so if it fails the
                    // outer catch returns 0 and none of the statements runs. An empty listSql
                    // returns 0 before sqlCreate is executed.
                    if (!string.IsNullOrEmpty(sqlCreate))
                    {
                        using (DbCommand command = CreateDbCommand(connection))
                        {
                            command.CommandText = sqlCreate;
                            command.CommandTimeout = CommandTimeout;
                            command.ExecuteNonQuery();
                        }
                    }
                    foreach (var kvSql in listSql)
                    {
                        using (DbCommand command = CreateDbCommand(connection))
                        {
                            command.CommandText = kvSql.Key;
                            command.CommandTimeout = CommandTimeout;
                            if (kvSql.Value != null)
                            {
                                command.Parameters.AddRange(kvSql.Value.ToArray());
                            }
                            // Each statement has its own catch, so a failure is logged and skipped
                            // and the rest still run. count is the number that succeeded: five
                            // statements with the second failing return 4, and the successful ones
                            // stay applied.
                            try
                            {
                                command.ExecuteNonQuery();
                                count++;
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteLog("ExecuteNonQuery_OneByOne", ex);
                            }
                        }
                    }
                    return count;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("ExecuteNonQuery_OneByOne", ex);

            }
            return count;
        }


        /// <summary>
        /// 按照传入的SQL字符串和SQL参数，返回查询结果的第一个值。
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="listParam">SQL参数</param>
        /// <returns></returns>
        internal object ExecuteScalar(out bool succeed, string sql, List<DbParameter> listParam, bool isProcedure = false)
        {
            succeed = false;
            try
            {
                using (DbConnection connection = CreateDbConnection())
                {
                    connection.Open();
                    // The single command runs inside a transaction, so a procedure that writes is
                    // committed only when it finishes without error.
                    using (DbTransaction transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            object output;
                            using (DbCommand command = CreateDbCommand(connection))
                            {
                                command.CommandText = sql;
                                command.Transaction = transaction;
                                command.CommandTimeout = CommandTimeout;
                                if (isProcedure)
                                {
                                    command.CommandType = CommandType.StoredProcedure;
                                }
                                if (listParam != null)
                                {
                                    command.Parameters.AddRange(listParam.ToArray());
                                }
                                output = command.ExecuteScalar();
                            }
                            transaction.Commit();
                            // succeed is set only after the commit. Because null is also returned
                            // on failure, callers need it to tell a NULL or empty result from an
                            // error.
                            succeed = true;
                            if (output == null || output == DBNull.Value)
                                return null;
                            else
                                return output;
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            LogHelper.WriteLog("ExecuteScalar", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("ExecuteScalar", ex);
            }
            return null;
        }

        /// <summary>
        /// 创建 DbCommand 对象。
        /// </summary>
        /// <param name="connection">作为参数传给新的 DbCommand 对象。</param>
        /// <returns></returns>
        protected virtual DbCommand CreateDbCommand(DbConnection connection)
        {
            // Virtual so a derived class can build commands differently. Every method that runs
            // SQL goes through here except GetDataFileStorePath.
            return connection.CreateCommand();
        }
        #endregion
        #region 数据库的创建
        /// <summary>
        /// 新建一个数据库。
        /// </summary>
        /// <param name="fileData">新建数据库数据文件的路径</param>
        /// <param name="fileLog">新建数据库日志文件的路径</param>
        /// <returns></returns>
        public bool CreateDb(string dbName, string fileData, string fileLog)
        {

            // Names are escaped for [brackets] and paths for '...' literals. The logical file
            // names are the file names without extension, for example D:\Data\Pems.mdf gives
            // [Pems]; a log file of the same name (D:\Data\Pems.ldf) gives [Pems_log], as two
            // files cannot share a logical name. Both statements are sent as one batch, so SIMPLE
            // recovery is set only if CREATE DATABASE succeeded.
            string dataName = FileHelper.GetFileNameWithoutExtension(fileData);
            string logName = FileHelper.GetFileNameWithoutExtension(fileLog);
            if (string.Equals(dataName, logName, StringComparison.OrdinalIgnoreCase))
                logName += "_log";
            string sql = string.Format(@"CREATE DATABASE [{0}] ON (NAME=[{1}], FILENAME='{2}') LOG ON (NAME=[{3}], FILENAME='{4}')
                ALTER DATABASE [{0}] SET RECOVERY SIMPLE"
            , EscapeSqlName(dbName)
            , EscapeSqlName(dataName), EscapeSqlLiteral(fileData)
            , EscapeSqlName(logName), EscapeSqlLiteral(fileLog));

            // SQL Server does not allow CREATE DATABASE inside a user transaction, so the batch
            // goes through the non-transactional path.
            return ExecuteNonQuery_NoTransaction(sql, null, false);
        }

        /// <summary>
        /// 根据给定的路径，查出本地磁盘下面的全部文件目录。
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public List<TagSqlServerFile> Query_SubDirs(string path)
        {
            // xp_dirtree lists entries one level below path, and the third argument 1 includes
            // files as well as directories. Rows are mapped onto TagSqlServerFile through its
            // DbAttribute properties, and null means the query failed.
            var result = Query(typeof(TagSqlServerFile), string.Format(@"EXEC master.dbo.xp_dirtree '{0}', 1, 1", EscapeSqlLiteral(path)));
            if (result == null)
            {
                return null;
            }

            return result.Cast<TagSqlServerFile>().ToList();
        }

        /// <summary>
        /// 返回本地磁盘的根目录，比如：C:\ D:\。
        /// </summary>
        /// <returns></returns>
        public List<string> Query_Roots()
        {
            var sql = string.Format(@"EXEC master.dbo.xp_availablemedia");
            // With string as the type, only column 0 of each xp_availablemedia row is read, which
            // is the drive root such as C:\.
            var result = Query(typeof(string), sql);
            if (result == null)
            {
                return null;
            }

            return result.Cast<string>().ToList();
        }

        /// <summary>
        /// 返回本地磁盘的根目录，比如：C:\ D:\。
        /// </summary>
        /// <returns></returns>
        public List<TagSqlServerFile> Query_RootsEx()
        {
            var roots = Query_Roots();
            if (roots == null)
            {
                return null;
            }
            var listResult = new List<TagSqlServerFile>();
            // Every backslash is removed, so C:\ becomes C:. Each entry is wrapped with false as
            // the second constructor argument.
            roots.ForEach(p => listResult.Add(new TagSqlServerFile(p.Replace("\\", ""), false)));

            return listResult;
        }

        /// <summary>
        /// 返回本地磁盘的使用情况信息，包括：磁盘名，可用空间(MB)
        /// </summary>
        /// <returns></returns>
        public List<Tuple<string, int>> Query_FreeSpace()
        {
            var sql = string.Format(@"EXEC master.dbo.xp_fixeddrives");
            // The two-argument Tuple type makes ParseData build each item from columns 0 and 1:
            // the drive letter, and the free megabytes converted to int.
            var result = Query(typeof(Tuple<string, int>), sql);
            if (result == null)
            {
                return null;
            }

            return result.Cast<Tuple<string, int>>().ToList();
        }

        /// <summary>
        /// 在本地服务器上创建一个目录
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public bool CreateDir(string dir)
        {
            var listSql = new List<string>();
            GenerateSql_xp_cmdshell(listSql, true);

            // Double quotes are stripped from dir so it can be wrapped in quotes for mkdir, and
            // then single quotes are doubled for the SQL literal. D:\a'b, for example, becomes
            // mkdir "D:\a''b" in the SQL text. no_output suppresses the command's output rows.
            listSql.Add(string.Format(@"EXEC xp_cmdshell 'mkdir ""{0}""', no_output", EscapeSqlLiteral(dir == null ? null : dir.Replace("\"", ""))));

            GenerateSql_xp_cmdshell(listSql, false);

            // Enable, mkdir and disable run as one ordered batch without a transaction, and the
            // result is false at the first statement that fails.
            return ExecuteNonQuery_NoTransaction(listSql);
        }
        #endregion

        #region 映射盘
        /// <summary>
        /// 将网络资源映射为本地磁盘。
        /// </summary>
        /// <param name="diskSymbol">本地磁盘符号</param>
        /// <param name="sharedFolder">网络的UNC名称</param>
        /// <param name="user">连接网络资源用的登录名</param>
        /// <param name="pwd">连接网络资源用的密码</param>
        /// <returns></returns>
        public List<string> DiskMapCreate(string diskSymbol, string sharedFolder, string user, string pwd)
        {
            var listSql = new List<string>();
            GenerateSql_xp_cmdshell(listSql, true);
            // xp_cmdshell is enabled in a separate call first, and nothing is mapped if that call
            // fails.
            if (!ExecuteNonQuery_NoTransaction(listSql))
            {
                return null;
            }

            // The colon is stripped and added back, so both Z and Z: give "Z:". diskSymbol must
            // not be null.
            diskSymbol = diskSymbol.Replace(":", "");
            // Arguments follow the net use order: device, share, password, then /user: with the
            // user name. Each is quoted for the shell and then has its single quotes doubled for
            // the SQL literal.
            var sql = string.Format(@"exec master..xp_cmdshell 'net use {0} {1} {2} /user:{3}'"
                , EscapeSqlLiteral(QuoteCmdArg(diskSymbol + ":")), EscapeSqlLiteral(QuoteCmdArg(sharedFolder))
                , EscapeSqlLiteral(QuoteCmdArg(pwd)), EscapeSqlLiteral(QuoteCmdArg(user)));

            // Running through Query instead of an Execute method returns the command's output
            // lines, read as strings from column 0.
            var result = Query(typeof(string), sql);

            listSql.Clear();
            // The disable statements run even when the query failed. A failure to disable returns
            // null even if the mapping itself succeeded.
            GenerateSql_xp_cmdshell(listSql, false);
            if (!ExecuteNonQuery_NoTransaction(listSql))
            {
                return null;
            }

            if (result == null)
            {
                return null;
            }

            return result.Cast<string>().ToList();
        }

        /// <summary>
        /// 删除已经映射的本地磁盘符。
        /// </summary>
        /// <param name="diskSymbol">本地磁盘符号</param>
        /// <returns></returns>
        public List<string> DiskMapDelete(string diskSymbol)
        {
            var listSql = new List<string>();
            GenerateSql_xp_cmdshell(listSql, true);
            if (!ExecuteNonQuery_NoTransaction(listSql))
            {
                return null;
            }

            diskSymbol = diskSymbol.Replace(":", "");
            // Same shape as DiskMapCreate: enable, run net use with /delete, disable, and return
            // the output lines as the result.
            var sql = string.Format(@"exec master..xp_cmdshell 'net use {0} /delete'", EscapeSqlLiteral(QuoteCmdArg(diskSymbol + ":")));

            var result = Query(typeof(string), sql);

            listSql.Clear();
            GenerateSql_xp_cmdshell(listSql, false);
            if (!ExecuteNonQuery_NoTransaction(listSql))
            {
                return null;
            }

            if (result == null)
            {
                return null;
            }

            return result.Cast<string>().ToList();
        }

        /// <summary>
        /// Order matters here. xp_cmdshell is an advanced option, so show advanced options must be
        /// on before it can be changed, and RECONFIGURE after each sp_configure applies the value.
        /// Disabling runs the steps in reverse order.
        /// </summary>
        private void GenerateSql_xp_cmdshell(List<string> listSql, bool enabled)
        {
            if (enabled == true)
            {
                listSql.Add("EXEC sp_configure 'show advanced options', 1");
                listSql.Add("RECONFIGURE");
                listSql.Add("EXEC sp_configure 'xp_cmdshell', 1");
                listSql.Add("RECONFIGURE");
            }
            else
            {
                listSql.Add("EXEC sp_configure 'xp_cmdshell', 0");
                listSql.Add("RECONFIGURE");
                listSql.Add("EXEC sp_configure 'show advanced options', 0");
                listSql.Add("RECONFIGURE");
            }
        }
        #endregion

        /// <summary>
        /// 返回数据文件所在的路径。
        /// </summary>
        /// <returns></returns>
        static public string GetDataFileStorePath(string connStr)
        {
            string filePath = string.Empty;
            try
            {
                // Static, so it opens its own SqlConnection from connStr rather than using an
                // instance. It reads the first row of sysfiles in the database it connects to.
                using (DbConnection connection = new SqlConnection(connStr))
                {
                    connection.Open();
                    using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = "SELECT TOP 1 filename from sysfiles ";
                        // GetFullPath normalises the stored path. A null from ExecuteScalar makes
                        // ToString throw, which the catch below logs.
                        filePath = System.IO.Path.GetFullPath(command.ExecuteScalar().ToString());
                    }
                    connection.Close();
                }
                // Cuts off the file name, so D:\Data\Pems.mdf gives D:\Data. On an error the
                // method returns whatever filePath held, an empty string if the query itself
                // failed.
                filePath = filePath.Substring(0, filePath.LastIndexOf("\\"));
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("QueryColumnNames", ex);
            }
            return filePath;
        }

        /// <summary>
        /// 按照查询语句返回查询结果集中各个字段的信息。Key=字段名；Value=字段序号。
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public Dictionary<string, int> QueryColumnNames(string sql)
        {
            try
            {
                using (DbConnection connection = CreateDbConnection())
                {
                    connection.Open();
                    using (DbCommand command = CreateDbCommand(connection))
                    {
                        command.CommandText = sql;
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            var dictResult = new Dictionary<string, int>();
                            for (int ordinal = 0; ordinal < reader.FieldCount; ++ordinal)
                            {
                                // Names are lowered, so matching is case-insensitive. Two columns
                                // that differ only in case, such as ID and id, make Add throw and
                                // the method return null. No timeout is set, so the provider
                                // default applies.
                                dictResult.Add(reader.GetName(ordinal).ToLower(), ordinal);
                            }
                            return dictResult;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("QueryColumnNames", ex);
                return null;
            }
        }

        /// <summary>
        /// 按照查询语句返回查询的结果集，结果集以 List 的形式返回。
        /// </summary>
        /// <param name="type">结果对象的类型</param>
        /// <param name="sql">查询语句</param>
        /// <param name="isProcedure">是否按照存储过程的方式进行执行</param>
        /// <param name="listParam">参数</param>
        /// <returns>查询的结果集</returns>
        public List<object> Query(Type type, string sql, bool isProcedure = false, List<DbParameter> listParam = null)
        {
            List<KeyValuePair<PropertyInfo, int>> listColumn = new List<KeyValuePair<PropertyInfo, int>>();
            // Type metadata is gathered before connecting: the DbAttribute properties, any
            // registered setter and the classification from ParseData_Init. The column map is
            // filled only after the reader reports its columns.
            var listPropertyInfo = DbAttribute.GetDbAttributes(type);
            var listResult = new List<object>();
            var handleDbSetValue = GetDelegate_DbSetValue(type);
            var typeDetail = ParseData_Init(type);

            try
            {
                using (DbConnection connection = CreateDbConnection())
                {
                    connection.Open();
                    using (DbCommand command = CreateDbCommand(connection))
                    {
                        command.CommandText = sql;
                        command.CommandTimeout = CommandTimeout;
                        if (isProcedure)
                        {
                            command.CommandType = CommandType.StoredProcedure;
                        }
                        if (listParam != null)
                        {
                            command.Parameters.AddRange(listParam.ToArray());
                        }
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            var listFieldName = new List<string>();
                            for (int ordinal = 0; ordinal < reader.FieldCount; ++ordinal)
                            {
                                // Names are lowered so column matching ignores case.
                                listFieldName.Add(reader.GetName(ordinal).ToLower());
                            }

                            if (listPropertyInfo != null)
                            {
                                foreach (var kv in listPropertyInfo)
                                {
                                    var prop = kv.Key;
                                    DbAttribute attr = kv.Value;
                                    // 检查字段是否在查询结果集内
                                    string confColumnName = GetColumnName(prop, attr).ToLower();
                                    // FindIndex returns the first match, so with duplicate column
                                    // names the leftmost column wins. Properties with no matching
                                    // column are left out and keep their defaults.
                                    int index1 = listFieldName.FindIndex(p => p == confColumnName);
                                    if (index1 != -1)
                                    {
                                        // 记录每一列的属性信息
                                        listColumn.Add(new KeyValuePair<PropertyInfo, int>(prop, index1));
                                    }
                                }
                            }

                            Stopwatch swSetValue = new Stopwatch();
                            while (reader.Read())
                            {
                                bool succeed;
                                var value = ParseData(type, reader, listColumn, handleDbSetValue, swSetValue, typeDetail, out succeed);
                                // Every row read so far is dropped, and the using blocks dispose
                                // the reader and connection on the way out.
                                if (!succeed)
                                {
                                    //如果此过程出错，就返回null
                                    return null;
                                }
                                listResult.Add(value);
                            }
                            // Timing is logged only for results of more than 100000 rows,
                            // reporting the milliseconds spent assigning properties and the row
                            // count.
                            if (listResult.Count > 100000)
                            {
                                LogHelper.InstallLog("Query", string.Format("数据转换耗时：{0}毫秒，记录总数：{1}", swSetValue.ElapsedMilliseconds, listResult.Count));
                            }
                            return listResult;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors in connecting, executing or reading also return null, so null always
                // means failure and an empty list means the query returned no rows.
                LogHelper.WriteLog("Query 查询数据库", ex);
                return null;
            }
        }

        /// <summary>
        /// 按照查询语句返回查询的结果集，结果集以 DataSet 的形式返回。
        /// </summary>
        /// <param name="sql">SQL查询语句</param>
        /// <param name="isProcedure">是否按照存储过程的方式进行执行</param>
        /// <param name="listParam">参数</param>
        /// <returns></returns>
        public DataSet QueryToDataSet(string sql, bool isProcedure = false, List<DbParameter> listParam = null)
        {
            try
            {
                using (DbConnection connection = CreateDbConnection())
                {
                    connection.Open();
                    using (DbCommand command1 = CreateDbCommand(connection))
                    {
                        command1.CommandText = sql;
                        command1.CommandTimeout = CommandTimeout;
                        if (isProcedure)
                        {
                            command1.CommandType = CommandType.StoredProcedure;
                        }
                        if (listParam != null)
                        {
                            command1.Parameters.AddRange(listParam.ToArray());
                        }
                        using (DbDataAdapter adapter = CreateDbDataAdapter())
                        {
                            adapter.SelectCommand = command1;
                            DataSet dataSet = new DataSet();
                            // Fill adds one DataTable per result set. Because the connection is
                            // already open, Fill leaves it open, and the using block closes it.
                            adapter.Fill(dataSet);
                            return dataSet;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("QueryToDataSet", ex);
                return null;
            }
        }
    }
}
