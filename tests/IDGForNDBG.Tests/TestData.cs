using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using System;
using System.IO;

namespace IDGForNDBG.Tests
{
    /// <summary>
    /// Small workspaces the tests build for themselves.
    /// </summary>
    internal static class TestData
    {
        public static readonly ISpatialReference SR = new SpatialReferenceClass("CGCS2000_3_Degree_GK_Zone_39");

        /// <summary>A new empty folder under the system temp folder.</summary>
        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "idg_tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Creates dir/name (a .gdb folder or a SQLite file) and opens it.</summary>
        public static IWorkspace NewWorkspace(string dir, string name)
        {
            IWorkspaceFactory factory = name.EndsWith(".gdb") ? (IWorkspaceFactory)new FileGDBWorkspaceFactoryClass() : new SqlWorkspaceFactoryClass();
            IWorkspaceName wsName = factory.Create(dir, name, null, 0);
            return factory.OpenFromFile(wsName.PathName, 0);
        }

        /// <summary>
        /// A polygon class with the given fields; "NAME:S" is a string, ":I" an integer, ":D" a double.
        /// </summary>
        public static IFeatureClass CreatePolygonClass(IWorkspace ws, string name, params string[] fields)
        {
            FieldsClass list = new FieldsClass();
            list.AddField(new FieldClass() { Name = "SHAPE", Type = esriFieldType.esriFieldTypeGeometry, GeometryType = esriGeometryType.esriGeometryPolygon, SpatialReference = SR });
            foreach (string f in fields)
            {
                string[] p = f.Split(':');
                esriFieldType type = p[1] == "I" ? esriFieldType.esriFieldTypeInteger : p[1] == "D" ? esriFieldType.esriFieldTypeDouble : esriFieldType.esriFieldTypeString;
                list.AddField(new FieldClass() { Name = p[0], Type = type, Length = 255 });
            }
            return ((IFeatureWorkspace)ws).CreateFeatureClass(name, list, "SHAPE");
        }

        /// <summary>Inserts one feature: the shape as WKT, then field name / value pairs.</summary>
        public static int Insert(IFeatureClass fc, string wkt, params object[] values)
        {
            IFeatureCursor cursor = fc.Insert(true);
            IFeatureBuffer buffer = fc.CreateFeatureBuffer();
            buffer.Shape = GeometryConvert.FromNts(new WKTReader().Read(wkt), SR);
            for (int i = 0; i < values.Length; i += 2)
                buffer.set_Value(fc.FindField((string)values[i]), values[i + 1]);
            int oid = Convert.ToInt32(cursor.InsertFeature(buffer));
            cursor.Flush();
            return oid;
        }

        /// <summary>An axis-parallel square as WKT.</summary>
        public static string Square(double x, double y, double size)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "POLYGON(({0} {1}, {2} {1}, {2} {3}, {0} {3}, {0} {1}))", x, y, x + size, y + size);
        }
    }
}
