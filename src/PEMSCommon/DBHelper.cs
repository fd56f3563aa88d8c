/*
 * Manages databases on a SQL Server instance and a MySQL server using the host, user, password and
 * port given at construction. It covers connectivity probes, database listing, creation, dropping,
 * backup and restore. SQL Server work is sent as text batches over a new connection to master on
 * each call, with names and literals passed through the escape helpers before being formatted in.
 * MySQL backup, restore and script execution run the mysqldump or mysql client through
 * ComHelper.RunCmd, from the folder that GetMysqlPath finds. Many public methods catch failures,
 * log them through LogHelper, and report them as false or null instead of throwing.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace PEMSCommon
{
    /// <summary>
    /// Holds credentials only and keeps no open connection: every operation builds, opens and
    /// closes its own connection, so instances can be reused across calls.
    /// </summary>
    public class DBHelper
    {
        #region 属性
        /// <summary>
        /// Server host, used as Server/server in both connection strings and as -h for the MySQL
        /// command-line tools.
        /// </summary>
        private string ip;

        /// <summary>
        /// Login user, used as uid in connection strings and -u for the client tools.
        /// </summary>
        private string name;

        /// <summary>
        /// Password, used in connection strings and passed as -p on client command lines;
        /// MaskPassword hides it before those lines are logged.
        /// </summary>
        private string pwd;

        /// <summary>
        /// Only the four-argument constructor sets this, and only the MySQL paths read it (Port=
        /// and -P); after the other constructors it stays null and is formatted as empty text.
        /// </summary>
        private string port;

        private readonly object MessageBox;
        #endregion

        #region 构造函数

        /// <summary>
        /// Leaves every field null, so the connection strings built later carry empty server, user
        /// and password values.
        /// </summary>
        public DBHelper()
        {

        }

        /// <summary>
        /// SQL Server form: the port is not needed there and stays null.
        /// </summary>
        public DBHelper(string ip, string name, string pwd)
        {
            this.ip = ip;
            this.name = name;
            this.pwd = pwd;
        }
        public DBHelper(string ip, string name, string pwd,string port)
        {
            this.ip = ip;
            this.name = name;
            this.pwd = pwd;
            this.port = port; 
        }
        #endregion

        #region 连接语句相关

        /// <summary>
        /// 获取连接语句
        /// </summary>
        /// <returns></returns>
        public string GetSqlConstr()
        {
            // SQL authentication against master, the same text that getcon() builds, so callers
            // can create their own connection object from it.
            return string.Format("Server={0};database=master;uid={1};pwd={2}", ip, name, pwd);
        }

        /// <summary>
        /// 连接数据库
        /// </summary>
        /// <returns></returns>
        public SqlConnection getcon()
        {
            // Returns a new, unopened connection; the caller must open and close it.
            return new SqlConnection(string.Format("Server={0};database=master;uid={1};pwd={2}", ip, name, pwd));
        }
        /// <summary>
        /// 连接Mysql数据库
        /// </summary>
        /// <returns></returns>
        public MySqlConnection getmysqlcon()
        {
            // Targets the built-in mysql database, so it can connect before any application
            // database exists.
            return new MySqlConnection(string.Format("server={0};database=mysql;Port={1};uid={2};pwd={3};", ip ,port,name, pwd));
        }

        /// <summary>
        /// 连接数据库是否正确
        /// </summary>
        /// <returns></returns>
        public bool ConnectionText()
        {

            // The test is whether Open succeeds: any exception becomes false without logging, and
            // finally still closes the connection after the return in catch.
            SqlConnection con = getcon();
            try
            {
                con.Open();
            }
            catch (Exception e)
            {
                return false;
            }
            finally
            {
                con.Close();
            }
            return true;
        }

        /// <summary>
        /// 连接Mysql数据库是否正确
        /// </summary>
        /// <returns></returns>
        public bool ConnectionMysqlText()
        {

            // MySQL counterpart of ConnectionText with the same false-on-any-exception rule.
            MySqlConnection con = getmysqlcon();
            try
            {
                con.Open();
            }
            catch (Exception e)
            {
                return false;
            }
            finally
            {
                con.Close();
            }
            return true;
        }

        /// <summary>
        /// 获得数据库连接
        /// </summary>
        /// <param name="database">数据库名称</param>
        /// <returns></returns>
        private SqlConnection getcon(string database)
        {
            // Same as getcon() but pointed at a named database; GetVersionSqlServer uses it to
            // query that database's own tables.
            return new SqlConnection(string.Format("Server={0};database={1};uid={2};pwd={3}", ip, database, name, pwd));
        }
        private MySqlConnection getmysqlcon(string database)
        {
            // MySQL counterpart used by GetVersionMySql; it needs the port like the parameterless
            // form.
            return new MySqlConnection(string.Format("server={0};database={1};Port={2};uid={3};pwd={4};", ip, database, port, name, pwd));
        }
        #endregion

        #region SQL转义

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            // Doubles single quotes so a value can sit inside a '...' T-SQL literal, e.g. O'Brien
            // becomes O''Brien; null passes through and formats as empty.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 转义SQL Server方括号标识符中的右括号
        /// </summary>
        private static string EscapeSqlName(string value)
        {
            // Doubles the closing bracket so a name can sit inside [...], e.g. a]b is written as
            // [a]]b].
            return value == null ? null : value.Replace("]", "]]");
        }

        /// <summary>
        /// 以反引号包裹MySQL标识符
        /// </summary>
        private static string QuoteMySqlName(string value)
        {
            // Doubles inner backticks and wraps the name, e.g. my`db becomes `my``db`; null is
            // treated as an empty name.
            return "`" + (value ?? string.Empty).Replace("`", "``") + "`";
        }

        /// <summary>
        /// 隐藏命令行中的密码，用于日志
        /// </summary>
        private string MaskPassword(string arguments)
        {
            // Only matches the password when it is directly preceded by -p and followed by a
            // space, which is how the argument strings below are built (the -P port option
            // follows).
            return arguments.Replace("-p" + pwd + " ", "-p****** ");
        }
        #endregion

        #region 数据库存在判断
        /// <summary>
        /// 获得所有的数据库名称,除去master数据库,用于判断是否存在指定的数据库
        /// </summary>
        /// <returns>数据库集合</returns>
        public ArrayList GetAllDataBase()
        {
            // Returns null rather than an empty list when the query fails, so callers such as
            // RestoreDB can tell "no databases" from "could not ask".
            ArrayList arr = new ArrayList();

            //mssql2000 取sysdatabase 考虑分区
            SqlConnection con = getcon();
            DataTable dt = new DataTable();
            // Lists databases from master's sysdatabases, excluding master itself and sorted by
            // name; Fill opens and closes the closed connection on its own.
            SqlDataAdapter da = new SqlDataAdapter("select [name] from  sysdatabases where name not in('master') order by [name] ", con);

            lock (da)
            {
                try
                {
                    da.Fill(dt);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog("获取所有MSSQL数据库是否存在失败", ex);
                    return null;
                }

                finally
                {
                    con.Close();
                }
            }


            foreach (DataRow row in dt.Rows)
            {
                // Items are the boxed name strings, so ArrayList.Contains in RestoreDB compares
                // them with case-sensitive string equality: "PEMS" does not match "pems".
                arr.Add(row["name"]);
            }

            return arr;
        }


        /// <summary>
        /// 获取mysql数据库列表
        /// </summary>
        /// <returns></returns>
        public ArrayList GetMySqlAllDataBase()
        {
            ArrayList arr = new ArrayList();

            MySqlConnection con = getmysqlcon();
            DataTable dt = new DataTable();
            // The result of "show databases" has one column named Database, read below; unlike the
            // SQL Server query, system schemas are not filtered out.
            MySqlDataAdapter da = new MySqlDataAdapter("show databases", con);

            lock (da)
            {
                try
                {
                    da.Fill(dt);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog("获取所有MYSQL数据库是否存在失败", ex);
                    return null;
                }

                finally
                {
                    con.Close();
                }
            }


            foreach (DataRow row in dt.Rows)
            {
                arr.Add(row["Database"]);
            }

            return arr;
        }
        #endregion

        #region 创建数据库

        /// <summary>
        /// 创建数据库
        /// </summary>
        /// <param name="DBName">数据库名称</param>
        public bool CreateDB(string DBName)
        {
            try
            {
                // The name appears twice, escaped as a literal for the existence check and as a
                // bracketed identifier for CREATE; if the database already exists nothing happens
                // and the method still returns true.
                string sql = string.Format("use master;if not exists(select * from sysdatabases where name='{1}') Create Database [{0}]",
                    EscapeSqlName(DBName), EscapeSqlLiteral(DBName));
                // ExecuteNonQuery rethrows after logging, which is what lets the catch below turn
                // a failure into false.
                ExecuteNonQuery(sql);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("创建数据库" + DBName + "失败", ex);

                return false;
            }
        }


        public bool CreateDB(string DBName, string databasePath)
        {
            try
            {
                // For databasePath D:\Data and DBName pems this creates data file D:\Data\pems.mdf
                // with logical name pems and log file D:\Data\pems_log.ldf with logical name
                // pems_log. The IF governs only the CREATE, so the ALTER to SIMPLE recovery runs
                // even when the database already existed.
                string sql = string.Format("use master;" +
                    "if not exists(select * from sysdatabases where name='{5}') CREATE DATABASE [{0}] ON (NAME=[{1}], FILENAME='{2}') LOG ON (NAME=[{3}], FILENAME='{4}')\r\n" +
                    "                ALTER DATABASE [{0}] SET RECOVERY SIMPLE"
                    , EscapeSqlName(DBName), EscapeSqlName(DBName), EscapeSqlLiteral(string.Format("{0}.mdf", Path.Combine(databasePath, DBName))), EscapeSqlName(string.Format("{0}_log", DBName)), EscapeSqlLiteral(string.Format("{0}_log.ldf", Path.Combine(databasePath, DBName))), EscapeSqlLiteral(DBName));

                ExecuteNonQuery(sql);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("创建数据库" + DBName + "失败", ex);

                return false;
            }

        }
        #endregion

        #region  删除数据库

        /// <summary>
        /// 删除数据库
        /// </summary>
        /// <param name="DBName">数据库名称</param>
        public bool DropDB(string DBName)
        {
            try
            {
                // Creates a KillConn procedure in master if absent; it walks sysprocesses for the
                // target database id and KILLs each session so DROP DATABASE is not blocked by
                // open connections. The procedure stays in master for later calls. The drop is
                // skipped when the database does not exist.
                string sql = string.Format(@"
                    use master;
                    if not exists (select * from sysobjects where id = object_id('KillConn') and type='P') EXEC('
	                    CREATE PROCEDURE KillConn
		                    @dbname sysname
	                    AS
	                    BEGIN
		
		                    declare @sql nvarchar(500)
		                    declare @spid int
		                    set @sql=''declare getspid cursor for 
		                    select spid from sysprocesses where dbid=db_id(''''+@dbname+'''')''
		                    exec (@sql)
		                    open getspid
		                    fetch next from getspid into @spid
		                    while @@fetch_status<>-1
		                    begin
		                    exec(''kill ''+cast(@spid as varchar(10)))
		                    fetch next from getspid into @spid
		                    end
		                    close getspid
		                    deallocate getspid

	                    END')
                    EXEC KillConn @dbname = '{1}';
                    if exists(select * from sysdatabases where name='{1}') Drop Database [{0}];
                ", EscapeSqlName(DBName), EscapeSqlLiteral(DBName));

                ExecuteNonQuery(sql);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("删除数据库" + DBName + "失败", ex);

                return false;
            }
        }
        #endregion

        #region 备份还原

        /// <summary>
        /// 备份数据库
        /// </summary>
        /// <param name="dbName">数据库名称</param>
        /// <param name="backupFolder">备份地址，包含文件个</param>
        /// <returns>成功、失败</returns>
        public bool BackupDB(string dbName, string backupFolder)
        {
            try
            {
                // backupFolder is the full backup file path, resolved on the SQL Server machine;
                // WITH FORMAT overwrites any existing media at that path instead of appending.
                string sql = string.Format("BACKUP DATABASE [{0}] TO DISK = '{1}' WITH FORMAT", EscapeSqlName(dbName), EscapeSqlLiteral(backupFolder));

                ExecuteNonQuery(sql);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("备份数据库" + dbName + "失败", ex);
                return false;
            }

        }

        /// <summary>
        /// 还原数据库
        /// </summary>
        /// <param name="dbName">数据库名称</param>
        /// <param name="dbFile">备份文件地址</param>
        /// <returns>成功、失败</returns>
        public bool RestoreDB(string dbName, string dbFile)
        {
            try
            {
                // GetLogicalFileName fills these from the backup so the MOVE clauses can name the
                // files stored in it.
                string logicalDataName = string.Empty;
                string logicalLogName = string.Empty;
                string physicalFile = string.Empty;
                GetLogicalFileName(dbFile, ref logicalDataName, ref logicalLogName);
                // The target folder must be read before DropDB: an existing database lends the
                // folder of its file, otherwise a throwaway database reveals the server's default
                // folder.
                ArrayList dataBases = GetAllDataBase();
                if (dataBases != null && dataBases.Contains(dbName))
                    GetPhysicalFile(dbName, ref physicalFile);
                else
                    GetPhysicalFile(ref physicalFile);
                // DropDB reports failure as false rather than throwing, so a failed drop does not
                // stop the restore attempt.
                DropDB(dbName);
                // For dbName pems and physicalFile D:\Data, the data file is moved to
                // D:\Data\pems.mdf and the log to D:\Data\pems_log.ldf, whatever names the backup
                // used.
                string sql = string.Format("restore database [{0}] from disk = '{1}' with move '{2}' to '{4}\\{5}.mdf' ,move '{3}' to '{4}\\{5}_log.ldf'", EscapeSqlName(dbName), EscapeSqlLiteral(dbFile), EscapeSqlLiteral(logicalDataName), EscapeSqlLiteral(logicalLogName), EscapeSqlLiteral(physicalFile), EscapeSqlLiteral(dbName));
                ExecuteNonQuery(sql);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("还原数据库" + dbName + "失败", ex);
                return false;
            }
        }
        /// <summary>
        /// 获取逻辑文件名规则
        /// </summary>
        /// <param name="dbFile">备份文件</param>
        /// <param name="logicalDataName">db逻辑文件名</param>
        /// <param name="logicalLogName">log逻辑文件名</param>
        private void GetLogicalFileName(string dbFile, ref string logicalDataName, ref string logicalLogName)
        {
            // RESTORE FILELISTONLY returns one row per file; Type D is data and L is log. If
            // several files share a type the last one read wins, other types are ignored, and a
            // missing type leaves its name empty.
            using (SqlConnection conn = getcon())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(string.Format("restore filelistonly from disk='{0}'", EscapeSqlLiteral(dbFile)), conn);
                SqlDataReader sdr = cmd.ExecuteReader();
                while (sdr.Read())
                {
                    switch ((sdr["Type"].ToString()))
                    {
                        case "D":
                            logicalDataName = sdr["LogicalName"].ToString();
                            break;
                        case "L":
                            logicalLogName = sdr["LogicalName"].ToString();
                            break;
                    }
                }
                sdr.Close();
                conn.Close();
            }
        }
        /// <summary>
        /// 根据数据库名或者模板DB将物理文件名路径进行返回
        /// </summary>
        /// <param name="dbName"></param>
        /// <param name="physicalFile"></param>
        private void GetPhysicalFile(string dbName, ref string physicalFile)
        {
            // An existing database's folder is reused so the restored files land beside the ones
            // being replaced.
            physicalFile = GetDBFileName(dbName);
        }

        private void GetPhysicalFile(ref string physicalFile)
        {
            // A GUID string such as one with hyphens is a valid bracketed name and unlikely to
            // clash. The throwaway database is created with server defaults, its folder is read,
            // and then it is dropped.
            Guid dbGuid = System.Guid.NewGuid();
            string tempDBName = dbGuid.ToString();
            CreateDB(tempDBName);
            physicalFile = GetDBFileName(tempDBName);
            DropDB(tempDBName);
        }

        private string GetDBFileName(string dbName)
        {
            string physicalPath = string.Empty;
            // sp_helpfile lists the files of the current database, so the USE in the same batch
            // selects whose files are listed; only the first row's filename is read.
            string sql = string.Format("use [{0}];exec sp_helpfile;", EscapeSqlName(dbName));
            using (SqlConnection conn = getcon())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(sql, conn);
                SqlDataReader sdr = cmd.ExecuteReader();
                while (sdr.Read())
                {
                    physicalPath = sdr["filename"].ToString();
                    break;
                }
                sdr.Close();
                conn.Close();
            }
            // Cuts at the last backslash: D:\Data\pems.mdf gives D:\Data. With no row the path
            // stays empty, LastIndexOf gives -1 and Substring throws, which the catch in RestoreDB
            // reports as false.
            return physicalPath.Substring(0, physicalPath.LastIndexOf("\\"));
        }


        #endregion

        #region  执行SQL

        /// <summary>
        /// 执行SQL
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <returns>第一行的第一列</returns>
        private string ExecuteScalar(string sql)
        {
            // 300-second timeout. Execution errors are logged and give null, and a SQL NULL comes
            // back as DBNull, whose text is empty. Open sits outside the try, so connection
            // failures propagate to the caller.
            SqlConnection com = getcon();

            SqlCommand command = new SqlCommand(sql, com);
            command.CommandTimeout = 300;
            command.CommandType = CommandType.Text;
            com.Open();
            try
            {
                object obj = command.ExecuteScalar();
                if (obj != null)
                    return obj.ToString();
                else
                    return null;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("执行sql失败,sql:" + sql, ex);
                return null;
            }
            finally
            {
                com.Close();
            }
        }

        /// <summary>
        /// 执行SQL
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <returns>影响的行数，失败时抛出异常</returns>
        private int ExecuteNonQuery(string sql)
        {
            SqlConnection com = getcon();

            SqlCommand command = new SqlCommand(sql, com);
            // A timeout of 0 lets the command wait without limit, which long CREATE, BACKUP,
            // RESTORE and DROP batches can need.
            command.CommandTimeout = 0;
            command.CommandType = CommandType.Text;
            com.Open();
            int result = -1;
            try
            {
                result = command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("执行sql失败,sql:" + sql, ex);
                // Rethrows after logging the SQL text so each caller's catch can log the database
                // name and return false.
                throw;
            }
            finally
            {
                com.Close();
            }
            return result;
        }
        /// <summary>
        /// 执行SQL
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <returns>第一行的第一列</returns>
        private string ExecuteScalarMySql(string sql)
        {
            // MySQL form of ExecuteScalar with the same null-on-error rule; GetMysqlPath depends
            // on it.
            MySqlConnection com = getmysqlcon();

            MySqlCommand command = new MySqlCommand(sql, com);
            command.CommandTimeout = 300;
            command.CommandType = CommandType.Text;
            com.Open();
            try
            {
                object obj = command.ExecuteScalar();
                if (obj != null)
                    return obj.ToString();
                else
                    return null;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("执行sql失败,sql:" + sql, ex);
                return null;
            }
            finally
            {
                com.Close();
            }
        }


        #endregion

        #region MYSQL 数据库


        /// <summary>
        /// 获取MYSQL的安装地址
        /// </summary>
        /// <returns>MYSQL的安装地址</returns>
        public string GetMysqlPath()
        {
            // @@basedir gives the server's install folder. If mysqld.exe is not directly in it,
            // bin is appended, e.g. C:\MySQL becomes C:\MySQL\bin. The folder is listed on the
            // local disk, so this only works when the server runs on this machine; a null result
            // makes DirectoryInfo throw.
            string basePath = string.Empty;
            string sql = "select @@basedir as basePath from dual ";

            basePath = ExecuteScalarMySql(sql);

            bool hasMysqlexe = false;

            DirectoryInfo mysql = new DirectoryInfo(basePath);

            foreach (FileInfo file in mysql.GetFiles("*.exe"))
            {
                Console.WriteLine(file.FullName);
                if (file.Name.Equals("mysqld.exe"))
                {
                    hasMysqlexe = true;
                }
            }

            if (hasMysqlexe == false)
            {
                //存在bin目录
                basePath = Path.Combine(basePath, "bin");
            }

            return basePath;

        }
        /// <summary>
        /// 创建数据库
        /// </summary>
        public void CreateDBMySql(string dbName)
        {
            MySqlConnection con = getmysqlcon();
            try
            {
                // Drops any existing database of that name first, so the result is always empty
                // and earlier data is lost. Failures are only logged, and with no return value the
                // caller cannot tell.
                MySqlCommand command = new MySqlCommand(string.Format(" drop database if exists {0};create database if not exists {0};", QuoteMySqlName(dbName)), con);
                command.CommandTimeout = 300;
                command.CommandType = CommandType.Text;
                con.Open();
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("创建数据库" + dbName + "失败", ex);
            }
            finally
            {
                con.Close();
            }
        }

        /// <summary>
        /// 删除数据库
        /// </summary>
        /// <param name="dbName">数据库名称</param>
        public bool DropDBMySql(string dbName)
        {
            MySqlConnection con = getmysqlcon();
            try
            {
                // On success the connection is closed here and again in finally.
                MySqlCommand command = new MySqlCommand(string.Format(" drop database if exists {0};", QuoteMySqlName(dbName)), con);
                command.CommandTimeout = 300;
                command.CommandType = CommandType.Text;
                con.Open();
                command.ExecuteNonQuery();
                con.Close();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("删除数据库" + dbName + "失败", ex);
                return false;
            }
            finally
            {
                con.Close();
            }
            return true;
        }

        /// <summary>
        /// 备份数据库
        /// </summary>
        /// <param name="dbName">数据库名称</param>
        /// <param name="backupFolder">备份地址，包含文件个</param>
        /// <returns>成功、失败</returns>
        public bool BackupDBMySql(string dbName, string backupFolder)
        {

            try
            {
                string mysqlPath = GetMysqlPath();
                // -R and -E add stored routines and events to the dump, and output is redirected
                // with > into the target file. The method returns true whenever RunCmd does not
                // throw; the tool's output is only logged.
                string arguments = string.Format("mysqldump -h{0} -u{1} -p{2} -P{3} -R -E {4} > \"{5}\"", ip, name, pwd, port, dbName, backupFolder);

                string result = ComHelper.RunCmd(mysqlPath, arguments);
                // The password is masked before the command line reaches the install log.
                LogHelper.InstallLog("【备份数据库】", result + "\t" + mysqlPath + "\t" + MaskPassword(arguments));
            }

            catch (Exception ex)
            {
                LogHelper.WriteLog("备份数据库" + dbName + "失败", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 还原数据库
        /// </summary>
        /// <param name="dbName">数据库名称</param>
        /// <param name="dbFile">备份文件地址</param>
        /// <returns>成功、失败</returns>
        public bool RestoreDBMySql(string dbName, string dbFile)
        {
            try
            {
                string mysqlPath = GetMysqlPath();
                // Feeds the dump file to the mysql client with <, using the utf8 client character
                // set; the named database must already exist for the client to select it.
                string arguments = string.Format("mysql -h{0} -u{1} -p{2} -P{3} --default-character-set=utf8 {4} < \"{5}\"", ip, name, pwd, port, dbName, dbFile);

                string result = ComHelper.RunCmd(mysqlPath, arguments);
                LogHelper.InstallLog("【还原数据库】", result + "\t" + mysqlPath + "\t" + MaskPassword(arguments));
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("还原数据库" + dbName + "失败", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 执行sql语句
        /// </summary>
        /// <param name="sql">sql</param>
        /// <returns></returns>
        public bool ExecutMySql(string sql)
        {
            try
            {
                string mysqlPath = GetMysqlPath();
                // The statements are placed inside double quotes after -e. As with backup, true
                // only means the process call did not throw, not that the statements succeeded.
                string arguments = string.Format("mysql -h{0} -u{1} -p{2} -P{3} -e\"{4}\"", ip, name, pwd, port, sql);

                string result = ComHelper.RunCmd(mysqlPath, arguments);
                LogHelper.InstallLog("【执行mysql命令】", result + "\t" + mysqlPath + "\t" + MaskPassword(arguments));
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("执行mysql命令失败", ex);
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        public void CloseCon()
        {
            // Only opens and closes a newly built connection to master, so its effect is a
            // connectivity check that throws when the server cannot be reached.
            SqlConnection k = getcon();
            k.Open();
            k.Close();
        }


        /// <summary>
        /// 获取数据库版本号
        /// </summary>
        /// <param name="database">数据库名称</param>
        /// <returns>版本号</returns>
        public string GetVersionSqlServer(string database)
        {
            SqlConnection com = getcon(database);

            // Reads StringParam of row ID=1 in the application's SysCfg table. There are three
            // outcomes: the value as text, an empty string when no row exists, and null when the
            // query fails. Open is outside the try, so connection failures throw.
            SqlCommand command = new SqlCommand("select StringParam from SysCfg where ID=1 ", com);
            command.CommandTimeout = 300;
            command.CommandType = CommandType.Text;
            com.Open();
            try
            {
                object obj = command.ExecuteScalar();
                if (obj != null)
                    return obj.ToString();
                else
                    return string.Empty;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("执行sql失败,sql:select StringParam from SysCfg where ID=1" , ex);
                return null;
            }
            finally
            {
                com.Close();
            }
            
        }

        /// <summary>
        /// 获取数据库版本号
        /// </summary>
        /// <param name="database">数据库名称</param>
        /// <returns>版本号</returns>
        public string GetVersionMySql(string database)
        {
            // MySQL counterpart with the same three outcomes: value, empty string for no row, null
            // for a failed query.
            MySqlConnection com = getmysqlcon(database);

            MySqlCommand command = new MySqlCommand("select StringParam from SysCfg where ID=1; ", com);
            command.CommandTimeout = 300;
            command.CommandType = CommandType.Text;
            com.Open();
            try
            {
                object obj = command.ExecuteScalar();
                if (obj != null)
                    return obj.ToString();
                else
                    return string.Empty;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("执行sql失败,sql:select StringParam from SysCfg where ID=1", ex);
                return null;
            }
            finally
            {
                com.Close();
            }

        }

    }
}
