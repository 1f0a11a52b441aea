// Part of the ArcObjects stand-in (stubs/ESRI.ArcGIS): a plain replacement that lets the
// project's code run; it is not ArcGIS. Search, update and insert cursors.
//
// A search reads rows in OBJECTID order a page at a time, each page with its own short-lived
// connection, so no SQLite reader stays open between NextRow calls: other connections and
// processes may write to the same file meanwhile. WhereClause and SubFields go to SQLite as
// written; a spatial filter is then applied with NTS.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using ESRI.ArcGIS.Geometry;
using NetTopologySuite.Geometries.Prepared;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    internal class Cursor : ICursor, IFeatureCursor
    {
        private const int PageSize = 1000;
        internal const int OidChunk = 500;

        private readonly GdbTable table;
        private readonly string where;
        private readonly string subFields;
        private readonly IPreparedGeometry spatial;
        private readonly List<int> oids;
        private int oidPos;
        private long last = long.MinValue;
        private bool done;
        private readonly Queue<Row> queue = new Queue<Row>();
        private List<PendingRow> pending;
        /// <summary>
        /// The connection UpdateFeature writes through (each row at once, autocommit), kept while
        /// the cursor is read: opening one per row costs more than the write. An idle connection
        /// holds no lock; it is closed when the cursor reaches its end and at Flush.
        /// </summary>
        private SQLiteConnection writeConnection;

        /// <summary>A search (or update) cursor over the rows that pass the filter, in OID order.</summary>
        internal Cursor(GdbTable table, IQueryFilter filter)
        {
            this.table = table;
            if (filter != null)
            {
                where = string.IsNullOrWhiteSpace(filter.WhereClause) ? null : filter.WhereClause;
                subFields = filter.SubFields;
            }
            NtsGeometry g = SpatialOf(filter);
            if (g != null)
                spatial = PreparedGeometryFactory.Prepare(g);
        }

        /// <summary>A cursor over the given rows, in that order.</summary>
        internal Cursor(GdbTable table, List<int> oids)
        {
            this.table = table;
            this.oids = oids;
        }

        internal static Cursor ForInsert(GdbTable table)
        {
            table.SyncOid();
            Cursor c = new Cursor(table, new List<int>());
            c.pending = new List<PendingRow>();
            return c;
        }

        /// <summary>The NTS geometry of a spatial filter, or null when the filter has none.</summary>
        internal static NtsGeometry SpatialOf(IQueryFilter filter)
        {
            ISpatialFilter sf = filter as ISpatialFilter;
            return sf == null || sf.Geometry == null ? null : GeometryConvert.ToNts(sf.Geometry);
        }

        public IRow NextRow()
        {
            while (queue.Count == 0 && !done)
                Fetch();
            if (queue.Count > 0)
                return queue.Dequeue();
            CloseWriteConnection();
            return null;
        }

        public IFeature NextFeature()
        {
            return (IFeature)NextRow();
        }

        public object InsertFeature(IFeatureBuffer buffer)
        {
            if (pending == null)
                throw new InvalidOperationException("Not an insert cursor.");
            int oid = table.NextOid();
            pending.Add(table.Snapshot((Row)buffer, oid));
            return oid;
        }

        public void UpdateFeature(IFeature obj)
        {
            Row row = (Row)obj;
            if (row.Table != table || row.Oid <= 0)
            {
                row.Table.StoreRow(row);
                return;
            }
            if (writeConnection == null)
                writeConnection = table.Ws.Connect();
            table.StoreRow(row, writeConnection);
        }

        private void CloseWriteConnection()
        {
            if (writeConnection != null)
            {
                writeConnection.Dispose();
                writeConnection = null;
            }
        }

        public void Flush()
        {
            CloseWriteConnection();
            if (pending == null || pending.Count == 0)
                return;
            table.InsertRows(pending);
            pending.Clear();
        }

        private string SelectList()
        {
            string cols = table.OidExpr + " AS __oid";
            if (table.ShapeIndex >= 0)
                cols += ", " + Db.Q(table.FieldList.get_Field(table.ShapeIndex).Name) + " AS __shape";
            string sub = subFields == null ? "" : subFields.Trim();
            return "SELECT " + cols + ", " + (sub.Length == 0 || sub == "*" ? "*" : sub) + " FROM " + Db.Q(table.TableName);
        }

        private void Fetch()
        {
            if (oids != null)
            {
                List<int> chunk = oids.Skip(oidPos).Take(OidChunk).ToList();
                oidPos += chunk.Count;
                if (chunk.Count == 0)
                {
                    done = true;
                    return;
                }
                string sql = SelectList() + " WHERE " + table.OidExpr + " IN (" + string.Join(",", chunk) + ")";
                Dictionary<int, Row> byOid = Read(sql).ToDictionary(r => r.Oid);
                foreach (int oid in chunk)
                {
                    Row r;
                    if (byOid.TryGetValue(oid, out r))
                        queue.Enqueue(r);
                }
                return;
            }
            string page = SelectList() + " WHERE " + table.OidExpr + " > @p0" + (where == null ? "" : " AND (" + where + ")")
                + " ORDER BY " + table.OidExpr + " LIMIT " + PageSize;
            List<Row> rows = Read(page, last);
            if (rows.Count < PageSize)
                done = true;
            if (rows.Count > 0)
                last = rows[rows.Count - 1].Oid;
            foreach (Row r in rows)
            {
                if (spatial == null || Passes((Feature)r))
                    queue.Enqueue(r);
            }
        }

        private bool Passes(Feature f)
        {
            if (f.Wkb == null)
                return false;
            return spatial.Intersects(GeometryConvert.ToNts(f.Shape));
        }

        private List<Row> Read(string sql, params object[] args)
        {
            List<Row> rows = new List<Row>();
            using (SQLiteConnection c = table.Ws.Connect())
            using (SQLiteCommand cmd = Db.Cmd(c, sql, args))
            using (SQLiteDataReader r = cmd.ExecuteReader())
            {
                int first = table.ShapeIndex >= 0 ? 2 : 1;
                int[] map = new int[r.FieldCount];
                for (int i = 0; i < map.Length; i++)
                {
                    int idx = i < first ? -1 : table.FieldList.FindField(r.GetName(i));
                    map[i] = idx == table.OidIndex || idx == table.ShapeIndex ? -1 : idx;
                }
                while (r.Read())
                {
                    Row row = table.NewRow(Convert.ToInt32(r.GetValue(0)));
                    if (first == 2)
                        ((Feature)row).Wkb = r.IsDBNull(1) ? null : r.GetValue(1) as byte[];
                    for (int i = first; i < map.Length; i++)
                    {
                        int idx = map[i];
                        if (idx < 0)
                            continue;
                        object raw;
                        try
                        {
                            raw = r.GetValue(i);
                        }
                        catch (Exception)
                        {
                            // a stored text the provider cannot read as the declared type
                            raw = DBNull.Value;
                        }
                        row.Values[idx] = Db.FromDb(raw, table.FieldList.get_Field(idx).Type);
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }
    }
}
