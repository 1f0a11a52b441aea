namespace KGIS.Framework.DBOperator
{
    /// <summary>
    /// 关系数据库类型。代码里三种写法都有，都指 SQLite 文件（路径或连接字符串）。
    /// </summary>
    public enum DatabaseType
    {
        SQLite = 0,
        Sqlite = SQLite,
        SqlitePath = SQLite
    }
}
