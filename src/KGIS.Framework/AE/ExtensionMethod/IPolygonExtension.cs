/*
 * Computes a geometry's ellipsoidal area in square metres. It matches the geometry's spatial
 * reference name to one of four spheroids and hands the geometry to the Gauss-Krüger area
 * calculator for that spheroid.
 */
using System;
using ESRI.ArcGIS.Geometry;
using KGIS.Framework.AE.GaussCalculate;

namespace KGIS.Framework.AE.ExtensionMethod
{
    /// <summary>
    /// 图形的椭球面积
    /// </summary>
    public static class IPolygonExtension
    {
        /// <summary>
        /// 椭球面积（平方米，保留两位、四舍五入），椭球按空间参考名称选择，与各提取类自己的 GetEllipseArea 相同：
        /// 名称（大写）含 XIAN_1980/XIAN1980、BEIJING_1954/BEIJING1954、WGS_1984/WGS1984、CGCS_2000/CGCS2000；
        /// 都不含时返回 -1。
        /// </summary>
        public static double GetEllipseArea(this IGeometry geometry)
        {
            // The name is upper-cased before matching, so any letter case of each spelling is
            // caught; a geometry without a spatial reference throws here.
            string name = geometry.SpatialReference.Name.ToUpper();
            Spheroid spheroid;
            if (name.Contains("XIAN_1980") || name.Contains("XIAN1980"))
                spheroid = Spheroid.Xian1980;
            else if (name.Contains("BEIJING_1954") || name.Contains("BEIJING1954"))
                spheroid = Spheroid.Beijing1954;
            else if (name.Contains("WGS_1984") || name.Contains("WGS1984"))
                spheroid = Spheroid.Wgs1984;
            else if (name.Contains("CGCS_2000") || name.Contains("CGCS2000"))
                spheroid = Spheroid.Cgcs2000;
            else
                return -1;
            // Midpoints round away from zero, so an area of 0.125 becomes 0.13, where default
            // banker's rounding would give 0.12.
            return Math.Round(CoordinateFactory.CreateCoordinate(spheroid).CalculateTerranArea(geometry), 2, MidpointRounding.AwayFromZero);
        }
    }
}
