/*
 * Moves installer settings between XML files and the static InstallConfig state.
 * GetItemEntityByType fills InstallConfig.ItemEntity from an item list file; GetCommonConfig
 * copies the six database entries of the common settings file into InstallConfig, and
 * UpdateCommonConfig writes InstallConfig's entries back, so those entries must be set before an
 * update. The UpdateConfig overloads and GetConfig read and rewrite appSettings add elements in
 * .config files. Public methods catch every exception, log it through LogHelper and report failure
 * as false or an empty string instead of throwing.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using PEMSCommon;

namespace PEMSCommon
{
    public class XmlHelper
    {
        /// <summary>
        /// 读取安装配置信息
        /// </summary>
        /// <param name="fileName">文件路径</param>
        /// <returns></returns>
        public static bool GetItemEntityByType(string fileName)
        {
            try
            {
                // Clearing first keeps repeated loads from duplicating items; if parsing fails
                // partway, the items added so far stay in the list unsorted while the method
                // returns false.
                InstallConfig.ItemEntity.Clear();
                var xDoc = new XmlDocument();
                xDoc.Load(fileName);
                // Only item elements directly under a root element named root are read; each
                // becomes one ItemEntity with its setup entries nested below.
                foreach (XmlNode node in xDoc.SelectNodes("/root/item"))
                {
                    // Must and Checked are optional and default to false; Convert.ToBoolean
                    // accepts "true" or "false" in any case, and other text throws, ending the
                    // load with false. SetupNo, Name, DetailName and DetailText are required: a
                    // missing one throws the same way.
                    var must = node.Attributes["Must"] != null && Convert.ToBoolean(node.Attributes["Must"].Value);
                    var isChecked=node.Attributes["Checked"] != null && Convert.ToBoolean(node.Attributes["Checked"].Value);
                    var itemEntity = new ItemEntity
                    {
                        SetupNo =Convert.ToInt32(node.Attributes["SetupNo"].Value),
                        Must = must,
                        Checked=isChecked,
                        Name = node.Attributes["Name"].Value,
                        DetailName = node.Attributes["DetailName"].Value,
                        DetailText = node.Attributes["DetailText"].Value
                    };

                    // Each child of an item becomes a SetupEntity; Name and Version default to
                    // empty, a missing Shortcut gives Shortcut.None, and Type is required and
                    // parsed case-insensitively, so "file" and "File" match the same member.
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        var name = childNode.Attributes["Name"] == null ? "" : childNode.Attributes["Name"].Value;
                        var version = childNode.Attributes["Version"] == null ? "" : childNode.Attributes["Version"].Value;
                        var shortcut = childNode.Attributes["Shortcut"] == null ? Shortcut.None : (Shortcut)Enum.Parse(typeof(Shortcut), childNode.Attributes["Shortcut"].Value, true);
                        var setupEntity = new SetupEntity
                        {
                            Type = (IType)Enum.Parse(typeof(IType), childNode.Attributes["Type"].Value, true),
                            Name = name,
                            EntityVersion = version,
                            Shortcut = shortcut,
                        };
                        // Grandchildren become configuration entries attached to the setup entry;
                        // Key defaults to empty, while Type and Name are required.
                        foreach (XmlNode cnode in childNode.ChildNodes)
                        {
                            var key = cnode.Attributes["Key"] == null ? "" : cnode.Attributes["Key"].Value;
                            setupEntity.ConfingEntity.Add(new ConfingEntity
                                {
                                    Type = (CType)Enum.Parse(typeof(CType), cnode.Attributes["Type"].Value, true),
                                    Name = cnode.Attributes["Name"].Value,
                                    Key = key
                                });
                        }
                        itemEntity.SetupEntity.Add(setupEntity);
                    }
                    InstallConfig.ItemEntity.Add(itemEntity);
                }
                // Sorting by SetupNo sets install order; OrderBy is stable, so items sharing a
                // SetupNo keep their order from the file.
                InstallConfig.ItemEntity = InstallConfig.ItemEntity.OrderBy(d => d.SetupNo).ToList();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("读取配置文件失败！", ex);
                return false;
            }
            return true;
        }

        #region 修改公共配置

        /// <summary>
        /// 修改公共配置
        /// </summary>
        /// <param name="fileName">公共配置文件</param>
        /// <returns></returns>
        public static bool UpdateCommonConfig(string fileName)
        {
            try
            {
                // Every property of CommonConfig is replaced below, so reading the file here only
                // requires it to exist and parse; content that CommonConfig doesn't map is not
                // kept when the file is rewritten.
                var conf = XmlConverHelper.XMLDeserializeByFile<CommonConfig>(fileName);
                conf.ProjectName = InstallConfig.ProjectName;
                // If GetDB returns null for any of the six names, the mapping throws and the
                // method returns false before the file is written.
                conf.EMSBasicDB = DBEntityToDatabaseConfig(InstallConfig.GetDB(DBNameType.BasicDB));
                conf.EMSCubeDB = DBEntityToDatabaseConfig(InstallConfig.GetDB(DBNameType.CubeDB));
                conf.EMSDropthingDB = DBEntityToDatabaseConfig(InstallConfig.GetDB(DBNameType.DropthingsDB));
                conf.IOServerBasicDB = DBEntityToDatabaseConfig(InstallConfig.GetDB(DBNameType.IOServerBasic));
                conf.IOServerHistoryDB = DBEntityToDatabaseConfig(InstallConfig.GetDB(DBNameType.IOServerHis));
                conf.IOServerStatisticDB = DBEntityToDatabaseConfig(InstallConfig.GetDB(DBNameType.IOServerStatis));
                // Overwrites the whole file (append is false) with the indented XML; Encoding.UTF8
                // writes a byte order mark at the start.
                using (var strw = new StreamWriter(fileName, false, Encoding.UTF8))
                    strw.Write(XmlConverHelper.Serialize<CommonConfig>(conf));
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("修改公共配置文件失败！", ex);
                return false;
            }
        }

        /// <summary>
        /// Any DB_Type other than SQLSERVER maps to MySql. SQL Server always gets port "1433"
        /// whatever DB_PORT holds; for example a MySQL entry with DB_PORT "3307" keeps "3307",
        /// while a SQL Server entry with "1500" is written as "1433".
        /// </summary>
        private static DatabaseConfig DBEntityToDatabaseConfig(DBEntity dbEntity)
        {
            return new DatabaseConfig()
            {
                DatabaseType = dbEntity.DB_Type == DBType.SQLSERVER ? DbType.SqlServer : DbType.MySql,
                Server = dbEntity.DB_DataSource,
                Port = dbEntity.DB_Type == DBType.SQLSERVER ? "1433" : dbEntity.DB_PORT,
                Database = dbEntity.DB_Name,
                UserName = dbEntity.DB_UserID,
                Password = dbEntity.DB_PWD,
                CommandTimeout = dbEntity.DB_CommandTimeout,
                ConnectionTimeout = dbEntity.DB_ConnectionTimeout,
                Extension = dbEntity.DB_Extension
            };
        }

        /// <summary>
        /// The reverse mapping: any type other than SqlServer becomes MYSQL, and Port is copied as
        /// stored, so a SQL Server entry read back carries the "1433" written by the update.
        /// </summary>
        private static DBEntity DatabaseConfigToDBEntity(DatabaseConfig dbConfig, DBNameType dbType)
        {
            return new DBEntity()
            {
                DB_NameType = dbType,
                DB_Type = dbConfig.DatabaseType == DbType.SqlServer ? DBType.SQLSERVER : DBType.MYSQL,
                DB_DataSource = dbConfig.Server,
                DB_PORT = dbConfig.Port,
                DB_Name = dbConfig.Database,
                DB_UserID = dbConfig.UserName,
                DB_PWD = dbConfig.Password,
                DB_CommandTimeout = dbConfig.CommandTimeout,
                DB_ConnectionTimeout = dbConfig.ConnectionTimeout,
                DB_Extension = dbConfig.Extension
            };
        }

        /// <summary>
        /// 读取公共配置文件
        /// </summary>
        /// <param name="fileName">公共配置文件</param>
        /// <returns></returns>
        public static bool GetCommonConfig(string fileName)
        {
            try
            {
                // A database element missing from the file leaves its property null, and the
                // mapping then throws; entries already passed to SetDB stay applied, so
                // InstallConfig can end up partly updated while the method returns false.
                var conf = XmlConverHelper.XMLDeserializeByFile<CommonConfig>(fileName);
                InstallConfig.SetDB(DatabaseConfigToDBEntity(conf.EMSBasicDB, DBNameType.BasicDB));
                InstallConfig.SetDB(DatabaseConfigToDBEntity(conf.EMSCubeDB, DBNameType.CubeDB));
                InstallConfig.SetDB(DatabaseConfigToDBEntity(conf.EMSDropthingDB, DBNameType.DropthingsDB));
                InstallConfig.SetDB(DatabaseConfigToDBEntity(conf.IOServerBasicDB, DBNameType.IOServerBasic));
                InstallConfig.SetDB(DatabaseConfigToDBEntity(conf.IOServerHistoryDB, DBNameType.IOServerHis));
                InstallConfig.SetDB(DatabaseConfigToDBEntity(conf.IOServerStatisticDB, DBNameType.IOServerStatis));
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("获取公共配置文件失败！", ex);
                return false;
            }
        }

        /// <summary>
        /// Looks for key in "name=value" pieces; only pieces with exactly one '=' count, matching
        /// is case-sensitive, the last match wins and no match gives "". For example, with
        /// {"Server=a", "Pwd=x=y"} and key "Pwd" the result is "" because that piece splits into
        /// three parts.
        /// </summary>
        private static string GetConValue(string[] splitArr, string key)
        {
            var res = "";
            foreach (var str in splitArr)
            {
                var equalSplitArr = str.Split(new char[] { '=' });
                if (equalSplitArr.Length == 2 && equalSplitArr[0] == key)
                    res = equalSplitArr[1];
            }
            return res;
        }

        #endregion

        #region 修改配置

        /// <summary>
        /// 修改配置
        /// </summary>
        /// 
        /// <param name="fileName">配置文件</param>
        /// <returns></returns>
        public static bool UpdateConfig(string fileName, ConfingEntity cEntity)
        {
            try
            {
                var xDoc = new XmlDocument();
                xDoc.Load(fileName);
                // Each known type sets the value of every add element whose key equals cEntity.Key
                // (case-sensitive) to one InstallConfig value; any other type changes nothing. An
                // add element with the key but no value attribute throws, so the method returns
                // false and the file is not saved.
                switch (cEntity.Type)
                {
                    case CType.CommonConfig:
                        foreach (XmlNode node in xDoc.SelectNodes("/configuration/appSettings/add"))
                        {
                            if (node.Attributes["key"] != null && cEntity.Key == node.Attributes["key"].Value)
                                node.Attributes["value"].Value = InstallConfig.CommonConfigFile;
                        }
                        break;
                    case CType.ServiceApi:
                        foreach (XmlNode node in xDoc.SelectNodes("/configuration/appSettings/add"))
                        {
                            if (node.Attributes["key"] != null && cEntity.Key == node.Attributes["key"].Value)
                                node.Attributes["value"].Value = InstallConfig.ServiceApiUrl;
                        }
                        break;
                    case CType.WebApi:
                        foreach (XmlNode node in xDoc.SelectNodes("/configuration/appSettings/add"))
                        {
                            if (node.Attributes["key"] != null && cEntity.Key == node.Attributes["key"].Value)
                                node.Attributes["value"].Value = InstallConfig.WebApiUrl;
                        }
                        break;
                }
                // The document is saved whether or not any key matched.
                xDoc.Save(fileName);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("修改" + fileName + "配置文件失败！", ex);
                return false;
            }
        }

        /// <summary>
        /// 用源配置文件的appSettings值替换目标配置文件
        /// </summary>
        /// 
        /// <param name="srcFileName">源配置文件</param>
        /// <param name="desFileName">目标配置文件</param>
        /// <returns></returns>
        public static bool UpdateConfig(string srcFileName, string desFileName)
        {
            try
            {
                var xDoc = new XmlDocument();
                xDoc.Load(srcFileName);
                var desDoc = new XmlDocument();
                desDoc.Load(desFileName);
                // Each keyed add element in the target takes the source's value for the same key;
                // a key missing from the source becomes an empty string, and keys only in the
                // source are not added. GetConfig reloads the source file for every key.
                foreach (XmlNode node in desDoc.SelectNodes("/configuration/appSettings/add"))
                {
                    if (node.Attributes["key"] != null)
                        node.Attributes["value"].Value = GetConfig(srcFileName, node.Attributes["key"].Value);
                }
                desDoc.Save(desFileName);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("修改" + desFileName + "配置文件失败！", ex);
                return false;
            }
        }

        public static string GetConfig(string fileName, string key)
        {
            try
            {
                var xDoc = new XmlDocument();
                xDoc.Load(fileName);
                foreach (XmlNode node in xDoc.SelectNodes("/configuration/appSettings/add"))
                {
                    // Keys match case-insensitively here, unlike UpdateConfig with an entity; the
                    // first match is returned, and a missing key or a read failure both give an
                    // empty string, so callers cannot tell them apart.
                    if (node.Attributes["key"] != null && string.Compare(key, node.Attributes["key"].Value, true) == 0)
                        return node.Attributes["value"].Value;
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("从配置文件{0}中获取配置项{1}的值失败！", fileName, key), ex);
                return string.Empty;
            }
        }

        #endregion
    }
}
