/*
 * Integration tests for DBHelper's SQL Server methods and for PiDbSQLServer's query, backup and
 * server-side file helpers. The constructor creates a randomly named database with a Meter table
 * of three rows. Dispose clears pooled connections and then drops that database. Local maps the
 * Windows paths the server sees to local files, so tests can check that data, log and backup files
 * really appear.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Xunit;

namespace PEMSCommon.Tests
{
    /// <summary>
    /// Against the SQL Server stand-in that the test command starts; its port, sa password and
    /// folder come in PEMS_SQLSERVER_*.
    /// </summary>
    public class SqlServerTests : IDisposable
    {
        /// <summary>
        /// SqlClient writes host and port as host,port, with a comma rather than a colon.
        /// </summary>
        private static readonly string Server = "127.0.0.1," + Environment.GetEnvironmentVariable("PEMS_SQLSERVER_PORT");
        private static readonly string Pwd = Environment.GetEnvironmentVariable("PEMS_SQLSERVER_PWD");
        private static readonly string Folder = Environment.GetEnvironmentVariable("PEMS_SQLSERVER_DIR");

        private readonly DBHelper db = new DBHelper(Server, "sa", Pwd);
        /// <summary>
        /// Pems plus 10 hex digits gives each test its own database.
        /// </summary>
        private readonly string name = "Pems" + Guid.NewGuid().ToString("N").Substring(0, 10);
        private readonly PiDbSQLServer pi;

        /// <summary>
        /// Meter maps meter_name to Name through the attribute and the other two columns by
        /// property name. The constructor sets Note to unset, so a test can tell whether a NULL
        /// column was written.
        /// </summary>
        public class Meter
        {
            public Meter() { Note = "unset"; }
            [Db(Name = "meter_name")] public string Name { get; set; }
            [Db] public int Reading { get; set; }
            [Db] public string Note { get; set; }
            public int NotMapped { get; set; }
        }

        public SqlServerTests()
        {
            Assert.True(db.CreateDB(name));
            pi = new PiDbSQLServer(string.Format("Server={0};Database={1};User ID=sa;Password={2}", Server, name, Pwd));
            // A batch that returns no rows still gives a non-null result, while a failed one gives
            // null. m2 has a NULL note and m3 a NULL reading for the conversion tests.
            Assert.NotNull(pi.Query(typeof(string), "create table Meter (meter_name text, reading integer, note text);" +
                "insert into Meter values ('m1', 10, 'first'), ('m2', 20, null), ('m3', null, 'third')"));
        }

        public void Dispose()
        {
            // Clearing the pools first means no pooled connection is still open on the test
            // database when DropDB runs.
            SqlConnection.ClearAllPools();
            db.DropDB(name);
        }

        private static string Local(string windowsPath)
        {
            // Drops the colon and turns backslashes into slashes, so C:\data\x.mdf becomes
            // Folder/C/data/x.mdf.
            return Path.Combine(Folder, windowsPath.Replace(":", "").Replace('\\', '/'));
        }

        [Fact]
        public void ConnectionIsCheckedWithThePassword()
        {
            // The master connection string has a fixed shape, with database=master.
            Assert.Equal(string.Format("Server={0};database=master;uid=sa;pwd={1}", Server, Pwd), db.GetSqlConstr());
            Assert.True(db.ConnectionText());
            Assert.False(new DBHelper(Server, "sa", "wrong").ConnectionText());
            db.CloseCon();
            // CloseCon returns quietly with a good password, but lets the SqlException through
            // with a wrong one.
            Assert.Throws<SqlException>(() => new DBHelper(Server, "sa", "wrong").CloseCon());
        }

        [Fact]
        public void DatabasesAreCreatedListedAndDropped()
        {
            // The constructor already made this database, yet creating it again still gives true.
            Assert.True(db.CreateDB(name));
            var all = db.GetAllDataBase().Cast<string>().ToList();
            Assert.Single(all, n => n == name);
            // master is left out of the list, and the list is sorted in ordinal order.
            Assert.DoesNotContain("master", all);
            Assert.Equal(all.OrderBy(n => n, StringComparer.Ordinal), all);
            // Without a folder argument, the data file goes to C:\data.
            Assert.True(File.Exists(Local(@"C:\data\" + name + ".mdf")));

            string other = name + "F";
            // The two-argument form puts both the .mdf file and the _log.ldf file in the given
            // folder.
            Assert.True(db.CreateDB(other, @"C:\pems\" + name));
            Assert.True(File.Exists(Local(@"C:\pems\" + name + @"\" + other + ".mdf")));
            Assert.True(File.Exists(Local(@"C:\pems\" + name + @"\" + other + "_log.ldf")));
            Assert.True(db.DropDB(other));
            Assert.DoesNotContain(other, db.GetAllDataBase().Cast<string>());
            // Dropping the database removes its data file too.
            Assert.False(File.Exists(Local(@"C:\pems\" + name + @"\" + other + ".mdf")));
        }

        [Fact]
        public void VersionIsReadFromSysCfg()
        {
            // A database without a SysCfg table gives a null version.
            Assert.Null(db.GetVersionSqlServer(name));
            pi.Query(typeof(string), "create table SysCfg (ID int, StringParam text); insert into SysCfg values (1, '3.1.0')");
            Assert.Equal("3.1.0", db.GetVersionSqlServer(name));
        }

        [Fact]
        public void QueryFillsObjectsByColumnName()
        {
            var rows = pi.Query(typeof(Meter), "select meter_name, reading, note from Meter order by meter_name").Cast<Meter>().ToList();
            Assert.Equal(new[] { "m1", "m2", "m3" }, rows.Select(r => r.Name));
            // m3's NULL reading leaves the int at 0.
            Assert.Equal(new[] { 10, 20, 0 }, rows.Select(r => r.Reading));
            // m2's NULL note is not written, so the constructor's value stays.
            Assert.Equal(new[] { "first", "unset", "third" }, rows.Select(r => r.Note));
        }

        [Fact]
        public void QueryConvertsToPlainValuesAndTuples()
        {
            // As plain strings, a NULL becomes an empty string.
            Assert.Equal(new object[] { "first", "", "third" }, pi.Query(typeof(string), "select note from Meter order by meter_name"));
            Assert.Equal(new object[] { 10, 20 }, pi.Query(typeof(int), "select reading from Meter where reading is not null order by reading"));
            // A NULL in a column read as int makes the whole query return null, while int? keeps
            // the NULL as a null item.
            Assert.Null(pi.Query(typeof(int), "select reading from Meter"));
            Assert.Equal(new object[] { 10, 20, null }, pi.Query(typeof(int?), "select reading from Meter order by meter_name"));
            // A Tuple type is filled from the columns in order.
            var tuple = (Tuple<string, int>)pi.Query(typeof(Tuple<string, int>), "select meter_name, reading from Meter where meter_name = 'm2'").Single();
            Assert.Equal(Tuple.Create("m2", 20), tuple);
            // An SQL error gives null rather than an exception.
            Assert.Null(pi.Query(typeof(string), "select nothing from NoSuchTable"));
        }

        [Fact]
        public void QueryReadsBigintAndFloatValues()
        {
            pi.Query(typeof(string), "create table Big (b bigint, f float); insert into Big values (5000000000, 0.5), (null, 1.25)");
            // 5000000000 is beyond the int range and comes back as a long.
            Assert.Equal(new object[] { 5000000000L }, pi.Query(typeof(long), "select b from Big where b is not null"));
            // Ordering by f puts the 0.5 row first and then the 1.25 row, whose NULL b long? keeps
            // as null.
            Assert.Equal(new object[] { 5000000000L, null }, pi.Query(typeof(long?), "select b from Big order by f"));
            Assert.Equal(new object[] { 0.5, 1.25 }, pi.Query(typeof(double), "select f from Big order by f"));
        }

        [Fact]
        public void QueryBindsParametersAndUsesTheSetValueHandler()
        {
            var found = pi.Query(typeof(string), "select meter_name from Meter where reading > @min and note = @note",
                listParam: new List<DbParameter> { new SqlParameter("@min", 5), new SqlParameter("@note", "first") });
            Assert.Equal(new object[] { "m1" }, found);
            Assert.Equal(new object[] { "m1" }, pi.Query(typeof(string), "select meter_name from Meter where reading < @limit",
                listParam: new List<DbParameter> { new SqlParameter("@limit", 15.5) }));

            var set = new List<string>();
            // The handler registered for Meter replaces the direct property set and receives the
            // target, the property name and the value.
            PiDbSQLServer.InitDelegate_DbSetValue(typeof(Meter), (target, property, value) => set.Add(property + "=" + value));
            try
            {
                pi.Query(typeof(Meter), "select meter_name, reading from Meter where meter_name = 'm1'");
                // Only the selected columns produce calls, in column order.
                Assert.Equal(new[] { "Name=m1", "Reading=10" }, set);
            }
            finally
            {
                // The handler is kept per type for the whole process, so finally sets it back to
                // null to keep other tests unaffected.
                PiDbSQLServer.InitDelegate_DbSetValue(typeof(Meter), null);
            }
        }

        [Fact]
        public void QueryCallsAProcedureByName()
        {
            // true marks the text as a procedure name, and an unknown procedure gives null.
            Assert.Null(pi.Query(typeof(string), "NoSuchProcedure", true));
            // Dropping a database that does not exist still gives true.
            Assert.True(db.DropDB(name + "X"));
            // KillConn exists on the server, and calling it with @dbname gives an empty result
            // rather than null.
            Assert.Empty(pi.Query(typeof(string), "KillConn", true, new List<DbParameter> { new SqlParameter("@dbname", "x") }));
        }

        [Fact]
        public void DataSetAndColumnNamesComeFromTheResults()
        {
            // Each statement in the batch gives its own table.
            var set = pi.QueryToDataSet("select meter_name, reading from Meter; select count(*) as total from Meter");
            Assert.Equal(2, set.Tables.Count);
            Assert.Equal(3, set.Tables[0].Rows.Count);
            Assert.Equal(3, Convert.ToInt32(set.Tables[1].Rows[0]["total"]));

            var columns = pi.QueryColumnNames("select Meter_Name, READING from Meter");
            // Keys are the column names in lower case, mapped to their positions.
            Assert.Equal(0, columns["meter_name"]);
            Assert.Equal(1, columns["reading"]);
            // A failing query gives null.
            Assert.Null(pi.QueryColumnNames("select x from NoSuchTable"));
        }

        [Fact]
        public void CreateDbMakesBothFiles()
        {
            string other = name + "C";
            try
            {
                Assert.True(pi.CreateDb(other, @"C:\pems\" + other + ".mdf", @"C:\pems\" + other + "_log.ldf"));
                Assert.True(File.Exists(Local(@"C:\pems\" + other + ".mdf")));
                Assert.True(File.Exists(Local(@"C:\pems\" + other + "_log.ldf")));
                // Creating the same database a second time gives false, and a log file name
                // without _log is accepted.
                Assert.False(pi.CreateDb(other, @"C:\pems\" + other + ".mdf", @"C:\pems\" + other + "_log.ldf"));
                Assert.True(pi.CreateDb(other + "S", @"C:\pems\" + other + "S.mdf", @"C:\pems\" + other + "S.ldf"));
            }
            finally
            {
                db.DropDB(other);
                db.DropDB(other + "S");
            }
        }
    
        [Fact]
        public void BackupIsRestoredOverTheDatabase()
        {
            string bak = @"C:\backup\" + name + ".bak";
            Assert.True(db.BackupDB(name, bak));
            Assert.True(File.Exists(Local(bak)));
            // Backing up a database that does not exist gives false.
            Assert.False(db.BackupDB(name + "none", bak));
            pi.Query(typeof(string), "delete from Meter");
            // Restoring over the live database brings back the three deleted rows.
            Assert.True(db.RestoreDB(name, bak));
            Assert.Equal(new object[] { 3 }, pi.Query(typeof(int), "select count(*) from Meter"));
            Assert.Contains(name, db.GetAllDataBase().Cast<string>());

            string missing = @"C:\backup\" + name + "none.bak";
            Assert.False(db.RestoreDB(name, missing));
            // A restore from a missing file gives false, creates no file and leaves the data as it
            // was.
            Assert.False(File.Exists(Local(missing)));
            Assert.Equal(new object[] { 3 }, pi.Query(typeof(int), "select count(*) from Meter"));
        }

        [Fact]
        public void BackupIsRestoredAfterTheDatabaseIsDropped()
        {
            string bak = @"C:\backup\" + name + ".bak";
            Assert.True(db.BackupDB(name, bak));
            Assert.True(db.DropDB(name));
            // Restoring also works after the database has been dropped.
            Assert.True(db.RestoreDB(name, bak));
            // pi's connection string still names the database, so it reaches the restored copy.
            Assert.Equal(new object[] { "m1", "m2", "m3" }, pi.Query(typeof(string), "select meter_name from Meter order by meter_name"));
        }

        [Fact]
        public void DataFileStorePathIsTheDataFileFolder()
        {
            // Mono's Path.GetFullPath takes C:\data\x.mdf for a relative path and puts the current
            // folder before it; the folder part is then cut at the last backslash.
            string path = PiDbSQLServer.GetDataFileStorePath(string.Format("Server={0};Database={1};User ID=sa;Password={2}", Server, name, Pwd));
            Assert.Equal(Path.Combine(Environment.CurrentDirectory, @"C:\data"), path);
            // Without a Database entry and with a bad login, the path is an empty string.
            Assert.Equal("", PiDbSQLServer.GetDataFileStorePath(string.Format("Server={0};User ID=sa;Password=wrong", Server)));
        }

        [Fact]
        public void ServerFoldersAndDrivesAreListed()
        {
            string tree = @"C:\tree\" + name;
            Directory.CreateDirectory(Local(tree + @"\folder"));
            File.WriteAllText(Local(tree + @"\file.txt"), "x");
            // Lists both files and folders under a server path and flags each as one or the other.
            var entries = pi.Query_SubDirs(tree).OrderBy(e => e.subdirectory).ToList();
            Assert.Equal(new[] { "file.txt", "folder" }, entries.Select(e => e.subdirectory));
            Assert.True(entries[0].UI_IsFile && !entries[0].UI_IsDir);
            Assert.True(entries[1].UI_IsDir && !entries[1].UI_IsFile);

            // Query_Roots gives drives with a trailing backslash, while Query_RootsEx gives them
            // without it, marked as folders.
            Assert.Equal(new[] { @"C:\" }, pi.Query_Roots());
            var root = pi.Query_RootsEx().Single();
            Assert.True(root.subdirectory == "C:" && root.UI_IsDir);
            var free = pi.Query_FreeSpace().Single();
            // Each free-space entry pairs a drive letter, without its colon, with a positive
            // amount.
            Assert.Equal("C", free.Item1);
            Assert.True(free.Item2 > 0);
        }

        [Fact]
        public void CommandsRunWithXpCmdshellSwitchedOnOnlyForThem()
        {
            string dir = @"C:\tree\" + name + @"\made\deeper";
            // CreateDir also makes the missing parent folders.
            Assert.True(pi.CreateDir(dir));
            Assert.True(Directory.Exists(Local(dir)));
            // xp_cmdshell is off again after the call, so calling it directly fails and gives
            // null.
            Assert.Null(pi.Query(typeof(string), "EXEC xp_cmdshell 'echo on'"));

            Assert.Equal(new[] { "The command completed successfully." }, pi.DiskMapCreate("Z", @"\\server\share", "user", "pwd"));
            Assert.Contains(@"Z:\", pi.Query_Roots());
            Assert.Contains(pi.Query_RootsEx(), r => r.subdirectory == "Z:");
            // DiskMapDelete takes the letter with its colon and returns the command's output
            // lines.
            Assert.Equal(new[] { "Z: was deleted successfully." }, pi.DiskMapDelete("Z:"));
            Assert.DoesNotContain(@"Z:\", pi.Query_Roots());
            // Deleting the mapping a second time gives an error message rather than an exception.
            Assert.Contains("could not be found", pi.DiskMapDelete("Z:").First());
            // xp_cmdshell is also left off after the mapping commands.
            Assert.Null(pi.Query(typeof(string), "EXEC xp_cmdshell 'echo on'"));
        }
    }
}
