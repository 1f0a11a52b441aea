/*
 * Implements ICoordinate for one fixed spheroid by converting an ArcObjects geometry to NTS and
 * passing it to GaussArea; a null or empty geometry returns 0 before any conversion.
 */
using ESRI.ArcGIS.Geometry;

namespace KGIS.Framework.AE.GaussCalculate
{
    /// <summary>
    /// ICoordinate：图形转成 NTS 后交给 GaussArea 计算
    /// </summary>
    internal class GaussCoordinate : ICoordinate
    {
        private readonly Spheroid _spheroid;

        public GaussCoordinate(Spheroid spheroid)
        {
            _spheroid = spheroid;
        }

        public double CalculateTerranArea(IGeometry geometry)
        {
            if (geometry == null || geometry.IsEmpty)
                return 0;
            return GaussArea.Calculate(GeometryConvert.ToNts(geometry), _spheroid);
        }
    }
}
