using ESRI.ArcGIS.Geometry;

namespace KGIS.Framework.AE.GaussCalculate
{
    /// <summary>
    /// 椭球面积计算
    /// </summary>
    public interface ICoordinate
    {
        /// <summary>
        /// 高斯-克吕格投影面（或经纬度）上多边形的椭球面积，平方米；岛洞扣除，多部件相加，空图形为 0
        /// </summary>
        double CalculateTerranArea(IGeometry geometry);
    }
}
