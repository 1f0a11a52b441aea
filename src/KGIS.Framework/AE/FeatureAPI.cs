/*
 * Runs geometry operations on ArcObjects shapes by converting them to NetTopologySuite, working
 * there, and converting the result back with the first input's spatial reference. The
 * ArcObjects-facing methods delegate to the NTS overloads Intersection, Difference, Union and
 * Parts. These snap overlays to the shared Precision grid and then trim the result with
 * OfDimension, so an overlay returns only parts of the intended dimension. Identify queries a
 * feature class with an optionally buffered filter shape, and MergeFeature, SplitLineAtPoint and
 * GetEqual build on the same conversion helpers.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using NetTopologySuite.Algorithm.Distance;
using NetTopologySuite.Geometries;
using NetTopologySuite.LinearReferencing;
using NetTopologySuite.Operation.Linemerge;
using NetTopologySuite.Operation.OverlayNG;
using System.Collections.Generic;
using System.Linq;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace KGIS.Framework.AE
{
    /// <summary>
    /// 图形操作（NTS）。叠加与合并都在 0.0001 的格网上做（ArcGIS 的默认 XY 分辨率），
    /// 所以相邻的结果共用完全相同的边界，不会出现碎片。GP 操作（GeoprocessorHelper）也用这里的方法。
    /// </summary>
    public static class FeatureAPI
    {
        /// <summary>叠加与合并所用的精度：0.0001。</summary>
        public static readonly PrecisionModel Precision = new PrecisionModel(10000);

        /// <summary>判断"相同""在点上"所用的容差：0.001。</summary>
        public const double Tolerance = 0.001;

        /// <summary>layer 中与 geometry 的距离不超过 tolerance 的要素。</summary>
        public static List<IFeature> Identify(IGeometry geometry, IFeatureLayer layer, double tolerance)
        {
            // A positive tolerance buffers the shape in NTS so that nearby features also intersect
            // it; a point with tolerance 0.5 becomes a disc of radius 0.5. A tolerance of zero or
            // less uses the shape as given.
            IGeometry filterGeometry = tolerance > 0 ? GeometryConvert.FromNts(Nts(geometry).Buffer(tolerance), geometry.SpatialReference) : geometry;
            ISpatialFilter filter = new SpatialFilterClass() { Geometry = filterGeometry, SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects };
            List<IFeature> result = new List<IFeature>();
            // The cursor is non-recycling, so each IFeature added to the list stays a distinct
            // object after the loop fetches the next one.
            IFeatureCursor cursor = layer.FeatureClass.Search(filter, false);
            IFeature feature;
            while ((feature = cursor.NextFeature()) != null)
                result.Add(feature);
            return result;
        }

        /// <summary>layer（要素图层）中与 geometry 相交的要素。</summary>
        public static List<IFeature> Identify2(IGeometry geometry, ILayer layer)
        {
            // Throws InvalidCastException when layer is not an IFeatureLayer.
            return Identify(geometry, (IFeatureLayer)layer, 0);
        }

        /// <summary>
        /// b 落在 a 上：b 的每个节点到 a（面取其边界）的距离都不超过 Tolerance。
        /// 调用处两个方向各判断一次，即两图形相同。
        /// </summary>
        public static bool GetEqual(IGeometry a, IGeometry b)
        {
            NtsGeometry ga = Nts(a), gb = Nts(b);
            // Two empty shapes count as equal; an empty shape and a non-empty one never do.
            if (ga.IsEmpty || gb.IsEmpty)
                return ga.IsEmpty && gb.IsEmpty;
            // A polygon is measured through its outline, so a vertex of b inside a but away from
            // a's edges is not counted as lying on a.
            if (ga is IPolygonal)
                ga = ga.Boundary;
            // Only vertices of gb are measured against ga, so the test is one-directional: a short
            // segment lying along a long line passes, and the reverse does not.
            return new DiscreteHausdorffDistance(gb, ga).OrientedDistance() <= Tolerance;
        }

        /// <summary>
        /// 把各要素的图形合并到第一个要素的 Shape 上（只在内存里，不 Store：调用处只读合并后的图形，
        /// 其余要素也不删），返回第一个要素；列表为空时返回 null。
        /// </summary>
        public static IFeature MergeFeature(List<IFeature> features)
        {
            // A null or empty list yields null.
            if (features == null || features.Count == 0)
                return null;
            IFeature first = features[0];
            // Only the first feature's Shape is replaced; its spatial reference is read before the
            // assignment and reused for the union result.
            first.Shape = GeometryConvert.FromNts(Union(features.Select(f => Nts(f.Shape))), first.Shape.SpatialReference);
            return first;
        }

        /// <summary>
        /// 在点处打断线：点在线内部（距线不超过 Tolerance、离两端都超过 Tolerance）时返回前后两段，否则只返回原线。
        /// </summary>
        public static List<IPolyline> SplitLineAtPoint(IPoint point, IPolyline polyline)
        {
            NtsGeometry line = Nts(polyline);
            NtsGeometry p = Nts(point);
            LengthIndexedLine indexed = new LengthIndexedLine(line);
            // Project returns the distance along the line to the nearest point. For a point beside
            // a 100-long line at 30, at is 30 and the pieces run 0–30 and 30–100.
            double at = indexed.Project(p.Coordinate);
            // A point farther than Tolerance from the line, or within Tolerance of either end,
            // returns the original polyline alone, so a split never produces a near-zero piece.
            if (line.Distance(p) > Tolerance || at <= indexed.StartIndex + Tolerance || at >= indexed.EndIndex - Tolerance)
                return new List<IPolyline>() { polyline };
            return new List<IPolyline>()
            {
                (IPolyline)GeometryConvert.FromNts(indexed.ExtractLine(indexed.StartIndex, at), polyline.SpatialReference),
                (IPolyline)GeometryConvert.FromNts(indexed.ExtractLine(at, indexed.EndIndex), polyline.SpatialReference),
            };
        }

        /// <summary>a 减去 b，维数同 a。</summary>
        public static IGeometry Difference(IGeometry a, IGeometry b)
        {
            // The result takes a's spatial reference; b's spatial reference is not consulted.
            return GeometryConvert.FromNts(Difference(Nts(a), Nts(b)), a.SpatialReference);
        }

        /// <summary>a 与 b 的交，维数取两者中较低的（面与面得面，线与面得线）。</summary>
        public static IGeometry InterSect(IGeometry a, IGeometry b)
        {
            return GeometryConvert.FromNts(Intersection(Nts(a), Nts(b)), a.SpatialReference);
        }

        public static bool IsInterSect(IGeometry a, IGeometry b)
        {
            // Tests at full coordinate precision, without the Precision grid used by the overlays.
            return Nts(a).Intersects(Nts(b));
        }

        /// <summary>图形拆成各部分（每个面连同其内环、每条线、每个点）。</summary>
        public static List<IGeometry> DissolveGeometryByRing(IGeometry geometry)
        {
            // Multi-part shapes and nested collections are flattened through Parts, and each part
            // keeps the input's spatial reference.
            return Parts(Nts(geometry)).Select(g => GeometryConvert.FromNts(g, geometry.SpatialReference)).ToList();
        }

        // ---- 在 NTS 图形上的同一套算法，GeoprocessorHelper 也调用 ----

        public static NtsGeometry Nts(IGeometry geometry)
        {
            return GeometryConvert.ToNts(geometry);
        }

        public static NtsGeometry Intersection(NtsGeometry a, NtsGeometry b)
        {
            // The result is cut to the lower input dimension. Two polygons sharing only an edge
            // overlay to a line, which OfDimension drops, so the result is an empty polygon.
            return OfDimension(OverlayNG.Overlay(a, b, NetTopologySuite.Operation.Overlay.SpatialFunction.Intersection, Precision), System.Math.Min((int)a.Dimension, (int)b.Dimension));
        }

        public static NtsGeometry Difference(NtsGeometry a, NtsGeometry b)
        {
            // The result keeps a's dimension, so lower-dimensional leftovers of the overlay are
            // discarded.
            return OfDimension(OverlayNG.Overlay(a, b, NetTopologySuite.Operation.Overlay.SpatialFunction.Difference, Precision), (int)a.Dimension);
        }

        /// <summary>合并成一个图形（面合并成面，线在交点处打断并去重）。</summary>
        public static NtsGeometry Union(IEnumerable<NtsGeometry> geometries)
        {
            // Null and empty inputs are ignored; if none remain, the result is an empty
            // GeometryCollection from a default factory.
            List<NtsGeometry> list = geometries.Where(g => g != null && !g.IsEmpty).ToList();
            if (list.Count == 0)
                return NetTopologySuite.NtsGeometryServices.Instance.CreateGeometryFactory().CreateGeometryCollection();
            // The highest input dimension decides what survives, so mixing polygons and lines
            // keeps only the polygon area.
            int dimension = list.Max(g => (int)g.Dimension);
            // BuildGeometry packs the list into one geometry with the first item's factory, and
            // UnaryUnionNG dissolves it on the Precision grid so that shared edges collapse.
            return OfDimension(UnaryUnionNG.Union(list[0].Factory.BuildGeometry(list), Precision), dimension);
        }

        /// <summary>线首尾相接处连成一条（节点上只有两条线时），返回连好的各条线。</summary>
        public static List<LineString> MergeLines(NtsGeometry lines)
        {
            LineMerger merger = new LineMerger();
            merger.Add(lines);
            // Each maximal chain comes back as one LineString.
            return merger.GetMergedLineStrings().Cast<LineString>().ToList();
        }

        /// <summary>图形的各部分：每个面、每条线、每个点。</summary>
        public static List<NtsGeometry> Parts(NtsGeometry g)
        {
            List<NtsGeometry> parts = new List<NtsGeometry>();
            // A simple geometry has one component, itself, so a lone Polygon yields a one-item
            // list. Nested collections are recursed into, so a MultiPolygon inside a
            // GeometryCollection still yields single polygons.
            for (int i = 0; i < g.NumGeometries; i++)
            {
                NtsGeometry part = g.GetGeometryN(i);
                if (part is GeometryCollection)
                    parts.AddRange(Parts(part));
                else if (!part.IsEmpty)
                    parts.Add(part);
            }
            return parts;
        }

        /// <summary>只留下 dimension 维的部分（2 面、1 线、0 点）。</summary>
        private static NtsGeometry OfDimension(NtsGeometry g, int dimension)
        {
            // A geometry that already has the wanted dimension is returned unchanged unless it is
            // a plain GeometryCollection. Such a collection's Dimension is the highest among its
            // members, so it may still hold lower-dimensional parts and must be filtered.
            if ((int)g.Dimension == dimension && !(g is GeometryCollection && g.GetType() == typeof(GeometryCollection)))
                return g;
            List<NtsGeometry> parts = Parts(g).Where(p => (int)p.Dimension == dimension).ToList();
            if (parts.Count > 0)
                return g.Factory.BuildGeometry(parts);
            // With no matching parts the result is an empty shape of the requested dimension,
            // never null.
            return dimension == 2 ? g.Factory.CreatePolygon() : dimension == 1 ? (NtsGeometry)g.Factory.CreateLineString() : g.Factory.CreatePoint();
        }
    }
}
