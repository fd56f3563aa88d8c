/*
 * Models the common settings XML file for XmlSerializer: a CommonSettings root with a ProjectName
 * attribute and six database elements, each a DatabaseConfig whose fields are written as
 * attributes. XmlHelper reads this model into the installer's database entries and writes those
 * entries back into it through XmlConverHelper.
 */
using System.Xml.Serialization;

namespace PEMSCommon
{
    [XmlRoot("CommonSettings", IsNullable = false)]
    public class CommonConfig
    {
        [XmlAttribute("ProjectName")]
        public string ProjectName { get; set; }

        [XmlElement("EMSBasicDB")]
        public DatabaseConfig EMSBasicDB { get; set; }

        [XmlElement("EMSCubeDB")]
        public DatabaseConfig EMSCubeDB { get; set; }

        [XmlElement("EMSDropthingDB")]
        public DatabaseConfig EMSDropthingDB { get; set; }

        [XmlElement("IOServerBasicDB")]
        public DatabaseConfig IOServerBasicDB { get; set; }

        [XmlElement("IOServerHistoryDB")]
        public DatabaseConfig IOServerHistoryDB { get; set; }

        [XmlElement("IOServerStatisticDB")]
        public DatabaseConfig IOServerStatisticDB { get; set; }
    }

    public class DatabaseConfig
    {
        /// <summary>
        /// 指定数据源类型(SqlServer,MySql)
        /// </summary>
        [XmlAttribute("DatabaseType")]
        public DbType DatabaseType { get; set; }

        [XmlAttribute("Server")]
        public string Server { get; set; }

        /// <summary>
        /// Kept as text; when built from an installer entry, SQL Server always gets "1433" and
        /// MySQL gets the entry's own port.
        /// </summary>
        [XmlAttribute("Port")]
        public string Port { get; set; }

        [XmlAttribute("Database")]
        public string Database { get; set; }

        [XmlAttribute("UserName")]
        public string UserName { get; set; }

        [XmlAttribute("Password")]
        public string Password { get; set; }

        /// <summary>
        /// An absent attribute leaves 0; a non-numeric value makes deserialization fail.
        /// </summary>
        [XmlAttribute("ConnectionTimeout")]
        public int ConnectionTimeout { get; set; }

        [XmlAttribute("CommandTimeout")]
        public int CommandTimeout { get; set; }

        [XmlAttribute("Extension")]
        public string Extension { get; set; }
    }
}
