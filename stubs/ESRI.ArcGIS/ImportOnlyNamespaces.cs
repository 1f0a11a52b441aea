// Part of the ArcObjects stand-in (stubs/ESRI.ArcGIS): a plain replacement that lets the
// project's code run; it is not ArcGIS. These namespaces are only named in using lines of the
// code that is built; one internal type each lets the namespace exist.
namespace ESRI.ArcGIS.DataSourcesFile
{
    internal static class DataSourcesFileNamespace { }
}
