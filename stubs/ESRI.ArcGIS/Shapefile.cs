// Part of the ArcObjects stand-in (stubs/ESRI.ArcGIS): a plain replacement that lets the
// project's code run; it is not ArcGIS. A folder of shapefiles is read with
// NetTopologySuite.IO.Esri.Shapefile into a SQLite workspace of its own (read-only use).
using System;
using System.IO;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Dbf;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using NetTopologySuite.IO.Esri.Shapefiles.Readers;

namespace ESRI.ArcGIS.DataSourcesFile
{
    /// <summary>
    /// Shapefile workspaces: a folder whose X.shp (with X.dbf) is the feature class X. Opening reads
    /// every shapefile of the folder into a new SQLite file under the temp folder; edits stay there.
    /// </summary>
    public class ShapefileWorkspaceFactoryClass : IWorkspaceFactory
    {
        public IWorkspace OpenFromFile(string fileName, int hWnd)
        {
            string dir = Db.NativePath(Db.TrimPath(fileName));
            if (!Directory.Exists(dir))
                throw new COMException("The shapefile folder does not exist: " + fileName);
            string temp = Path.Combine(Path.GetTempPath(), "shp_" + Guid.NewGuid().ToString("N") + ".sqlite");
            GdbWorkspace ws = GdbWorkspace.Create(temp);
            foreach (string shp in Directory.GetFiles(dir, "*.shp"))
                Load(ws, shp);
            return ws;
        }

        /// <summary>Creates the (empty) folder name in parentDirectory.</summary>
        public IWorkspaceName Create(string parentDirectory, string name, object connectionProperties, int hWnd)
        {
            string path = Db.Combine(parentDirectory, name);
            Directory.CreateDirectory(Db.NativePath(path));
            return new WorkspaceName(path);
        }

        private static void Load(GdbWorkspace ws, string shp)
        {
            using (ShapefileReader reader = Shapefile.OpenRead(shp))
            {
                FieldsClass fields = new FieldsClass();
                foreach (DbfField f in reader.Fields)
                    fields.AddField(new FieldClass() { Name = f.Name, AliasName = f.Name, Type = TypeOf(f), Length = f.Length });
                ISpatialReference sr = string.IsNullOrWhiteSpace(reader.Projection) ? null : new SpatialReferenceClass(ProjectionName(reader.Projection));
                string shapeType = Shapefile.GetShapeType(shp).ToString();
                esriGeometryType kind = shapeType.StartsWith("Polygon") ? esriGeometryType.esriGeometryPolygon
                    : shapeType.StartsWith("PolyLine") ? esriGeometryType.esriGeometryPolyline : esriGeometryType.esriGeometryPoint;
                IFeatureClass fc = (IFeatureClass)ws.CreateClass(Path.GetFileNameWithoutExtension(shp), fields, kind, sr, null);
                IFeatureCursor cursor = fc.Insert(true);
                while (reader.Read())
                {
                    IFeatureBuffer buffer = fc.CreateFeatureBuffer();
                    buffer.Shape = GeometryConvert.FromNts(reader.Geometry, sr);
                    foreach (DbfField f in reader.Fields)
                        buffer.set_Value(fc.FindField(f.Name), f.IsNull ? DBNull.Value : f.Value);
                    cursor.InsertFeature(buffer);
                }
                cursor.Flush();
            }
        }

        private static esriFieldType TypeOf(DbfField f)
        {
            switch (f.FieldType)
            {
                case DbfType.Date:
                    return esriFieldType.esriFieldTypeDate;
                case DbfType.Numeric:
                    return f.NumericScale == 0 && f.Length < 10 ? esriFieldType.esriFieldTypeInteger : esriFieldType.esriFieldTypeDouble;
                case DbfType.Float:
                    return esriFieldType.esriFieldTypeDouble;
                default:
                    return esriFieldType.esriFieldTypeString;
            }
        }

        /// <summary>The name in the .prj text: PROJCS["name",... or GEOGCS["name",...</summary>
        private static string ProjectionName(string wkt)
        {
            int open = wkt.IndexOf('"');
            int close = open < 0 ? -1 : wkt.IndexOf('"', open + 1);
            return close < 0 ? wkt.Trim() : wkt.Substring(open + 1, close - open - 1);
        }
    }
}
