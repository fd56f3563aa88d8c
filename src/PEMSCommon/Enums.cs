namespace PEMSCommon
{
    /// <summary>
    /// 公共配置文件中的数据源类型，按名称写入
    /// </summary>
    public enum DbType
    {
        SqlServer,
        MySql
    }

    /// <summary>
    /// 安装配置中的数据库类型
    /// </summary>
    public enum DBType
    {
        SQLSERVER,
        MYSQL
    }

    /// <summary>
    /// 数据库用途
    /// </summary>
    public enum DBNameType
    {
        BasicDB,
        CubeDB,
        DropthingsDB,
        IOServerBasic,
        IOServerHis,
        IOServerStatis
    }

    /// <summary>
    /// 快捷方式位置
    /// </summary>
    public enum Shortcut
    {
        None,
        Desktop,
        Menu,
        All
    }

    /// <summary>
    /// 配置项写入的值
    /// </summary>
    public enum CType
    {
        CommonConfig,
        ServiceApi,
        WebApi
    }

    /// <summary>
    /// 安装内容类型，按名称读写
    /// </summary>
    public enum IType
    {
        Service,
        Web,
        Exe,
        Database
    }
}
