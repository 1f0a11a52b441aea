// Part of the ArcObjects stand-in (stubs/ESRI.ArcGIS): a plain replacement that lets the
// project's code run; it is not ArcGIS. A workspace is one SQLite file (see Storage.cs).
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    internal class WorkspaceName : IWorkspaceName
    {
        internal WorkspaceName(string pathName)
        {
            PathName = pathName;
        }

        public string PathName { get; private set; }
    }

    internal class EnumDataset : IEnumDataset
    {
        private readonly List<IDataset> items;
        private int next;

        internal EnumDataset(List<IDataset> items)
        {
            this.items = items;
        }

        public void Reset()
        {
            next = 0;
        }

        public IDataset Next()
        {
            return next < items.Count ? items[next++] : null;
        }
    }

    internal class GdbWorkspace : IWorkspace, IWorkspace2, IFeatureWorkspace, IDataset
    {
        private readonly string path;

        private GdbWorkspace(string path)
        {
            this.path = path;
            File = Db.SqliteFileOf(path);
        }

        /// <summary>The SQLite file, in native form.</summary>
        internal string File { get; private set; }

        /// <summary>Opens an existing workspace; throws when it is not there.</summary>
        internal static GdbWorkspace Open(string path)
        {
            path = Db.TrimPath(path);
            GdbWorkspace ws = new GdbWorkspace(path);
            if (!System.IO.File.Exists(ws.File))
                throw new COMException("The workspace does not exist: " + path);
            return ws;
        }

        /// <summary>Creates a workspace at path (a .gdb folder with its SQLite file, or the SQLite file).</summary>
        internal static GdbWorkspace Create(string path)
        {
            path = Db.TrimPath(path);
            GdbWorkspace ws = new GdbWorkspace(path);
            string native = Db.NativePath(path);
            if (Db.IsGdbPath(path) ? Directory.Exists(native) : System.IO.File.Exists(native))
                throw new COMException("The workspace already exists: " + path);
            string dir = Path.GetDirectoryName(ws.File);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            using (SQLiteConnection c = Db.Open(ws.File, true))
                Db.EnsureMeta(c);
            return ws;
        }

        internal SQLiteConnection Connect()
        {
            return Db.Open(File);
        }

        public string PathName { get { return path; } }

        public string Name { get { return Path.GetFileName(Db.NativePath(path)); } }

        public object FullName { get { return new WorkspaceName(path); } }

        public IWorkspace Workspace { get { return this; } }

        public void Delete()
        {
            throw new NotSupportedException("The stand-in does not delete workspaces.");
        }

        /// <summary>Table names with their geometry type (esriGeometryNull for plain tables).</summary>
        private List<KeyValuePair<string, esriGeometryType>> ListTables()
        {
            List<KeyValuePair<string, esriGeometryType>> list = new List<KeyValuePair<string, esriGeometryType>>();
            using (SQLiteConnection c = Connect())
            {
                Dictionary<string, esriGeometryType> kinds = new Dictionary<string, esriGeometryType>(StringComparer.OrdinalIgnoreCase);
                if (Db.TableExists(c, Db.ItemsTable))
                {
                    using (SQLiteCommand cmd = Db.Cmd(c, "SELECT Name, GeometryType FROM " + Db.ItemsTable))
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                            kinds[r.GetString(0)] = (esriGeometryType)Convert.ToInt32(r.GetValue(1));
                    }
                }
                using (SQLiteCommand cmd = Db.Cmd(c, "SELECT name FROM sqlite_master WHERE type='table' ORDER BY name"))
                using (SQLiteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        string name = r.GetString(0);
                        if (Db.IsMetaTable(name))
                            continue;
                        esriGeometryType kind;
                        kinds.TryGetValue(name, out kind);
                        list.Add(new KeyValuePair<string, esriGeometryType>(name, kind));
                    }
                }
            }
            return list;
        }

        private static bool Matches(esriDatasetType type, esriGeometryType kind)
        {
            if (type == esriDatasetType.esriDTAny)
                return true;
            bool isClass = kind != esriGeometryType.esriGeometryNull;
            return type == esriDatasetType.esriDTFeatureClass ? isClass : type == esriDatasetType.esriDTTable && !isClass;
        }

        public IEnumDataset get_Datasets(esriDatasetType datasetType)
        {
            List<IDataset> items = new List<IDataset>();
            foreach (var t in ListTables())
            {
                if (Matches(datasetType, t.Value))
                    items.Add(GdbTable.Load(this, t.Key));
            }
            return new EnumDataset(items);
        }

        public bool get_NameExists(esriDatasetType type, string name)
        {
            foreach (var t in ListTables())
            {
                if (string.Equals(t.Key, name, StringComparison.OrdinalIgnoreCase) && Matches(type, t.Value))
                    return true;
            }
            return false;
        }

        public NameExistsIndexer NameExists { get { return new NameExistsIndexer(this); } }

        public IFeatureClass OpenFeatureClass(string name)
        {
            IFeatureClass fc = GdbTable.Load(this, name) as IFeatureClass;
            if (fc == null)
                throw new COMException("Not a feature class: " + name);
            return fc;
        }

        public ITable OpenTable(string name)
        {
            return GdbTable.Load(this, name);
        }

        public IFeatureClass CreateFeatureClass(string name, IFields fields, string shapeFieldName)
        {
            IField shape = null;
            for (int i = 0; i < fields.FieldCount && shape == null; i++)
            {
                if (fields.get_Field(i).Type == esriFieldType.esriFieldTypeGeometry)
                    shape = fields.get_Field(i);
            }
            if (shape == null)
                throw new ArgumentException("The fields of a feature class need a geometry field.");
            return (IFeatureClass)CreateClass(name, fields, shape.GeometryType, shape.SpatialReference, null);
        }

        /// <summary>
        /// Creates a table (geometryType esriGeometryNull) or feature class. OBJECTID, SHAPE,
        /// SHAPE_Length and SHAPE_Area are the stand-in's own; such fields in the list are skipped.
        /// </summary>
        internal GdbTable CreateClass(string name, IFields fields, esriGeometryType geometryType, ISpatialReference sr, string alias)
        {
            bool isClass = geometryType != esriGeometryType.esriGeometryNull;
            List<string> columns = new List<string>();
            List<IField> userFields = new List<IField>();
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { Db.OidName, Db.ShapeName, Db.LengthName, Db.AreaName };
            columns.Add(Db.Q(Db.OidName) + " INTEGER PRIMARY KEY");
            if (isClass)
                columns.Add(Db.Q(Db.ShapeName) + " BLOB");
            for (int i = 0; i < fields.FieldCount; i++)
            {
                IField f = fields.get_Field(i);
                if (f.Type == esriFieldType.esriFieldTypeOID || f.Type == esriFieldType.esriFieldTypeGeometry)
                    continue;
                if (string.IsNullOrEmpty(f.Name) || !seen.Add(f.Name))
                    continue;
                userFields.Add(f);
                columns.Add(Db.Q(f.Name) + " " + Db.DeclaredType(f.Type));
            }
            if (geometryType == esriGeometryType.esriGeometryPolyline || geometryType == esriGeometryType.esriGeometryPolygon)
                columns.Add(Db.Q(Db.LengthName) + " REAL");
            if (geometryType == esriGeometryType.esriGeometryPolygon)
                columns.Add(Db.Q(Db.AreaName) + " REAL");

            using (SQLiteConnection c = Connect())
            using (SQLiteTransaction tx = c.BeginTransaction())
            {
                if (Db.TableExists(c, name))
                    throw new COMException("The table already exists: " + name);
                Db.EnsureMeta(c);
                Db.DeleteMeta(c, name);
                Db.Exec(c, "CREATE TABLE " + Db.Q(name) + " (" + string.Join(", ", columns) + ")");
                Db.Exec(c, "INSERT INTO " + Db.ItemsTable + " (Name, AliasName, GeometryType, SpatialReference) VALUES (@p0, @p1, @p2, @p3)",
                    name, alias ?? name, (int)geometryType, sr == null ? null : sr.Name);
                foreach (IField f in userFields)
                    Db.WriteFieldMeta(c, name, f);
                tx.Commit();
            }
            return GdbTable.Load(this, name);
        }
    }
}

namespace ESRI.ArcGIS.DataSourcesGDB
{
    using ESRI.ArcGIS.Geodatabase;

    /// <summary>
    /// File geodatabases: a ".gdb" folder holding one SQLite file. Opens either kind of workspace path.
    /// </summary>
    public class FileGDBWorkspaceFactoryClass : IWorkspaceFactory
    {
        public IWorkspace OpenFromFile(string fileName, int hWnd)
        {
            return GdbWorkspace.Open(fileName);
        }

        /// <summary>Creates the folder name(.gdb) in parentDirectory.</summary>
        public IWorkspaceName Create(string parentDirectory, string name, object connectionProperties, int hWnd)
        {
            if (!name.EndsWith(".gdb", StringComparison.OrdinalIgnoreCase))
                name += ".gdb";
            return (IWorkspaceName)GdbWorkspace.Create(Db.Combine(parentDirectory, name)).FullName;
        }
    }

    /// <summary>SQLite databases (.sqlite, .db, .mdb): the file itself. Opens either kind of workspace path.</summary>
    public class SqlWorkspaceFactoryClass : IWorkspaceFactory
    {
        public IWorkspace OpenFromFile(string fileName, int hWnd)
        {
            return GdbWorkspace.Open(fileName);
        }

        /// <summary>Creates the SQLite file name in parentDirectory (".sqlite" is added when name has no extension).</summary>
        public IWorkspaceName Create(string parentDirectory, string name, object connectionProperties, int hWnd)
        {
            if (string.IsNullOrEmpty(System.IO.Path.GetExtension(name)))
                name += ".sqlite";
            return (IWorkspaceName)GdbWorkspace.Create(Db.Combine(parentDirectory, name)).FullName;
        }
    }
}
