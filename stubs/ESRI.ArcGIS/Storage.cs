// Part of the ArcObjects stand-in (stubs/ESRI.ArcGIS): a plain replacement that lets the
// project's code run; it is not ArcGIS. How workspaces, tables and values sit in SQLite.
//
// A workspace path ending in ".gdb" is a folder holding one SQLite file, gdb.sqlite; any other
// path (.sqlite, .db, .mdb) is the SQLite file itself. A table or feature class is a SQLite
// table: OBJECTID INTEGER PRIMARY KEY, one column per field, and for a feature class SHAPE (WKB
// BLOB) with SHAPE_Length (lines and polygons) and SHAPE_Area (polygons). Two metadata tables:
//   GDB_Items (Name, AliasName, GeometryType, SpatialReference) - one row per table or class
//     the stand-in created; GeometryType 0 = a plain table.
//   GDB_Fields (TableName, FieldName, AliasName, FieldType, Length) - type and alias of each
//     field the stand-in created (OBJECTID and the SHAPE columns are implied).
// A column with no GDB_Fields row (e.g. added by plain SQL) takes its type from its declared
// SQLite type; a table with no GDB_Items row is a plain table.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using ESRI.ArcGIS.Geometry;
using NetTopologySuite.IO;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    internal static class Db
    {
        internal const string GdbFileName = "gdb.sqlite";
        internal const string ItemsTable = "GDB_Items";
        internal const string FieldsTable = "GDB_Fields";
        internal const string OidName = "OBJECTID";
        internal const string ShapeName = "SHAPE";
        internal const string LengthName = "SHAPE_Length";
        internal const string AreaName = "SHAPE_Area";
        internal const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>The path with '\' turned to '/' where '/' is the separator (native SQLite needs it).</summary>
        internal static string NativePath(string path)
        {
            if (path == null)
                return null;
            if (Path.DirectorySeparatorChar == '/')
                path = path.Replace('\\', '/');
            return path;
        }

        internal static string TrimPath(string path)
        {
            path = (path ?? "").Trim();
            while (path.Length > 1 && (path.EndsWith("\\") || path.EndsWith("/")))
                path = path.Substring(0, path.Length - 1);
            return path;
        }

        /// <summary>parent + name, joined with the separator parent already uses.</summary>
        internal static string Combine(string parent, string name)
        {
            parent = TrimPath(parent);
            if (parent.Length == 0)
                return name;
            char sep = parent.IndexOf('\\') >= 0 && parent.IndexOf('/') < 0 ? '\\' : Path.DirectorySeparatorChar;
            return parent + sep + name;
        }

        internal static bool IsGdbPath(string path)
        {
            return TrimPath(path).EndsWith(".gdb", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The SQLite file of the workspace at path (native form).</summary>
        internal static string SqliteFileOf(string path)
        {
            string p = NativePath(TrimPath(path));
            return IsGdbPath(path) ? Path.Combine(p, GdbFileName) : p;
        }

        internal static SQLiteConnection Open(string file, bool create = false)
        {
            SQLiteConnectionStringBuilder b = new SQLiteConnectionStringBuilder();
            b.DataSource = file;
            b.Pooling = false;
            b.FailIfMissing = !create;
            b.BusyTimeout = 60000;
            b.DefaultTimeout = 60;
            b.SyncMode = SynchronizationModes.Off;
            SQLiteConnection c = new SQLiteConnection(b.ConnectionString);
            c.Open();
            return c;
        }

        internal static string Q(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }

        internal static SQLiteCommand Cmd(SQLiteConnection c, string sql, params object[] args)
        {
            SQLiteCommand cmd = c.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < args.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            return cmd;
        }

        internal static int Exec(SQLiteConnection c, string sql, params object[] args)
        {
            using (SQLiteCommand cmd = Cmd(c, sql, args))
                return cmd.ExecuteNonQuery();
        }

        internal static object Scalar(SQLiteConnection c, string sql, params object[] args)
        {
            using (SQLiteCommand cmd = Cmd(c, sql, args))
                return cmd.ExecuteScalar();
        }

        internal static bool TableExists(SQLiteConnection c, string name)
        {
            return ActualTableName(c, name) != null;
        }

        /// <summary>The stored spelling of a table name (names are case-insensitive), or null.</summary>
        internal static string ActualTableName(SQLiteConnection c, string name)
        {
            return Scalar(c, "SELECT name FROM sqlite_master WHERE type='table' AND name=@p0 COLLATE NOCASE", name) as string;
        }

        internal static void EnsureMeta(SQLiteConnection c)
        {
            Exec(c, "CREATE TABLE IF NOT EXISTS " + ItemsTable + " (Name TEXT NOT NULL COLLATE NOCASE PRIMARY KEY, AliasName TEXT, GeometryType INTEGER NOT NULL DEFAULT 0, SpatialReference TEXT)");
            Exec(c, "CREATE TABLE IF NOT EXISTS " + FieldsTable + " (TableName TEXT NOT NULL COLLATE NOCASE, FieldName TEXT NOT NULL COLLATE NOCASE, AliasName TEXT, FieldType INTEGER NOT NULL, Length INTEGER NOT NULL DEFAULT 0, PRIMARY KEY (TableName, FieldName))");
        }

        internal static bool IsMetaTable(string name)
        {
            return string.Equals(name, ItemsTable, StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, FieldsTable, StringComparison.OrdinalIgnoreCase)
                || name.StartsWith("sqlite_", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Removes a table's metadata rows (when it is dropped or made anew).</summary>
        internal static void DeleteMeta(SQLiteConnection c, string table)
        {
            if (!TableExists(c, ItemsTable))
                return;
            Exec(c, "DELETE FROM " + ItemsTable + " WHERE Name=@p0", table);
            Exec(c, "DELETE FROM " + FieldsTable + " WHERE TableName=@p0", table);
        }

        internal static void WriteFieldMeta(SQLiteConnection c, string table, IField f)
        {
            Exec(c, "INSERT OR REPLACE INTO " + FieldsTable + " (TableName, FieldName, AliasName, FieldType, Length) VALUES (@p0, @p1, @p2, @p3, @p4)",
                table, f.Name, f.AliasName, (int)f.Type, f.Length);
        }

        internal static string DeclaredType(esriFieldType t)
        {
            switch (t)
            {
                case esriFieldType.esriFieldTypeSmallInteger:
                case esriFieldType.esriFieldTypeInteger:
                case esriFieldType.esriFieldTypeOID:
                    return "INTEGER";
                case esriFieldType.esriFieldTypeSingle:
                case esriFieldType.esriFieldTypeDouble:
                    return "REAL";
                case esriFieldType.esriFieldTypeGeometry:
                    return "BLOB";
                default:
                    // strings, and dates as 'yyyy-MM-dd HH:mm:ss'
                    return "TEXT";
            }
        }

        /// <summary>The field type of a column that has no metadata, from its declared SQLite type.</summary>
        internal static esriFieldType FromDeclared(string declared, out int length)
        {
            length = 0;
            string d = (declared ?? "").ToUpperInvariant();
            int open = d.IndexOf('(');
            if (open >= 0)
            {
                int close = d.IndexOf(')', open);
                string inner = close > open ? d.Substring(open + 1, close - open - 1).Split(',')[0].Trim() : "";
                int.TryParse(inner, out length);
            }
            if (d.Contains("INT"))
                return d.StartsWith("SMALLINT") ? esriFieldType.esriFieldTypeSmallInteger : esriFieldType.esriFieldTypeInteger;
            if (d.Contains("CHAR") || d.Contains("CLOB") || d.Contains("TEXT"))
                return esriFieldType.esriFieldTypeString;
            if (d.Contains("DATE") || d.Contains("TIME"))
                return esriFieldType.esriFieldTypeDate;
            if (d.Contains("REAL") || d.Contains("FLOA") || d.Contains("DOUB") || d.Contains("NUM") || d.Contains("DEC"))
                return esriFieldType.esriFieldTypeDouble;
            return esriFieldType.esriFieldTypeString;
        }

        /// <summary>A value as read from SQLite, turned into the field's .NET type; NULL is DBNull.</summary>
        internal static object FromDb(object raw, esriFieldType t)
        {
            if (raw == null || raw is DBNull)
                return DBNull.Value;
            try
            {
                switch (t)
                {
                    case esriFieldType.esriFieldTypeString:
                        if (raw is string || raw is byte[])
                            return raw;
                        if (raw is DateTime)
                            return ((DateTime)raw).ToString(DateFormat, CultureInfo.InvariantCulture);
                        return Convert.ToString(raw, CultureInfo.InvariantCulture);
                    case esriFieldType.esriFieldTypeOID:
                        return Convert.ToInt32(raw, CultureInfo.InvariantCulture);
                    case esriFieldType.esriFieldTypeSmallInteger:
                    case esriFieldType.esriFieldTypeInteger:
                        {
                            if (raw is string && ((string)raw).Trim().Length == 0)
                                return DBNull.Value;
                            long l = raw is string ? (long)Math.Round(double.Parse((string)raw, CultureInfo.InvariantCulture)) : Convert.ToInt64(raw, CultureInfo.InvariantCulture);
                            if (t == esriFieldType.esriFieldTypeSmallInteger && l >= short.MinValue && l <= short.MaxValue)
                                return (short)l;
                            if (l >= int.MinValue && l <= int.MaxValue)
                                return (int)l;
                            return l;
                        }
                    case esriFieldType.esriFieldTypeSingle:
                        if (raw is string && ((string)raw).Trim().Length == 0)
                            return DBNull.Value;
                        return Convert.ToSingle(raw, CultureInfo.InvariantCulture);
                    case esriFieldType.esriFieldTypeDouble:
                        if (raw is string && ((string)raw).Trim().Length == 0)
                            return DBNull.Value;
                        return Convert.ToDouble(raw, CultureInfo.InvariantCulture);
                    case esriFieldType.esriFieldTypeDate:
                        {
                            if (raw is DateTime)
                                return raw;
                            string s = Convert.ToString(raw, CultureInfo.InvariantCulture).Trim();
                            DateTime d;
                            if (DateTime.TryParseExact(s, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)
                                || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)
                                || DateTime.TryParse(s, out d))
                                return d;
                            return DBNull.Value;
                        }
                    default:
                        return raw;
                }
            }
            catch (FormatException)
            {
                return raw;
            }
            catch (OverflowException)
            {
                return raw;
            }
            catch (InvalidCastException)
            {
                return raw;
            }
        }

        /// <summary>A value given to set_Value, turned into the field's .NET type (as a COM VARIANT would be).</summary>
        internal static object Coerce(object v, IField field)
        {
            esriFieldType t = field.Type;
            if (v == null || v is DBNull)
                return DBNull.Value;
            string s = v as string;
            if (s != null && t != esriFieldType.esriFieldTypeString && s.Trim().Length == 0)
                return DBNull.Value;
            switch (t)
            {
                case esriFieldType.esriFieldTypeString:
                    if (s != null)
                        return s;
                    if (v is DateTime)
                        return Convert.ToString(v, CultureInfo.CurrentCulture);
                    return Convert.ToString(v, CultureInfo.InvariantCulture);
                case esriFieldType.esriFieldTypeSmallInteger:
                case esriFieldType.esriFieldTypeInteger:
                    {
                        long l;
                        if (s != null)
                            l = long.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out l) ? l : (long)Math.Round(ParseDouble(s));
                        else if (v is double || v is float || v is decimal)
                            l = (long)Math.Round(Convert.ToDouble(v, CultureInfo.InvariantCulture));
                        else
                            l = Convert.ToInt64(v, CultureInfo.InvariantCulture);
                        if (t == esriFieldType.esriFieldTypeSmallInteger)
                            return checked((short)l);
                        return checked((int)l);
                    }
                case esriFieldType.esriFieldTypeSingle:
                    return s != null ? (float)ParseDouble(s) : Convert.ToSingle(v, CultureInfo.InvariantCulture);
                case esriFieldType.esriFieldTypeDouble:
                    return s != null ? ParseDouble(s) : Convert.ToDouble(v, CultureInfo.InvariantCulture);
                case esriFieldType.esriFieldTypeDate:
                    {
                        if (v is DateTime)
                            return v;
                        if (s == null)
                            return Convert.ToDateTime(v, CultureInfo.InvariantCulture);
                        DateTime d;
                        if (DateTime.TryParse(s, out d) || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                            return d;
                        throw new FormatException("The value '" + s + "' is not a date (field " + field.Name + ").");
                    }
                case esriFieldType.esriFieldTypeOID:
                    throw new InvalidOperationException("The OID field " + field.Name + " cannot be set.");
                default:
                    return v;
            }
        }

        private static double ParseDouble(string s)
        {
            double d;
            if (double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)
                || double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out d))
                return d;
            throw new FormatException("The value '" + s + "' is not a number.");
        }

        /// <summary>A field value as handed to SQLite.</summary>
        internal static object ToDb(object v)
        {
            if (v == null)
                return DBNull.Value;
            if (v is DateTime)
                return ((DateTime)v).ToString(DateFormat, CultureInfo.InvariantCulture);
            if (v is float)
                return (double)(float)v;
            return v;
        }

        internal static byte[] ToWkb(NtsGeometry g)
        {
            return new WKBWriter().Write(g);
        }

        internal static NtsGeometry FromWkb(byte[] wkb)
        {
            return new WKBReader().Read(wkb);
        }
    }

    /// <summary>A shape ready to be written: WKB (null for a null or empty shape), length and area.</summary>
    internal class ShapeData
    {
        internal byte[] Wkb;
        internal double Length;
        internal double Area;

        internal static ShapeData Of(IGeometry shape, esriGeometryType classType)
        {
            ShapeData d = new ShapeData();
            NtsGeometry g = GeometryConvert.ToNts(shape);
            g = GeometryConvert.Normalize(g, classType);
            if (g == null || g.IsEmpty)
                return d;
            d.Wkb = Db.ToWkb(g);
            d.Length = g.Length;
            d.Area = g.Area;
            return d;
        }
    }
}
