// Part of the ArcObjects stand-in (stubs/ESRI.ArcGIS): a plain replacement that lets the
// project's code run; it is not ArcGIS.
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Carto
{
    public interface ILayer
    {
        string Name { get; set; }
    }

    public interface IFeatureLayer : ILayer
    {
        IFeatureClass FeatureClass { get; set; }
        IFeatureCursor Search(IQueryFilter queryFilter, bool recycling);
    }

    /// <summary>
    /// A layer is its feature class with a name; the name defaults to the class's alias.
    /// </summary>
    public class FeatureLayerClass : IFeatureLayer
    {
        private string name;

        public IFeatureClass FeatureClass { get; set; }

        public string Name
        {
            get { return name ?? FeatureClass?.AliasName; }
            set { name = value; }
        }

        public ISpatialReference SpatialReference { get; set; }

        public IFeatureCursor Search(IQueryFilter queryFilter, bool recycling)
        {
            return FeatureClass.Search(queryFilter, recycling);
        }
    }
}
