/*
 * Plain data classes for the install description. An ItemEntity groups SetupEntity contents, each
 * SetupEntity lists the ConfingEntity settings it changes, and DBEntity holds one database
 * connection. The lists start empty rather than null, so callers can add to them or loop over them
 * without a null check.
 */
using System.Collections.Generic;

namespace PEMSCommon
{
    /// <summary>
    /// 安装项
    /// </summary>
    public class ItemEntity
    {
        public int SetupNo { get; set; }

        public bool Must { get; set; }

        public bool Checked { get; set; }

        public string Name { get; set; }

        public string DetailName { get; set; }

        public string DetailText { get; set; }

        public bool IsSetup { get; set; }

        public List<SetupEntity> SetupEntity { get; set; } = new List<SetupEntity>();
    }

    /// <summary>
    /// 安装项中的一个安装内容
    /// </summary>
    public class SetupEntity
    {
        public IType Type { get; set; }

        public string Name { get; set; }

        public string EntityVersion { get; set; }

        public Shortcut Shortcut { get; set; }

        public List<ConfingEntity> ConfingEntity { get; set; } = new List<ConfingEntity>();
    }

    /// <summary>
    /// 安装内容要修改的配置项
    /// </summary>
    public class ConfingEntity
    {
        public CType Type { get; set; }

        public string Name { get; set; }

        public string Key { get; set; }
    }

    /// <summary>
    /// 数据库连接配置
    /// </summary>
    public class DBEntity
    {
        /// <summary>
        /// InstallConfig.SetDB uses this as its key, so it picks the single slot this entry fills.
        /// </summary>
        public DBNameType DB_NameType { get; set; }

        public DBType DB_Type { get; set; }

        public string DB_DataSource { get; set; }

        public string DB_PORT { get; set; }

        public string DB_Name { get; set; }

        public string DB_UserID { get; set; }

        public string DB_PWD { get; set; }

        public int DB_CommandTimeout { get; set; }

        public int DB_ConnectionTimeout { get; set; }

        public string DB_Extension { get; set; }
    }
}
