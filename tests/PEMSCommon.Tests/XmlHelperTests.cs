/*
 * Loads the install items and common database settings into the static InstallConfig, writes them
 * back, and edits appSettings values in .config files. The tests share InstallConfig, so each one
 * sets what it needs first.
 */
using System.Linq;
using Xunit;

namespace PEMSCommon.Tests
{
    public class XmlHelperTests
    {
        /// <summary>
        /// Items appear in SetupNo order 3, 1, 2 so that sorting shows. Type='web',
        /// Shortcut='desktop' and Checked='TRUE' use other letter case than the enum names. Item 2
        /// has no setup children, and the second config has no Key.
        /// </summary>
        private const string Items = @"<root>
  <item SetupNo='3' Name='Web' DetailName='Web site' DetailText='The site'>
    <setup Type='web' Name='Site' Version='2.1' Shortcut='desktop'>
      <config Type='WebApi' Name='Web.config' Key='api' />
      <config Type='CommonConfig' Name='Web.config' />
    </setup>
  </item>
  <item SetupNo='1' Name='Db' DetailName='Database' DetailText='Tables' Must='true' Checked='TRUE'>
    <setup Type='Database' Name='Basic' />
  </item>
  <item SetupNo='2' Name='Svc' DetailName='Service' DetailText='Runs' />
</root>";

        /// <summary>
        /// Every section uses different values, so each DBNameType can be checked against its own
        /// section; only EMSBasicDB has Extension.
        /// </summary>
        private const string Settings = @"<CommonSettings ProjectName='P1'>
  <EMSBasicDB DatabaseType='SqlServer' Server='s1' Port='1433' Database='basic' UserName='sa' Password='pw' ConnectionTimeout='15' CommandTimeout='30' Extension='x' />
  <EMSCubeDB DatabaseType='MySql' Server='s2' Port='3306' Database='cube' UserName='root' Password='pw2' ConnectionTimeout='5' CommandTimeout='60' />
  <EMSDropthingDB DatabaseType='MySql' Server='s3' Port='3307' Database='drop' UserName='u3' Password='p3' ConnectionTimeout='1' CommandTimeout='2' />
  <IOServerBasicDB DatabaseType='SqlServer' Server='s4' Port='1433' Database='io' UserName='u4' Password='p4' ConnectionTimeout='3' CommandTimeout='4' />
  <IOServerHistoryDB DatabaseType='MySql' Server='s5' Port='3308' Database='his' UserName='u5' Password='p5' ConnectionTimeout='5' CommandTimeout='6' />
  <IOServerStatisticDB DatabaseType='MySql' Server='s6' Port='3309' Database='stat' UserName='u6' Password='p6' ConnectionTimeout='7' CommandTimeout='8' />
</CommonSettings>";

        /// <summary>
        /// The Other key holds a value that no CType writes, to show which entries get replaced.
        /// </summary>
        private const string AppConfig = @"<configuration><appSettings>
  <add key='CommonConfig' value='old' /><add key='ServiceApi' value='old' /><add key='WebApi' value='old' /><add key='Other' value='keep' />
</appSettings></configuration>";

        [Fact]
        public void ItemsFileComesBackSortedBySetupNoWithItsEntries()
        {
            using (var dir = new TestDir())
            {
                // The result is only true or false; the parsed items land in
                // InstallConfig.ItemEntity.
                Assert.True(XmlHelper.GetItemEntityByType(dir.File("items.xml", Items)));

                var items = InstallConfig.ItemEntity;
                // Sorted by SetupNo: 3, 1, 2 from the file become 1, 2, 3.
                Assert.Equal(new[] { 1, 2, 3 }, items.Select(i => i.SetupNo));
                Assert.True(items[0].Must && items[0].Checked);
                Assert.Equal(IType.Database, items[0].SetupEntity.Single().Type);
                Assert.Empty(items[1].SetupEntity);
                var web = items[2].SetupEntity.Single();
                Assert.Equal(IType.Web, web.Type);
                Assert.Equal("2.1", web.EntityVersion);
                Assert.Equal(Shortcut.Desktop, web.Shortcut);
                Assert.Equal(CType.WebApi, web.ConfingEntity[0].Type);
                Assert.Equal("api", web.ConfingEntity[0].Key);
                // A config without a Key attribute reads as an empty string, not null.
                Assert.Equal("", web.ConfingEntity[1].Key);
            }
        }

        [Fact]
        public void ItemsFileWithAnUnknownTypeFails()
        {
            using (var dir = new TestDir())
                Assert.False(XmlHelper.GetItemEntityByType(dir.File("items.xml", Items.Replace("Type='web'", "Type='Printer'"))));
        }

        [Fact]
        public void CommonSettingsRoundTripThroughInstallConfig()
        {
            using (var dir = new TestDir())
            {
                string file = dir.File("CommonSettings.xml", Settings);
                Assert.True(XmlHelper.GetCommonConfig(file));
                // CubeDB is filled from the EMSCubeDB section: MySql, port 3306, command timeout
                // 60.
                var cube = InstallConfig.GetDB(DBNameType.CubeDB);
                Assert.Equal(DBType.MYSQL, cube.DB_Type);
                Assert.Equal("3306", cube.DB_PORT);
                Assert.Equal(60, cube.DB_CommandTimeout);
                // IOServerStatis comes from IOServerStatisticDB, whose server is s6.
                Assert.Equal("s6", InstallConfig.GetDB(DBNameType.IOServerStatis).DB_DataSource);

                InstallConfig.ProjectName = "P2";
                InstallConfig.GetDB(DBNameType.BasicDB).DB_PORT = "9999";
                // Saves the in-memory ProjectName and databases back to the same file.
                Assert.True(XmlHelper.UpdateCommonConfig(file));

                var conf = XmlConverHelper.XMLDeserializeByFile<CommonConfig>(file);
                Assert.Equal("P2", conf.ProjectName);
                Assert.Equal(DbType.SqlServer, conf.EMSBasicDB.DatabaseType);
                // The asserted port is still 1433, not the 9999 assigned to BasicDB above.
                // Extension 'x', which InstallConfig was never asked for, is also still there.
                Assert.Equal("1433", conf.EMSBasicDB.Port);
                Assert.Equal("x", conf.EMSBasicDB.Extension);
                Assert.Equal("cube", conf.EMSCubeDB.Database);
                Assert.Equal("u3", conf.EMSDropthingDB.UserName);
                Assert.Equal("p4", conf.IOServerBasicDB.Password);
                Assert.Equal(5, conf.IOServerHistoryDB.ConnectionTimeout);
                Assert.Equal("3309", conf.IOServerStatisticDB.Port);
            }
        }

        [Fact]
        public void CommonSettingsWithAMissingSectionFail()
        {
            using (var dir = new TestDir())
            {
                // Removes only the EMSCubeDB line. A missing section makes the load return false.
                string text = string.Join("\n", Settings.Split('\n').Where(l => !l.Contains("EMSCubeDB")));
                Assert.False(XmlHelper.GetCommonConfig(dir.File("CommonSettings.xml", text)));
            }
        }

        [Fact]
        public void UpdateConfigWritesTheValueOfEachType()
        {
            using (var dir = new TestDir())
            {
                string file = dir.File("app.config", AppConfig);
                // These statics must be set first, because each CType writes its own InstallConfig
                // value: CommonConfig gets CommonConfigFile, ServiceApi gets ServiceApiUrl, WebApi
                // gets WebApiUrl. The key is type.ToString().
                InstallConfig.CommonConfigFile = @"C:\PEMS\CommonSettings.xml";
                InstallConfig.ServiceApiUrl = "http://localhost:81/";
                InstallConfig.WebApiUrl = "http://localhost:82/";
                foreach (var type in new[] { CType.CommonConfig, CType.ServiceApi, CType.WebApi })
                    Assert.True(XmlHelper.UpdateConfig(file, new ConfingEntity { Type = type, Name = "app.config", Key = type.ToString() }));

                // Key lookup ignores case: "commonconfig" and "SERVICEAPI" find the stored keys.
                Assert.Equal(@"C:\PEMS\CommonSettings.xml", XmlHelper.GetConfig(file, "commonconfig"));
                Assert.Equal("http://localhost:81/", XmlHelper.GetConfig(file, "SERVICEAPI"));
                Assert.Equal("http://localhost:82/", XmlHelper.GetConfig(file, "WebApi"));
                Assert.Equal("keep", XmlHelper.GetConfig(file, "Other"));
                // An absent key reads as an empty string.
                Assert.Equal("", XmlHelper.GetConfig(file, "Missing"));
                // File without text does not create none.config, so updating a file that does not
                // exist returns false.
                Assert.False(XmlHelper.UpdateConfig(dir.File("none.config"), new ConfingEntity { Type = CType.WebApi, Key = "WebApi" }));
            }
        }

        [Fact]
        public void UpdateConfigCopiesAppSettingsFromTheSource()
        {
            using (var dir = new TestDir())
            {
                string src = dir.File("src.config", "<configuration><appSettings><add key='WebApi' value='new' /></appSettings></configuration>");
                string des = dir.File("des.config", AppConfig);
                // The two-path overload replaces the destination's appSettings with the source's,
                // so WebApi becomes "new" and Other is gone.
                Assert.True(XmlHelper.UpdateConfig(src, des));
                Assert.Equal("new", XmlHelper.GetConfig(des, "WebApi"));
                Assert.Equal("", XmlHelper.GetConfig(des, "Other"));
            }
        }
    }
}
