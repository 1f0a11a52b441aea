// Part of the ArcObjects stand-in (stubs/ESRI.ArcGIS): a plain replacement that lets the
// project's code run; it is not ArcGIS. Geometry is NetTopologySuite's.
namespace ESRI.ArcGIS.Geometry
{
    public enum esriGeometryType
    {
        esriGeometryNull = 0,
        esriGeometryPoint = 1,
        esriGeometryPolyline = 3,
        esriGeometryPolygon = 4,
    }

    public interface ISpatialReference
    {
        string Name { get; }
    }

    public interface IGeometry
    {
        ISpatialReference SpatialReference { get; }
        bool IsEmpty { get; }
        esriGeometryType GeometryType { get; }
    }

    public interface IPoint : IGeometry
    {
        double X { get; }
        double Y { get; }
    }

    public interface IPointCollection
    {
        int PointCount { get; }
    }

    public interface IPolyline : IGeometry
    {
        IPoint FromPoint { get; }
    }

    public interface IPolygon : IGeometry
    {
    }
}
