/*
 * Lists three workspace kinds. Their aliases share values, so FileGDB, GDB, Geodatabase and
 * FileGDBWorkspaceFactory all equal 1 and compare equal.
 */
namespace KGIS.Framework.AE.Enum
{
    /// <summary>
    /// 工作空间类型。同一种库在各处有不同的叫法，同义的名称取同一个值。
    /// </summary>
    public enum WorkspaceTypeEnum
    {
        /// <summary>文件地理数据库（.gdb 文件夹）</summary>
        FileGDB = 1,
        GDB = FileGDB,
        Geodatabase = FileGDB,
        FileGDBWorkspaceFactory = FileGDB,
        /// <summary>个人地理数据库（.mdb 文件）</summary>
        PersonalGeodatabase = 2,
        Access = PersonalGeodatabase,
        AccessDateBase = PersonalGeodatabase,
        /// <summary>Shapefile 文件夹</summary>
        ShapeFile = 3,
    }
}
