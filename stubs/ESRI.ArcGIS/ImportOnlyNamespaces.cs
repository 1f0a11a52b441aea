// Namespaces that the first commit's code only names in using lines; one internal type each lets
// the namespace exist.
namespace ESRI.ArcGIS.DataSourcesFile
{
    internal static class DataSourcesFileNamespace { }
}
