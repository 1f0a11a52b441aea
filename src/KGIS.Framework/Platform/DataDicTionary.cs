namespace KGIS.Framework.Platform
{
    /// <summary>
    /// 字典项（Sys_DicDetail 的一行：CODE、NAME 列）
    /// </summary>
    public class DataDicTionary
    {
        /// <summary>
        /// 代码
        /// </summary>
        public string CODE { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string NAME { get; set; }
    }
}
