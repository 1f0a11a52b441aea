// Part of the ArcObjects stand-in (stubs/ESRI.ArcGIS): a plain replacement that lets the
// project's code run; it is not ArcGIS. Fields and field lists.
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>A field. AliasName defaults to Name; Editable defaults to true (an OID field is never editable).</summary>
    public class FieldClass : IField
    {
        private string aliasName;
        private bool editable = true;

        public string Name { get; set; }

        public string AliasName
        {
            get { return string.IsNullOrEmpty(aliasName) ? Name : aliasName; }
            set { aliasName = value; }
        }

        public esriFieldType Type { get; set; }

        public int Length { get; set; }

        public bool Editable
        {
            get { return editable && Type != esriFieldType.esriFieldTypeOID; }
            set { editable = value; }
        }

        /// <summary>
        /// GeometryType and SpatialReference sit on the field itself here; in ArcObjects a field
        /// reaches them through its GeometryDef, and field properties are set through IFieldEdit
        /// (Name_2 and the like), not on IField.
        /// </summary>
        public esriGeometryType GeometryType { get; set; }

        public ISpatialReference SpatialReference { get; set; }

        internal static FieldClass CopyOf(IField f)
        {
            return new FieldClass
            {
                Name = f.Name,
                AliasName = f.AliasName,
                Type = f.Type,
                Length = f.Length,
                Editable = f.Editable,
                GeometryType = f.GeometryType,
                SpatialReference = f.SpatialReference,
            };
        }
    }

    /// <summary>A field list. Names are found case-insensitively; -1 when absent.</summary>
    public class FieldsClass : IFields
    {
        private readonly List<IField> fields = new List<IField>();

        public int FieldCount { get { return fields.Count; } }

        public IField get_Field(int index)
        {
            return fields[index];
        }

        public int FindField(string name)
        {
            if (name == null)
                return -1;
            name = name.Trim();
            for (int i = 0; i < fields.Count; i++)
            {
                if (string.Equals(fields[i].Name, name, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        public int FindFieldByAliasName(string name)
        {
            if (name == null)
                return -1;
            for (int i = 0; i < fields.Count; i++)
            {
                if (string.Equals(fields[i].AliasName, name, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        public void AddField(IField field)
        {
            fields.Add(field);
        }
    }
}
