// Part of the ArcObjects stand-in (stubs/ESRI.ArcGIS): a plain replacement that lets the
// project's code run; it is not ArcGIS. Table copy, field checking and table sorting.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>
    /// Copies the rows of a table or feature class (with the filter) into a new table of the
    /// output workspace, with the given fields; a feature class stays a feature class.
    /// </summary>
    public class FeatureDataConverterClass : IFeatureDataConverter
    {
        public object ConvertTable(IDatasetName inputDatasetName, IQueryFilter inputQueryFilter, IDatasetName outputDatasetName, IFields outputFields, string configKey, int flushInterval, int parentHWND)
        {
            GdbTable input = GdbTable.Load(GdbWorkspace.Open(inputDatasetName.WorkspaceName.PathName), inputDatasetName.Name);
            GdbWorkspace outWs = GdbWorkspace.Open(outputDatasetName.WorkspaceName.PathName);
            esriGeometryType geometryType = esriGeometryType.esriGeometryNull;
            ISpatialReference sr = null;
            for (int i = 0; i < outputFields.FieldCount; i++)
            {
                IField f = outputFields.get_Field(i);
                if (f.Type == esriFieldType.esriFieldTypeGeometry)
                {
                    geometryType = f.GeometryType != esriGeometryType.esriGeometryNull ? f.GeometryType : input.GeometryType;
                    sr = f.SpatialReference ?? input.SR;
                }
            }
            GdbTable output = outWs.CreateClass(outputDatasetName.Name, outputFields, geometryType, sr, input.IsFeatureClass ? input.Alias : null);

            // each output column takes the input field of its name, or of its place in the list
            // when the output fields are the input's, renamed by a field checker
            bool samePlaces = outputFields.FieldCount == input.FieldList.FieldCount;
            Dictionary<int, int> map = new Dictionary<int, int>();
            foreach (int o in output.DataFields)
            {
                string name = output.FieldList.get_Field(o).Name;
                int i = input.FieldList.FindField(name);
                if (i < 0 && samePlaces)
                {
                    int place = outputFields.FindField(name);
                    if (place >= 0 && input.FieldList.get_Field(place).Type == outputFields.get_Field(place).Type)
                        i = place;
                }
                if (i >= 0 && i != input.OidIndex && i != input.ShapeIndex)
                    map[o] = i;
            }

            output.SyncOid();
            int batch = flushInterval > 0 ? flushInterval : 1000;
            List<PendingRow> pending = new List<PendingRow>();
            Cursor cursor = new Cursor(input, inputQueryFilter);
            IRow row;
            while ((row = cursor.NextRow()) != null)
            {
                Feature buffer = null;
                Row target = output.IsFeatureClass ? (buffer = new Feature(output, -1)) : new Row(output, -1);
                foreach (var pair in map)
                {
                    object v = ((Row)row).Values[pair.Value];
                    target.Values[pair.Key] = v is DBNull ? v : Db.Coerce(v, output.FieldList.get_Field(pair.Key));
                }
                if (buffer != null && row is Feature)
                    buffer.Shape = ((Feature)row).ShapeForWrite;
                pending.Add(output.Snapshot(target, output.NextOid()));
                if (pending.Count >= batch)
                {
                    output.InsertRows(pending);
                    pending.Clear();
                }
            }
            output.InsertRows(pending);
            return null;
        }
    }

    /// <summary>Gives a copy of the fields whose names are valid SQLite column names; no errors.</summary>
    public class FieldCheckerClass : IFieldChecker
    {
        public IWorkspace InputWorkspace { set { } }

        public IWorkspace ValidateWorkspace { set { } }

        public void Validate(IFields fields, out IEnumFieldError error, out IFields fixedFields)
        {
            error = null;
            FieldsClass result = new FieldsClass();
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < fields.FieldCount; i++)
            {
                FieldClass f = FieldClass.CopyOf(fields.get_Field(i));
                string alias = f.AliasName;
                f.Name = ValidName(f.Name);
                string name = f.Name;
                for (int n = 1; !names.Add(name); n++)
                    name = f.Name + "_" + n;
                f.Name = name;
                f.AliasName = alias;
                result.AddField(f);
            }
            fixedFields = result;
        }

        private static string ValidName(string name)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char ch in name ?? "")
                sb.Append(char.IsLetterOrDigit(ch) || ch == '_' ? ch : '_');
            if (sb.Length == 0 || char.IsDigit(sb[0]))
                sb.Insert(0, 'F');
            return sb.ToString();
        }
    }

    /// <summary>Sorts a table's rows by the fields (SQL ORDER BY); Rows gives them in that order.</summary>
    public class TableSortClass : ITableSort
    {
        private GdbTable table;
        private string fields;
        private readonly Dictionary<string, bool> ascending = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private List<int> sorted;

        public ITable Table
        {
            set { table = (GdbTable)value; sorted = null; }
        }

        public string Fields
        {
            set { fields = value; sorted = null; }
        }

        public void set_Ascending(string field, bool value)
        {
            ascending[field.Trim()] = value;
            sorted = null;
        }

        public void Sort(object trackCancel)
        {
            List<string> order = new List<string>();
            foreach (string part in (fields ?? "").Split(','))
            {
                string name = part.Trim();
                if (name.Length == 0)
                    continue;
                bool asc;
                if (!ascending.TryGetValue(name, out asc))
                    asc = true;
                order.Add(Db.Q(name) + (asc ? " ASC" : " DESC"));
            }
            sorted = table.SortedOids(string.Join(", ", order));
        }

        public ICursor Rows
        {
            get
            {
                if (sorted == null)
                    Sort(null);
                return new Cursor(table, sorted);
            }
        }
    }
}
