// Part of the ArcObjects stand-in (stubs/ESRI.ArcGIS): a plain replacement that lets the
// project's code run; it is not ArcGIS. Tables and feature classes over SQLite tables
// (see Storage.cs). Every operation opens its own short-lived connection.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>A row waiting in an insert cursor: values of the columns, and the shape.</summary>
    internal class PendingRow
    {
        internal int Oid;
        internal int[] Columns;
        internal object[] Values;
        internal ShapeData Shape;
    }

    internal class GdbTable : ITable, IDataset
    {
        private static readonly Dictionary<string, long> lastOids = new Dictionary<string, long>();

        internal readonly GdbWorkspace Ws;
        internal readonly string TableName;
        internal FieldsClass FieldList;
        /// <summary>The OID column, or null when the plain table has none (rowid then).</summary>
        internal string OidColumn;
        internal int OidIndex = -1;
        internal int ShapeIndex = -1;
        internal int LengthIndex = -1;
        internal int AreaIndex = -1;
        /// <summary>Indexes of the fields stored as ordinary columns (not OID or SHAPE*).</summary>
        internal int[] DataFields;
        internal esriGeometryType GeometryType;
        internal ISpatialReference SR;
        internal string Alias;

        protected GdbTable(GdbWorkspace ws, string name)
        {
            Ws = ws;
            TableName = name;
        }

        internal string OidExpr { get { return OidColumn != null ? Db.Q(OidColumn) : "rowid"; } }

        internal bool IsFeatureClass { get { return GeometryType != esriGeometryType.esriGeometryNull; } }

        /// <summary>Opens a table or feature class; the field list is read from the table as it is now.</summary>
        internal static GdbTable Load(GdbWorkspace ws, string name)
        {
            using (SQLiteConnection c = ws.Connect())
            {
                string actual = Db.ActualTableName(c, name);
                if (actual == null || Db.IsMetaTable(actual))
                    throw new COMException("The table was not found: " + name);
                esriGeometryType geometryType = esriGeometryType.esriGeometryNull;
                string srName = null;
                string alias = null;
                Dictionary<string, FieldClass> meta = new Dictionary<string, FieldClass>(StringComparer.OrdinalIgnoreCase);
                if (Db.TableExists(c, Db.ItemsTable))
                {
                    using (SQLiteCommand cmd = Db.Cmd(c, "SELECT AliasName, GeometryType, SpatialReference FROM " + Db.ItemsTable + " WHERE Name=@p0", actual))
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            alias = r.IsDBNull(0) ? null : r.GetString(0);
                            geometryType = (esriGeometryType)Convert.ToInt32(r.GetValue(1));
                            srName = r.IsDBNull(2) ? null : r.GetString(2);
                        }
                    }
                    using (SQLiteCommand cmd = Db.Cmd(c, "SELECT FieldName, AliasName, FieldType, Length FROM " + Db.FieldsTable + " WHERE TableName=@p0", actual))
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            meta[r.GetString(0)] = new FieldClass
                            {
                                AliasName = r.IsDBNull(1) ? null : r.GetString(1),
                                Type = (esriFieldType)Convert.ToInt32(r.GetValue(2)),
                                Length = r.IsDBNull(3) ? 0 : Convert.ToInt32(r.GetValue(3)),
                            };
                        }
                    }
                }
                GdbTable t = geometryType != esriGeometryType.esriGeometryNull ? new GdbFeatureClass(ws, actual) : new GdbTable(ws, actual);
                t.GeometryType = geometryType;
                t.SR = new SpatialReferenceClass(string.IsNullOrEmpty(srName) ? "Unknown" : srName);
                t.Alias = string.IsNullOrEmpty(alias) ? actual : alias;
                FieldsClass fields = new FieldsClass();
                using (SQLiteCommand cmd = Db.Cmd(c, "PRAGMA table_info(" + Db.Q(actual) + ")"))
                using (SQLiteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        string col = r.GetString(1);
                        string declared = r.IsDBNull(2) ? "" : r.GetString(2);
                        FieldClass f;
                        if (string.Equals(col, Db.OidName, StringComparison.OrdinalIgnoreCase))
                        {
                            f = new FieldClass { Type = esriFieldType.esriFieldTypeOID, Editable = false };
                            t.OidColumn = col;
                            t.OidIndex = fields.FieldCount;
                        }
                        else if (t.IsFeatureClass && string.Equals(col, Db.ShapeName, StringComparison.OrdinalIgnoreCase))
                        {
                            f = new FieldClass { Type = esriFieldType.esriFieldTypeGeometry, GeometryType = geometryType, SpatialReference = t.SR };
                            t.ShapeIndex = fields.FieldCount;
                        }
                        else if (t.IsFeatureClass && string.Equals(col, Db.LengthName, StringComparison.OrdinalIgnoreCase))
                        {
                            f = new FieldClass { Type = esriFieldType.esriFieldTypeDouble, Editable = false };
                            t.LengthIndex = fields.FieldCount;
                        }
                        else if (t.IsFeatureClass && string.Equals(col, Db.AreaName, StringComparison.OrdinalIgnoreCase))
                        {
                            f = new FieldClass { Type = esriFieldType.esriFieldTypeDouble, Editable = false };
                            t.AreaIndex = fields.FieldCount;
                        }
                        else if (meta.TryGetValue(col, out f))
                        {
                            // type, alias and length from the metadata
                        }
                        else
                        {
                            int length;
                            f = new FieldClass { Type = Db.FromDeclared(declared, out length) };
                            f.Length = length;
                        }
                        f.Name = col;
                        fields.AddField(f);
                    }
                }
                t.SetFields(fields);
                return t;
            }
        }

        internal void SetFields(FieldsClass fields)
        {
            FieldList = fields;
            List<int> data = new List<int>();
            for (int i = 0; i < fields.FieldCount; i++)
            {
                if (i != OidIndex && i != ShapeIndex && i != LengthIndex && i != AreaIndex)
                    data.Add(i);
            }
            DataFields = data.ToArray();
        }

        internal virtual Row NewRow(int oid)
        {
            return new Row(this, oid);
        }

        // ---- ITable / IDataset ----

        public IFields Fields { get { return FieldList; } }

        public int FindField(string name)
        {
            return FieldList.FindField(name);
        }

        /// <summary>
        /// The recycling argument is ignored, so every call returns a new Cursor. In ArcObjects, a
        /// recycling cursor hands back the same row object on each NextRow.
        /// </summary>
        public ICursor Search(IQueryFilter queryFilter, bool recycling)
        {
            return new Cursor(this, queryFilter);
        }

        public string Name { get { return TableName; } }

        public object FullName
        {
            get { return new TableNameClass { Name = TableName, WorkspaceName = new WorkspaceName(Ws.PathName) }; }
        }

        public IWorkspace Workspace { get { return Ws; } }

        public void Delete()
        {
            using (SQLiteConnection c = Ws.Connect())
            using (SQLiteTransaction tx = c.BeginTransaction())
            {
                Db.Exec(c, "DROP TABLE IF EXISTS " + Db.Q(TableName));
                Db.DeleteMeta(c, TableName);
                tx.Commit();
            }
        }

        public void AddField(IField field)
        {
            using (SQLiteConnection c = Ws.Connect())
            using (SQLiteTransaction tx = c.BeginTransaction())
            {
                Db.Exec(c, "ALTER TABLE " + Db.Q(TableName) + " ADD COLUMN " + Db.Q(field.Name) + " " + Db.DeclaredType(field.Type));
                Db.EnsureMeta(c);
                Db.WriteFieldMeta(c, TableName, field);
                tx.Commit();
            }
            FieldsClass fields = new FieldsClass();
            for (int i = 0; i < FieldList.FieldCount; i++)
                fields.AddField(FieldList.get_Field(i));
            FieldClass copy = FieldClass.CopyOf(field);
            copy.Editable = true;
            fields.AddField(copy);
            SetFields(fields);
        }

        public void DeleteSearchedRows(IQueryFilter queryFilter)
        {
            string where = queryFilter == null ? null : queryFilter.WhereClause;
            if (Cursor.SpatialOf(queryFilter) == null)
            {
                using (SQLiteConnection c = Ws.Connect())
                    Db.Exec(c, "DELETE FROM " + Db.Q(TableName) + (string.IsNullOrWhiteSpace(where) ? "" : " WHERE (" + where + ")"));
                return;
            }
            List<int> oids = new List<int>();
            Cursor cursor = new Cursor(this, queryFilter);
            IRow row;
            while ((row = cursor.NextRow()) != null)
                oids.Add(row.OID);
            DeleteOids(oids);
        }

        internal void DeleteOids(List<int> oids)
        {
            using (SQLiteConnection c = Ws.Connect())
            using (SQLiteTransaction tx = c.BeginTransaction())
            {
                for (int i = 0; i < oids.Count; i += Cursor.OidChunk)
                {
                    string list = string.Join(",", oids.Skip(i).Take(Cursor.OidChunk));
                    Db.Exec(c, "DELETE FROM " + Db.Q(TableName) + " WHERE " + OidExpr + " IN (" + list + ")");
                }
                tx.Commit();
            }
        }

        // ---- shared by tables and feature classes ----

        internal int Count(IQueryFilter filter)
        {
            if (Cursor.SpatialOf(filter) != null)
            {
                int n = 0;
                Cursor cursor = new Cursor(this, filter);
                while (cursor.NextRow() != null)
                    n++;
                return n;
            }
            string where = filter == null ? null : filter.WhereClause;
            using (SQLiteConnection c = Ws.Connect())
                return Convert.ToInt32(Db.Scalar(c, "SELECT COUNT(*) FROM " + Db.Q(TableName) + (string.IsNullOrWhiteSpace(where) ? "" : " WHERE (" + where + ")")));
        }

        internal Row GetRow(int oid)
        {
            Row row = (Row)new Cursor(this, new List<int> { oid }).NextRow();
            if (row == null)
                throw new COMException("No row with OID " + oid + " in " + TableName + ".");
            return row;
        }

        /// <summary>The OIDs in the order of orderBy (an SQL ORDER BY list), then by OID.</summary>
        internal List<int> SortedOids(string orderBy)
        {
            List<int> oids = new List<int>();
            using (SQLiteConnection c = Ws.Connect())
            using (SQLiteCommand cmd = Db.Cmd(c, "SELECT " + OidExpr + " FROM " + Db.Q(TableName) + " ORDER BY " + (string.IsNullOrEmpty(orderBy) ? "" : orderBy + ", ") + OidExpr))
            using (SQLiteDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                    oids.Add(Convert.ToInt32(r.GetValue(0)));
            }
            return oids;
        }

        private string OidKey { get { return (Ws.File + "|" + TableName).ToLowerInvariant(); } }

        /// <summary>Makes the next OID handed out greater than every OID in the table now.</summary>
        internal void SyncOid()
        {
            long max;
            using (SQLiteConnection c = Ws.Connect())
            {
                object o = Db.Scalar(c, "SELECT MAX(" + OidExpr + ") FROM " + Db.Q(TableName));
                max = o == null || o is DBNull ? 0 : Convert.ToInt64(o);
            }
            lock (lastOids)
            {
                long last;
                if (!lastOids.TryGetValue(OidKey, out last) || last < max)
                    lastOids[OidKey] = max;
            }
        }

        internal int NextOid()
        {
            lock (lastOids)
            {
                long last;
                lastOids.TryGetValue(OidKey, out last);
                lastOids[OidKey] = ++last;
                return (int)last;
            }
        }

        /// <summary>A copy of what src holds, to be written as row oid of this table.</summary>
        internal PendingRow Snapshot(Row src, int oid)
        {
            PendingRow p = new PendingRow { Oid = oid, Columns = DataFields, Values = new object[DataFields.Length] };
            bool sameFields = src.FieldList == FieldList || (src.Table == this && src.FieldList.FieldCount <= FieldList.FieldCount);
            for (int k = 0; k < DataFields.Length; k++)
            {
                int i = DataFields[k];
                int j = sameFields ? i : src.FieldList.FindField(FieldList.get_Field(i).Name);
                object v = DBNull.Value;
                if (j >= 0 && j < src.Values.Length && j != src.Table.OidIndex && j != src.Table.ShapeIndex)
                {
                    v = src.Values[j];
                    if (!sameFields)
                        v = Db.Coerce(v, FieldList.get_Field(i));
                }
                p.Values[k] = v;
            }
            if (IsFeatureClass)
            {
                Feature f = src as Feature;
                p.Shape = ShapeData.Of(f == null ? null : f.ShapeForWrite, GeometryType);
            }
            return p;
        }

        /// <summary>Writes the rows in one transaction.</summary>
        internal void InsertRows(List<PendingRow> rows)
        {
            if (rows.Count == 0)
                return;
            using (SQLiteConnection c = Ws.Connect())
            using (SQLiteTransaction tx = c.BeginTransaction())
            {
                SQLiteCommand cmd = null;
                int[] columns = null;
                try
                {
                    foreach (PendingRow p in rows)
                    {
                        if (cmd == null || p.Columns != columns)
                        {
                            if (cmd != null)
                                cmd.Dispose();
                            columns = p.Columns;
                            cmd = InsertCommand(c, columns);
                        }
                        int n = 0;
                        cmd.Parameters[n++].Value = p.Oid;
                        if (IsFeatureClass)
                        {
                            cmd.Parameters[n++].Value = (object)p.Shape.Wkb ?? DBNull.Value;
                            if (LengthIndex >= 0)
                                cmd.Parameters[n++].Value = p.Shape.Length;
                            if (AreaIndex >= 0)
                                cmd.Parameters[n++].Value = p.Shape.Area;
                        }
                        for (int k = 0; k < p.Values.Length; k++)
                            cmd.Parameters[n++].Value = Db.ToDb(p.Values[k]);
                        cmd.ExecuteNonQuery();
                    }
                }
                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
                }
                tx.Commit();
            }
        }

        private SQLiteCommand InsertCommand(SQLiteConnection c, int[] columns)
        {
            List<string> names = new List<string> { OidExpr };
            if (IsFeatureClass)
            {
                names.Add(Db.Q(FieldList.get_Field(ShapeIndex).Name));
                if (LengthIndex >= 0)
                    names.Add(Db.Q(FieldList.get_Field(LengthIndex).Name));
                if (AreaIndex >= 0)
                    names.Add(Db.Q(FieldList.get_Field(AreaIndex).Name));
            }
            foreach (int i in columns)
                names.Add(Db.Q(FieldList.get_Field(i).Name));
            SQLiteCommand cmd = c.CreateCommand();
            cmd.CommandText = "INSERT INTO " + Db.Q(TableName) + " (" + string.Join(", ", names) + ") VALUES ("
                + string.Join(", ", names.Select((x, k) => "@v" + k)) + ")";
            for (int k = 0; k < names.Count; k++)
                cmd.Parameters.Add(new SQLiteParameter("@v" + k));
            return cmd;
        }

        /// <summary>Writes the changed values (and a changed shape) of a row now; a new row is inserted.</summary>
        internal void StoreRow(Row row, SQLiteConnection connection = null)
        {
            if (row.Oid <= 0)
            {
                SyncOid();
                int oid = NextOid();
                InsertRows(new List<PendingRow> { Snapshot(row, oid) });
                row.Oid = oid;
                for (int i = 0; i < row.Dirty.Length; i++)
                    row.Dirty[i] = false;
                return;
            }
            List<string> sets = new List<string>();
            List<object> args = new List<object>();
            for (int i = 0; i < row.Dirty.Length; i++)
            {
                if (!row.Dirty[i] || i == OidIndex || i == ShapeIndex || i == LengthIndex || i == AreaIndex)
                    continue;
                args.Add(Db.ToDb(row.Values[i]));
                sets.Add(Db.Q(row.FieldList.get_Field(i).Name) + "=@p" + (args.Count - 1));
            }
            Feature feature = row as Feature;
            ShapeData shape = null;
            if (feature != null && feature.ShapeDirty && IsFeatureClass)
            {
                shape = ShapeData.Of(feature.ShapeForWrite, GeometryType);
                args.Add((object)shape.Wkb ?? DBNull.Value);
                sets.Add(Db.Q(FieldList.get_Field(ShapeIndex).Name) + "=@p" + (args.Count - 1));
                if (LengthIndex >= 0)
                {
                    args.Add(shape.Length);
                    sets.Add(Db.Q(FieldList.get_Field(LengthIndex).Name) + "=@p" + (args.Count - 1));
                }
                if (AreaIndex >= 0)
                {
                    args.Add(shape.Area);
                    sets.Add(Db.Q(FieldList.get_Field(AreaIndex).Name) + "=@p" + (args.Count - 1));
                }
            }
            if (sets.Count == 0)
                return;
            args.Add(row.Oid);
            string sql = "UPDATE " + Db.Q(TableName) + " SET " + string.Join(", ", sets) + " WHERE " + OidExpr + "=@p" + (args.Count - 1);
            if (connection != null)
                Db.Exec(connection, sql, args.ToArray());
            else
                using (SQLiteConnection c = Ws.Connect())
                    Db.Exec(c, sql, args.ToArray());
            for (int i = 0; i < row.Dirty.Length; i++)
                row.Dirty[i] = false;
            if (shape != null)
            {
                feature.ShapeDirty = false;
                if (LengthIndex >= 0 && LengthIndex < row.Values.Length)
                    row.Values[LengthIndex] = shape.Length;
                if (AreaIndex >= 0 && AreaIndex < row.Values.Length)
                    row.Values[AreaIndex] = shape.Area;
            }
        }

        /// <summary>Inserts a copy of row oid (all its stored values) with another shape; returns the new OID.</summary>
        internal int CopyRow(int oid, IGeometry shape)
        {
            SyncOid();
            int newOid = NextOid();
            ShapeData d = ShapeData.Of(shape, GeometryType);
            List<string> targets = new List<string> { OidExpr, Db.Q(FieldList.get_Field(ShapeIndex).Name) };
            List<string> sources = new List<string> { "@p0", "@p1" };
            List<object> args = new List<object> { newOid, (object)d.Wkb ?? DBNull.Value };
            if (LengthIndex >= 0)
            {
                targets.Add(Db.Q(FieldList.get_Field(LengthIndex).Name));
                sources.Add("@p" + args.Count);
                args.Add(d.Length);
            }
            if (AreaIndex >= 0)
            {
                targets.Add(Db.Q(FieldList.get_Field(AreaIndex).Name));
                sources.Add("@p" + args.Count);
                args.Add(d.Area);
            }
            foreach (int i in DataFields)
            {
                targets.Add(Db.Q(FieldList.get_Field(i).Name));
                sources.Add(Db.Q(FieldList.get_Field(i).Name));
            }
            args.Add(oid);
            using (SQLiteConnection c = Ws.Connect())
                Db.Exec(c, "INSERT INTO " + Db.Q(TableName) + " (" + string.Join(", ", targets) + ") SELECT " + string.Join(", ", sources)
                    + " FROM " + Db.Q(TableName) + " WHERE " + OidExpr + "=@p" + (args.Count - 1), args.ToArray());
            return newOid;
        }
    }

    internal class GdbFeatureClass : GdbTable, IFeatureClass, IGeoDataset, IFeatureClassLoad
    {
        internal GdbFeatureClass(GdbWorkspace ws, string name) : base(ws, name)
        {
        }

        internal override Row NewRow(int oid)
        {
            return new Feature(this, oid);
        }

        public string AliasName { get { return Alias; } }

        public string OIDFieldName { get { return OidColumn ?? Db.OidName; } }

        public string ShapeFieldName { get { return ShapeIndex >= 0 ? FieldList.get_Field(ShapeIndex).Name : Db.ShapeName; } }

        public esriGeometryType ShapeType { get { return GeometryType; } }

        public ISpatialReference SpatialReference { get { return SR; } }

        public bool LoadOnlyMode { get; set; }

        public IFeatureBuffer CreateFeatureBuffer()
        {
            return new Feature(this, -1);
        }

        public int FeatureCount(IQueryFilter queryFilter)
        {
            return Count(queryFilter);
        }

        public IFeature GetFeature(int id)
        {
            return (IFeature)GetRow(id);
        }

        /// <summary>
        /// useBuffering is ignored. In ArcObjects it chooses whether inserted rows are buffered
        /// until a flush.
        /// </summary>
        public IFeatureCursor Insert(bool useBuffering)
        {
            return Cursor.ForInsert(this);
        }

        /// <summary>
        /// The recycling argument is ignored here too, unlike ArcObjects, where a recycling cursor
        /// reuses one feature object for each row it returns.
        /// </summary>
        IFeatureCursor IFeatureClass.Search(IQueryFilter filter, bool recycling)
        {
            return new Cursor(this, filter);
        }

        /// <summary>
        /// The recycling argument is ignored, as in Search. ArcObjects uses it to decide whether
        /// the update cursor reuses one feature object.
        /// </summary>
        public IFeatureCursor Update(IQueryFilter filter, bool recycling)
        {
            return new Cursor(this, filter);
        }
    }
}
