/*
 * Plain data record pairing an integer ID with a double bgmj value.
 */
namespace IDGForNDBG
{
    /// <summary>
    /// 调整系数实体
    /// </summary>
    public class Adjustment
    {
        public int ID { get; set; }

        public double bgmj { get; set; }
    }


}
