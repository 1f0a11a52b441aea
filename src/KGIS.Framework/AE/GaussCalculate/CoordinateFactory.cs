namespace KGIS.Framework.AE.GaussCalculate
{
    /// <summary>
    /// 创建椭球面积计算对象
    /// </summary>
    public static class CoordinateFactory
    {
        /// <summary>
        /// CGCS2000 椭球（调用方随后按空间参考名称换成对应椭球；现行国家坐标系为 CGCS2000）
        /// </summary>
        public static ICoordinate CreateCoordinate()
        {
            return CreateCoordinate(Spheroid.Cgcs2000);
        }

        /// <summary>
        /// 指定椭球
        /// </summary>
        public static ICoordinate CreateCoordinate(Spheroid spheroid)
        {
            return new GaussCoordinate(spheroid);
        }
    }
}
