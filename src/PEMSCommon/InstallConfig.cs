/*
 * Process-wide static store for the project being installed: its names and files, two API
 * addresses, the list of install items, and one database configuration per DBNameType. The
 * databases sit in a private dictionary that is reached only through GetDB and SetDB.
 */
using System.Collections.Generic;

namespace PEMSCommon
{
    /// <summary>
    /// 安装配置：当前安装项目的信息、安装项和各数据库连接
    /// </summary>
    public static class InstallConfig
    {
        public static string ProjectName { get; set; }

        public static string ProjectSys { get; set; }

        public static string ProjectFile { get; set; }

        public static string CommonConfigFile { get; set; }

        public static string ServiceApiUrl { get; set; }

        public static string WebApiUrl { get; set; }

        public static List<ItemEntity> ItemEntity { get; set; } = new List<ItemEntity>();

        private static readonly Dictionary<DBNameType, DBEntity> _dbs = new Dictionary<DBNameType, DBEntity>();

        /// <summary>
        /// 获取数据库配置，未设置的返回 null
        /// </summary>
        public static DBEntity GetDB(DBNameType nameType)
        {
            DBEntity db;
            return _dbs.TryGetValue(nameType, out db) ? db : null;
        }

        /// <summary>
        /// 设置数据库配置，同一 DB_NameType 只保留一个
        /// </summary>
        public static void SetDB(DBEntity db)
        {
            // The indexer replaces any existing entry, so a second DBEntity with the same
            // DB_NameType overwrites the first instead of throwing.
            _dbs[db.DB_NameType] = db;
        }
    }
}
