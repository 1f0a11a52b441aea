// Part of the ArcObjects stand-in (stubs/ESRI.ArcGIS): a plain replacement that lets the
// project's code run; it is not ArcGIS. Rows, features and feature buffers.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geometry;
using NetTopologySuite.LinearReferencing;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    internal class Row : IRow
    {
        internal readonly GdbTable Table;
        internal readonly FieldsClass FieldList;
        internal readonly object[] Values;
        internal readonly bool[] Dirty;
        /// <summary>The OID; -1 for a buffer that is not stored.</summary>
        internal int Oid;

        internal Row(GdbTable table, int oid)
        {
            Table = table;
            FieldList = table.FieldList;
            Values = new object[FieldList.FieldCount];
            for (int i = 0; i < Values.Length; i++)
                Values[i] = DBNull.Value;
            Dirty = new bool[Values.Length];
            Oid = oid;
        }

        public IFields Fields { get { return FieldList; } }

        public int OID { get { return Oid; } }

        public virtual object get_Value(int index)
        {
            if (index == Table.OidIndex)
                return Oid > 0 ? (object)Oid : DBNull.Value;
            return Values[index];
        }

        public virtual void set_Value(int index, object value)
        {
            IField field = FieldList.get_Field(index);
            if (!field.Editable)
                throw new COMException("The field " + field.Name + " is not editable.");
            Values[index] = Db.Coerce(value, field);
            Dirty[index] = true;
        }

        public void Store()
        {
            Table.StoreRow(this);
        }
    }

    internal class Feature : Row, IFeature, IFeatureBuffer, IFeatureEdit
    {
        /// <summary>
        /// A fixed tolerance in map units for the split point's distance from the line and from its
        /// ends; ArcObjects takes tolerances from the spatial reference.
        /// </summary>
        private const double Tolerance = 0.001;
        private IGeometry shape;
        internal byte[] Wkb;
        internal bool ShapeDirty;

        internal Feature(GdbTable table, int oid) : base(table, oid)
        {
        }

        /// <summary>The stored geometry; an empty one of the class's type when the shape is null.</summary>
        public IGeometry Shape
        {
            get
            {
                if (shape == null)
                {
                    NtsGeometry g = Wkb != null ? Db.FromWkb(Wkb) : GeometryConvert.Empty(Table.GeometryType);
                    shape = GeometryConvert.FromNts(g, Table.SR);
                }
                return shape;
            }
            set
            {
                shape = value;
                Wkb = null;
                ShapeDirty = true;
            }
        }

        public IGeometry ShapeCopy
        {
            get
            {
                IGeometry g = Shape;
                return GeometryConvert.FromNts(GeometryConvert.ToNts(g).Copy(), g.SpatialReference ?? Table.SR);
            }
        }

        /// <summary>The shape to write, or null for a null shape.</summary>
        internal IGeometry ShapeForWrite
        {
            get { return shape != null || Wkb != null ? Shape : null; }
        }

        public override object get_Value(int index)
        {
            if (index == Table.ShapeIndex)
                return Shape;
            return base.get_Value(index);
        }

        public override void set_Value(int index, object value)
        {
            if (index == Table.ShapeIndex)
            {
                Shape = value as IGeometry;
                return;
            }
            base.set_Value(index, value);
        }

        /// <summary>
        /// Splits this polyline at the point: this feature keeps the part before the point, a new
        /// feature with the same attributes gets the rest. Returns both.
        /// </summary>
        public object Split(IGeometry point)
        {
            if (Table.GeometryType != esriGeometryType.esriGeometryPolyline)
                throw new NotSupportedException("The stand-in splits polylines only.");
            NtsGeometry line = GeometryConvert.ToNts(Shape);
            NtsGeometry p = GeometryConvert.ToNts(point);
            if (line.IsEmpty || p == null || p.IsEmpty)
                throw new COMException("The split point or the line is empty.");
            LengthIndexedLine indexed = new LengthIndexedLine(line);
            double at = indexed.Project(p.Coordinate);
            if (line.Distance(p) > Tolerance || at <= indexed.StartIndex + Tolerance || at >= indexed.EndIndex - Tolerance)
                throw new COMException("The point does not split the line.");
            NtsGeometry first = indexed.ExtractLine(indexed.StartIndex, at);
            NtsGeometry rest = indexed.ExtractLine(at, indexed.EndIndex);
            Shape = GeometryConvert.FromNts(first, Table.SR);
            Table.StoreRow(this);
            int newOid = Table.CopyRow(Oid, GeometryConvert.FromNts(rest, Table.SR));
            return new List<IFeature> { this, (IFeature)Table.GetRow(newOid) };
        }
    }
}
