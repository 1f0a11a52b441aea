namespace IDGForNDBG
{
    /// <summary>
    /// 判定等级实体类
    /// </summary>
    public class PDJBModel
    {
        /// <summary>
        /// 坡度级别
        /// </summary>
        public string PDJB { get; set; }

        /// <summary>
        /// 面积
        /// </summary>
        public double MJ { get; set; }
    }
}
