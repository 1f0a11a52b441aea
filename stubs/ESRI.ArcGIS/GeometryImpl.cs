// Part of the ArcObjects stand-in (stubs/ESRI.ArcGIS): a plain replacement that lets the
// project's code run; it is not ArcGIS. A geometry is a NetTopologySuite geometry with the
// spatial reference it belongs to.
using System;
using System.Collections.Generic;
using System.Linq;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;
using NetTopologySuite.Geometries;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>A spatial reference is known by its name only.</summary>
    public class SpatialReferenceClass : ISpatialReference
    {
        /// <summary>
        /// Built from a name alone; ArcObjects builds spatial references through
        /// SpatialReferenceEnvironment, and they carry factory codes, domains and tolerances
        /// besides a name.
        /// </summary>
        public SpatialReferenceClass(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>The bridge between the stand-in's geometries and NetTopologySuite's.</summary>
    public static class GeometryConvert
    {
        /// <summary>The NTS geometry inside g (not a copy); null for null.</summary>
        public static NtsGeometry ToNts(IGeometry g)
        {
            if (g == null)
                return null;
            GeometryWrapper w = g as GeometryWrapper;
            if (w == null)
                throw new ArgumentException("Not a geometry of the ArcObjects stand-in: " + g.GetType().FullName);
            return w.Nts;
        }

        /// <summary>Wraps g (not a copy) with the spatial reference sr; null for null.</summary>
        public static IGeometry FromNts(NtsGeometry g, ISpatialReference sr)
        {
            if (g == null)
                return null;
            switch (KindOf(g))
            {
                case esriGeometryType.esriGeometryPoint:
                    return new PointWrapper(g, sr);
                case esriGeometryType.esriGeometryPolyline:
                    return new PolylineWrapper(g, sr);
                case esriGeometryType.esriGeometryPolygon:
                    return new PolygonWrapper(g, sr);
                default:
                    return new GeometryWrapper(g, sr);
            }
        }

        internal static esriGeometryType KindOf(NtsGeometry g)
        {
            if (g is Point)
                return esriGeometryType.esriGeometryPoint;
            if (g is ILineal)
                return esriGeometryType.esriGeometryPolyline;
            if (g is IPolygonal)
                return esriGeometryType.esriGeometryPolygon;
            // A MultiPoint falls through to esriGeometryNull here; ArcObjects has its own
            // esriGeometryMultipoint type, which this stub's enum lacks.
            if (g is GeometryCollection && !(g is MultiPoint) && !g.IsEmpty)
            {
                // a mixed collection (e.g. from an overlay) counts by its highest dimension
                if (g.Dimension == Dimension.Surface)
                    return esriGeometryType.esriGeometryPolygon;
                if (g.Dimension == Dimension.Curve)
                    return esriGeometryType.esriGeometryPolyline;
            }
            return esriGeometryType.esriGeometryNull;
        }

        /// <summary>The parts of g of the class's kind: polygons for a polygon class, lines for a line class.</summary>
        internal static NtsGeometry Normalize(NtsGeometry g, esriGeometryType classType)
        {
            if (g == null)
                return null;
            GeometryFactory f = g.Factory;
            if (classType == esriGeometryType.esriGeometryPolygon && !(g is IPolygonal))
            {
                List<Polygon> parts = new List<Polygon>();
                Collect(g, parts);
                if (parts.Count == 0)
                    return f.CreatePolygon();
                return parts.Count == 1 ? (NtsGeometry)parts[0] : f.CreateMultiPolygon(parts.ToArray());
            }
            if (classType == esriGeometryType.esriGeometryPolyline && !(g is ILineal))
            {
                List<LineString> parts = new List<LineString>();
                Collect(g, parts);
                if (parts.Count == 0)
                    return f.CreateLineString();
                return parts.Count == 1 ? (NtsGeometry)parts[0] : f.CreateMultiLineString(parts.ToArray());
            }
            return g;
        }

        private static void Collect<T>(NtsGeometry g, List<T> parts) where T : NtsGeometry
        {
            if (g is T)
            {
                if (!g.IsEmpty)
                    parts.Add((T)g);
                return;
            }
            if (g is GeometryCollection)
            {
                for (int i = 0; i < g.NumGeometries; i++)
                    Collect(g.GetGeometryN(i), parts);
            }
        }

        internal static NtsGeometry Empty(esriGeometryType type)
        {
            GeometryFactory f = NetTopologySuite.NtsGeometryServices.Instance.CreateGeometryFactory();
            switch (type)
            {
                case esriGeometryType.esriGeometryPoint:
                    return f.CreatePoint();
                case esriGeometryType.esriGeometryPolyline:
                    return f.CreateLineString();
                case esriGeometryType.esriGeometryPolygon:
                    return f.CreatePolygon();
                default:
                    return f.CreateGeometryCollection();
            }
        }
    }

    internal class GeometryWrapper : IGeometry
    {
        internal GeometryWrapper(NtsGeometry g, ISpatialReference sr)
        {
            Nts = g;
            SpatialReference = sr;
        }

        internal NtsGeometry Nts { get; private set; }

        public ISpatialReference SpatialReference { get; private set; }

        public bool IsEmpty { get { return Nts.IsEmpty; } }

        public esriGeometryType GeometryType { get { return GeometryConvert.KindOf(Nts); } }

        public override string ToString()
        {
            return Nts.ToString();
        }
    }

    internal class PointWrapper : GeometryWrapper, IPoint
    {
        internal PointWrapper(NtsGeometry g, ISpatialReference sr) : base(g, sr)
        {
        }

        public double X { get { return ((Point)Nts).X; } }

        public double Y { get { return ((Point)Nts).Y; } }
    }

    internal class PolylineWrapper : GeometryWrapper, IPolyline, IPointCollection
    {
        internal PolylineWrapper(NtsGeometry g, ISpatialReference sr) : base(g, sr)
        {
        }

        public int PointCount { get { return Nts.NumPoints; } }

        public IPoint FromPoint
        {
            get
            {
                LineString first = Lines().FirstOrDefault();
                return first == null ? null : new PointWrapper(first.StartPoint, SpatialReference);
            }
        }

        private IEnumerable<LineString> Lines()
        {
            List<LineString> lines = new List<LineString>();
            Collect(Nts, lines);
            return lines;
        }

        private static void Collect(NtsGeometry g, List<LineString> lines)
        {
            if (g is LineString)
            {
                if (!g.IsEmpty)
                    lines.Add((LineString)g);
            }
            else if (g is GeometryCollection)
            {
                for (int i = 0; i < g.NumGeometries; i++)
                    Collect(g.GetGeometryN(i), lines);
            }
        }
    }

    internal class PolygonWrapper : GeometryWrapper, IPolygon, IPointCollection
    {
        internal PolygonWrapper(NtsGeometry g, ISpatialReference sr) : base(g, sr)
        {
        }

        public int PointCount { get { return Nts.NumPoints; } }
    }
}
