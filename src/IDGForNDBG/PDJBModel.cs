namespace IDGForNDBG
{
    /// <summary>
    /// 判定等级实体类
    /// </summary>
    public class PDJBModel
    {
        /// <summary>
        /// 地类编码
        /// </summary>
        public string PDJB { get; set; }

        /// <summary>
        /// 地类面积
        /// </summary>
        public double MJ { get; set; }
    }
}
