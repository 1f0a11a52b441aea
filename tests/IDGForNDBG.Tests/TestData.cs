using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using Kingo.PluginServiceInterface;
using NetTopologySuite.IO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace IDGForNDBG.Tests
{
    /// <summary>
    /// Small workspaces the tests build for themselves.
    /// </summary>
    internal static class TestData
    {
        public static readonly ISpatialReference SR = new SpatialReferenceClass("CGCS2000_3_Degree_GK_Zone_39");

        /// <summary>The fields of a parcel class (DLTB, DLTBBG, DLTBGX).</summary>
        public static readonly string[] TbFields = { "BSM:S", "TBBH:S", "TBMJ:D", "DLBM:S", "DLMC:S", "QSXZ:S", "QSDWDM:S", "QSDWMC:S", "ZLDWDM:S", "ZLDWMC:S", "KCDLBM:S", "KCXS:D", "GDLX:S", "GDPDJB:S", "XZDWKD:D", "TBXHDM:S", "TBXHMC:S", "ZZSXDM:S", "ZZSXMC:S", "GDDB:I", "FRDBS:S", "CZCSXM:S", "MSSM:S", "HDMC:S" };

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

        /// <summary>Creates the SQLite workspace dir/name and runs sql in it (a plain table for the copy tests).</summary>
        public static IWorkspace NewWorkspace(string dir, string name, string sql)
        {
            IWorkspace ws = NewWorkspace(dir, name);
            using (SQLiteConnection c = new SQLiteConnection("Data Source=" + Path.Combine(dir, name)))
            {
                c.Open();
                new SQLiteCommand(sql, c).ExecuteNonQuery();
            }
            return ws;
        }

        public static IWorkspace Open(string path)
        {
            return new FileGDBWorkspaceFactoryClass().OpenFromFile(path, 0);
        }

        /// <summary>
        /// A project folder holding JC.gdb (start of year), BG.gdb, ZL.gdb and NM.gdb; TempData names
        /// the start-of-year layers under "年初数据", each given as "layer name=class name in JC.gdb".
        /// </summary>
        public static ProjectInfo NewProject(params string[] jcLayers)
        {
            string dir = NewDir();
            foreach (string db in new[] { "JC.gdb", "BG.gdb", "ZL.gdb", "NM.gdb" })
                NewWorkspace(dir, db);
            LayerCfg jc = new LayerCfg() { LayerName = "年初数据" };
            foreach (string layer in jcLayers)
            {
                string[] p = layer.Split('=');
                jc.Layers.Add(new LayerCfg() { LayerName = p[0], FcPath = Path.Combine(dir, "JC.gdb"), FcName = p[1] });
            }
            LayerCfg root = new LayerCfg() { LayerName = "图层" };
            root.Layers.Add(jc);
            return new ProjectInfo()
            {
                ProjDir = dir,
                CODE = "370116",
                JCKPath = Path.Combine(dir, "JC.gdb"),
                BGDatabase = Path.Combine(dir, "BG.gdb"),
                ZLDatabase = Path.Combine(dir, "ZL.gdb"),
                NMDatabase = Path.Combine(dir, "NM.gdb"),
                TempData = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(root)))
            };
        }

        /// <summary>
        /// A polygon class with the given fields; "NAME:S" is a string, ":I" an integer, ":D" a double, ":T" a date.
        /// </summary>
        public static IFeatureClass CreatePolygonClass(IWorkspace ws, string name, params string[] fields)
        {
            FieldsClass list = new FieldsClass();
            list.AddField(new FieldClass() { Name = "SHAPE", Type = esriFieldType.esriFieldTypeGeometry, GeometryType = esriGeometryType.esriGeometryPolygon, SpatialReference = SR });
            foreach (string f in fields)
            {
                string[] p = f.Split(':');
                esriFieldType type = p[1] == "I" ? esriFieldType.esriFieldTypeInteger : p[1] == "D" ? esriFieldType.esriFieldTypeDouble : p[1] == "T" ? esriFieldType.esriFieldTypeDate : esriFieldType.esriFieldTypeString;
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

        /// <summary>
        /// A rectangle in Gauss-Krüger zone 39, x and y in metres from (39600000, 4000000): 100 km east of the
        /// central meridian, where the ellipsoidal area of a piece falls short of its plane area.
        /// </summary>
        public static string Rect(double x, double y, double w, double h)
        {
            return string.Format(CultureInfo.InvariantCulture, "POLYGON(({0} {1}, {2} {1}, {2} {3}, {0} {3}, {0} {1}))", 39600000 + x, 4000000 + y, 39600000 + x + w, 4000000 + y + h);
        }

        /// <summary>The rows of a class as "f1=v1,f2=v2,...", sorted.</summary>
        public static List<string> Rows(IFeatureClass fc, params string[] fields)
        {
            List<string> rows = new List<string>();
            IFeatureCursor cursor = fc.Search(null, false);
            IFeature f;
            while ((f = cursor.NextFeature()) != null)
                rows.Add(string.Join(",", fields.Select(n => n + "=" + Convert.ToString(f.get_Value(fc.FindField(n)), CultureInfo.InvariantCulture))));
            rows.Sort(StringComparer.Ordinal);
            return rows;
        }

        /// <summary>The rows of the project's ZL class name.</summary>
        public static List<string> Rows(ProjectInfo prj, string name, params string[] fields)
        {
            return Rows(((IFeatureWorkspace)Open(prj.ZLDatabase)).OpenFeatureClass(name), fields);
        }

        /// <summary>An axis-parallel square as WKT.</summary>
        public static string Square(double x, double y, double size)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "POLYGON(({0} {1}, {2} {1}, {2} {3}, {0} {3}, {0} {1}))", x, y, x + size, y + size);
        }
    }
}
