/*
 * Lists the four ellipsoids GaussArea knows. The extra members are aliases that share the values 0
 * to 3, so Spheroid.XIAN_1980 equals Spheroid.Xian1980, and a switch on either reaches the same
 * case.
 */
namespace KGIS.Framework.AE.GaussCalculate
{
    /// <summary>
    /// 椭球。代码里同一椭球有几种写法，同义名取同一个值。
    /// </summary>
    public enum Spheroid
    {
        /// <summary>北京54（克拉索夫斯基椭球）</summary>
        Beijing1954 = 0,
        /// <summary>西安80（IAG-75 椭球）</summary>
        Xian1980 = 1,
        /// <summary>WGS84</summary>
        Wgs1984 = 2,
        /// <summary>CGCS2000</summary>
        Cgcs2000 = 3,

        BEIJING_1954 = Beijing1954,
        XIAN_1980 = Xian1980,
        WGS_1984 = Wgs1984,
        CGCS_2000 = Cgcs2000,

        China_Total_In_1954 = Beijing1954,
        China_Total_In_1980 = Xian1980,
        China_Total_In_WGS84 = Wgs1984,
        CHINA_TOTAL_IN_2000 = Cgcs2000
    }
}
