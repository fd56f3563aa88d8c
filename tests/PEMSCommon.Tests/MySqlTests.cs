/*
 * Integration tests for DBHelper's MySQL methods and ComHelper's command runners against a running
 * server. Each database test makes a randomly named schema and drops it in finally, so a failed
 * assertion leaves nothing behind. A wrong password shows up as false or null, not as an
 * exception.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;
using Xunit;

namespace PEMSCommon.Tests
{
    /// <summary>
    /// Against the MariaDB server that the test command starts; its address comes in PEMS_MYSQL_*.
    /// </summary>
    public class MySqlTests
    {
        private static readonly string Host = Environment.GetEnvironmentVariable("PEMS_MYSQL_HOST");
        private static readonly string Port = Environment.GetEnvironmentVariable("PEMS_MYSQL_PORT");
        private static readonly string User = Environment.GetEnvironmentVariable("PEMS_MYSQL_USER");
        private static readonly string Pwd = Environment.GetEnvironmentVariable("PEMS_MYSQL_PWD");

        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own DBHelper.
        /// </summary>
        private readonly DBHelper db = new DBHelper(Host, User, Pwd, Port);

        private static string NewName()
        {
            // The prefix plus 12 hex digits gives short names that do not clash between tests.
            return "pems_" + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        [Fact]
        public void ConnectionIsCheckedWithThePassword()
        {
            Assert.True(db.ConnectionMysqlText());
            // The same server and user with a wrong password must give false.
            Assert.False(new DBHelper(Host, User, "wrong", Port).ConnectionMysqlText());
        }

        [Fact]
        public void DatabaseIsCreatedListedAndDropped()
        {
            string name = NewName();
            db.CreateDBMySql(name);
            Assert.Contains(name, db.GetMySqlAllDataBase().ToArray());
            Assert.True(db.DropDBMySql(name));
            Assert.DoesNotContain(name, db.GetMySqlAllDataBase().ToArray());
            // With a wrong password the list is null rather than empty.
            Assert.Null(new DBHelper(Host, User, "wrong", Port).GetMySqlAllDataBase());
        }

        [Fact]
        public void VersionIsReadFromSysCfgAndSurvivesBackupAndRestore()
        {
            string name = NewName();
            db.CreateDBMySql(name);
            try
            {
                // A database without a SysCfg table gives a null version.
                Assert.Null(db.GetVersionMySql(name));
                // One SysCfg row with ID 1 and the text '2.5.0' is enough for GetVersionMySql to
                // return that string.
                Assert.True(db.ExecutMySql(string.Format("create table {0}.SysCfg (ID int, StringParam varchar(50)); insert into {0}.SysCfg values (1, '2.5.0')", name)));
                Assert.Equal("2.5.0", db.GetVersionMySql(name));

                using (var dir = new TestDir())
                {
                    string dump = dir.File("backup.sql");
                    Assert.True(db.BackupDBMySql(name, dump));
                    // The backup file names the table, showing that the schema was written out.
                    Assert.Contains("SysCfg", File.ReadAllText(dump));
                    db.DropDBMySql(name);
                    db.CreateDBMySql(name);
                    // Dropping and recreating leaves an empty database, so the version that
                    // returns after restore can only come from the backup file.
                    Assert.Null(db.GetVersionMySql(name));
                    Assert.True(db.RestoreDBMySql(name, dump));
                    Assert.Equal("2.5.0", db.GetVersionMySql(name));
                }
            }
            finally
            {
                db.DropDBMySql(name);
            }
        }

        [Fact]
        public void BackquotedNamesReachTheServer()
        {
            string name = NewName();
            db.CreateDBMySql(name);
            try
            {
                // order is a reserved word, so these statements work only if the backquotes reach
                // the server unchanged.
                Assert.True(db.ExecutMySql(string.Format("create table {0}.`order` (i int); insert into {0}.`order` values (7)", name)));
                using (var con = new MySqlConnection(string.Format("server={0};port={1};uid={2};pwd={3}", Host, Port, User, Pwd)))
                {
                    con.Open();
                    // A separate plain connection reads the row back, checking the write apart
                    // from DBHelper.
                    Assert.Equal(7, Convert.ToInt32(new MySqlCommand(string.Format("select i from {0}.`order`", name), con).ExecuteScalar()));
                }
            }
            finally
            {
                db.DropDBMySql(name);
            }
        }

        [Fact]
        public void MysqlPathHoldsTheClientPrograms()
        {
            // The returned folder must hold the mysqldump client program.
            Assert.True(File.Exists(Path.Combine(db.GetMysqlPath(), "mysqldump")));
        }

        [Fact]
        public void RunningServerIsFound()
        {
            Assert.True(ComHelper.IsExistMYSQL());
        }

        [Fact]
        public async Task CommandsRunThroughTheCommandInterpreter()
        {
            using (var dir = new TestDir())
            {
                Assert.Contains("pems says hello", ComHelper.RunCmd("echo pems says hello"));
                // The two-argument form runs in the given folder, so pwd prints that folder.
                Assert.Equal(dir.Path + "\n", ComHelper.RunCmd(dir.Path, "pwd"));
                Assert.Equal("-n1\n", ComHelper.RunCmdToExe("head", "-n1"));

                // Much error output, which nobody shows, must not fill its pipe and stop the command.
                const string noisy = "head -c 200000 /dev/zero 1>&2 && echo done";
                foreach (var job in new Func<string>[] { () => ComHelper.RunCmd(noisy), () => ComHelper.RunCmd(dir.Path, noisy),
                    () => ComHelper.RunCmdToExe("sh", "-c \"" + noisy + "\"") })
                {
                    var run = Task.Run(job);
                    // WhenAny with a 30-second delay turns a hang into a failed assertion instead
                    // of a stalled test run.
                    Assert.Same(run, await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(30))));
                    // Standard output holds only done, because the 200000 bytes went to the error
                    // stream.
                    Assert.Equal("done\n", await run);
                }
            }
        }
    }
}
