/*
 * Computes ellipsoidal area for NTS geometries whose coordinates are Gauss-Krüger plane metres.
 * Calculate chooses the ellipsoid constants and a false easting once, from the first coordinate's
 * X. Sum then walks polygons and collections, and RingArea converts each vertex with
 * Projection.ToGeodetic before summing trapezoid areas from Ellipsoid.ZoneArea. All rings of one
 * geometry share that single projection.
 */
using System;
using NetTopologySuite.Geometries;

namespace KGIS.Framework.AE.GaussCalculate
{
    /// <summary>
    /// 椭球面积：各顶点由高斯-克吕格平面坐标反算为大地经纬度 B/L，再用土地调查的椭球梯形面积公式累加。
    /// </summary>
    internal static class GaussArea
    {
        /// <summary>
        /// geometry 的椭球面积（平方米）。
        /// 面积只取决于各点到中央经线的距离，与中央经线是哪一条无关（绕地轴转动不改变面积），
        /// 所以只需东伪偏移：500000，X 坐标带带号（X &gt;= 1000000，如 39500000）时再加 带号*1000000；
        /// 这与空间参考名称（..._CM_117E 为 500000，..._Zone_39 为 39500000）一致，而且名称不带带号时也对。
        /// </summary>
        internal static double Calculate(Geometry geometry, Spheroid spheroid)
        {
            // A null or empty geometry has zero area.
            if (geometry == null || geometry.IsEmpty)
                return 0;
            Ellipsoid ellipsoid = Ellipsoid.Of(spheroid);
            // Only the first coordinate sets the zone, so parts lying in another zone are still
            // computed with this false easting.
            Projection projection = Projection.From(geometry.Coordinate.X, ellipsoid);
            return Sum(geometry, projection, ellipsoid);
        }

        private static double Sum(Geometry geometry, Projection projection, Ellipsoid ellipsoid)
        {
            Polygon polygon = geometry as Polygon;
            if (polygon != null)
            {
                if (polygon.IsEmpty)
                    return 0;
                // Holes are subtracted from the shell; RingArea returns absolute values, so ring
                // orientation does not matter.
                double area = RingArea(polygon.ExteriorRing.Coordinates, projection, ellipsoid);
                foreach (LinearRing hole in polygon.InteriorRings)
                    area -= RingArea(hole.Coordinates, projection, ellipsoid);
                return area;
            }
            GeometryCollection collection = geometry as GeometryCollection;
            if (collection != null)
            {
                double area = 0;
                for (int i = 0; i < collection.NumGeometries; i++)
                    area += Sum(collection.GetGeometryN(i), projection, ellipsoid);
                return area;
            }
            // Points, lines and any other geometry types contribute zero.
            return 0;
        }

        /// <summary>
        /// 环的面积：逐边 Lm * (F(B2) - F(B1)) 求和取绝对值，F 为赤道到纬度 B、经差 1 弧度的椭球梯形面积。
        /// L 取相对中央经线的经差（闭合环中常数项相消）。
        /// </summary>
        private static double RingArea(Coordinate[] coordinates, Projection projection, Ellipsoid ellipsoid)
        {
            int n = coordinates.Length;
            // Fewer than three coordinates cannot enclose any area.
            if (n < 3)
                return 0;
            double[] l = new double[n];
            double[] f = new double[n];
            for (int i = 0; i < n; i++)
            {
                double b;
                projection.ToGeodetic(coordinates[i].X, coordinates[i].Y, out b, out l[i]);
                f[i] = ellipsoid.ZoneArea(b);
            }
            double sum = 0;
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;   // 首尾相同时最后一条边为零
                // This is the trapezoid rule on longitude: each edge adds its mean longitude
                // difference times the change in F. An edge from l = 0.01 to l = 0.03 with F
                // rising by 2 adds 0.02 × 2 = 0.04.
                sum += (l[i] + l[j]) / 2 * (f[j] - f[i]);
            }
            // The absolute value gives clockwise and counter-clockwise rings the same positive
            // area.
            return Math.Abs(sum);
        }

        /// <summary>
        /// Holds the semi-major axis A and the first eccentricity squared E2, plus series
        /// coefficients computed once in the constructor, so ZoneArea needs only a few sines.
        /// </summary>
        private class Ellipsoid
        {
            public double A;
            public double E2;
            private double _b2, _ca, _cb, _cc, _cd, _ce;

            public static Ellipsoid Of(Spheroid spheroid)
            {
                switch (spheroid)
                {
                    case Spheroid.Beijing1954: return new Ellipsoid(6378245, 1 / 298.3);
                    case Spheroid.Xian1980: return new Ellipsoid(6378140, 1 / 298.257);
                    case Spheroid.Wgs1984: return new Ellipsoid(6378137, 1 / 298.257223563);
                    // Cgcs2000, and any value not listed above, gets the CGCS2000 constants; these
                    // differ from WGS84 only in the last digits of the flattening.
                    default: return new Ellipsoid(6378137, 1 / 298.257222101);
                }
            }

            private Ellipsoid(double a, double f)
            {
                A = a;
                // e² = f(2 − f); for f = 1/298.257222101 this gives about 0.00669.
                E2 = f * (2 - f);
                double b = a * (1 - f);
                _b2 = b * b;
                double e2 = E2, e4 = e2 * e2, e6 = e4 * e2, e8 = e6 * e2;
                // These are the coefficients of a series in e² up to e⁸. Multiplied by b² in
                // ZoneArea, they give the zone area per radian of longitude.
                _ca = 1 + 3.0 / 6 * e2 + 30.0 / 80 * e4 + 35.0 / 112 * e6 + 630.0 / 2304 * e8;
                _cb = 1.0 / 6 * e2 + 15.0 / 80 * e4 + 21.0 / 112 * e6 + 420.0 / 2304 * e8;
                _cc = 3.0 / 80 * e4 + 7.0 / 112 * e6 + 180.0 / 2304 * e8;
                _cd = 1.0 / 112 * e6 + 45.0 / 2304 * e8;
                _ce = 5.0 / 2304 * e8;
            }

            /// <summary>
            /// 赤道到纬度 b（弧度）、经差 1 弧度的椭球梯形面积
            /// </summary>
            public double ZoneArea(double b)
            {
                // At b = 0 every sine is zero, so F is 0 at the equator; F is odd in b, so
                // southern latitudes give negative values.
                return _b2 * (_ca * Math.Sin(b) - _cb * Math.Sin(3 * b) + _cc * Math.Sin(5 * b)
                    - _cd * Math.Sin(7 * b) + _ce * Math.Sin(9 * b));
            }
        }

        private class Projection
        {
            private double _falseEasting;
            private Ellipsoid _ellipsoid;

            public static Projection From(double firstX, Ellipsoid ellipsoid)
            {
                Projection projection = new Projection { _ellipsoid = ellipsoid };
                // An X of 1,000,000 or more carries a zone prefix: 39,512,345 gives zone 39 and a
                // false easting of 39,500,000, while 512,345 gives zone 0 and 500,000.
                int zone = firstX >= 1000000 ? (int)Math.Floor(firstX / 1000000) : 0;
                projection._falseEasting = zone * 1000000.0 + 500000;
                return projection;
            }

            /// <summary>
            /// 平面坐标（x 东、y 北，比例因子 1）反算纬度 b 与相对中央经线的经差 l（弧度）
            /// </summary>
            public void ToGeodetic(double x, double y, out double b, out double l)
            {
                double a = _ellipsoid.A, e2 = _ellipsoid.E2;
                double ep2 = e2 / (1 - e2);
                double e4 = e2 * e2, e6 = e4 * e2;
                // mu is the rectifying latitude found from the northing; y is taken directly as
                // the meridian arc length, with no false northing or scale factor removed.
                double mu = y / (a * (1 - e2 / 4 - 3 * e4 / 64 - 5 * e6 / 256));
                double sq = Math.Sqrt(1 - e2);
                double e1 = (1 - sq) / (1 + sq);
                double e1_2 = e1 * e1, e1_3 = e1_2 * e1, e1_4 = e1_3 * e1;
                // phi1 is the footpoint latitude, the latitude whose meridian arc length equals y.
                double phi1 = mu + (3 * e1 / 2 - 27 * e1_3 / 32) * Math.Sin(2 * mu)
                    + (21 * e1_2 / 16 - 55 * e1_4 / 32) * Math.Sin(4 * mu)
                    + (151 * e1_3 / 96) * Math.Sin(6 * mu)
                    + (1097 * e1_4 / 512) * Math.Sin(8 * mu);
                double sin1 = Math.Sin(phi1), cos1 = Math.Cos(phi1), tan1 = Math.Tan(phi1);
                double c1 = ep2 * cos1 * cos1;
                double t1 = tan1 * tan1;
                double w = 1 - e2 * sin1 * sin1;
                double n1 = a / Math.Sqrt(w);
                double r1 = a * (1 - e2) / (w * Math.Sqrt(w));
                // d is the offset east of the central meridian in units of the prime vertical
                // radius; an X below the false easting gives a negative d and a negative l.
                double d = (x - _falseEasting) / n1;
                double d2 = d * d, d3 = d2 * d, d4 = d3 * d, d5 = d4 * d, d6 = d5 * d;
                // This series in d corrects the footpoint latitude toward the true latitude of the
                // point.
                b = phi1 - (n1 * tan1 / r1) * (d2 / 2
                    - (5 + 3 * t1 + 10 * c1 - 4 * c1 * c1 - 9 * ep2) * d4 / 24
                    + (61 + 90 * t1 + 298 * c1 + 45 * t1 * t1 - 252 * ep2 - 3 * c1 * c1) * d6 / 720);
                // l is the longitude difference from the central meridian in radians, which is
                // enough because RingArea needs only differences.
                l = (d - (1 + 2 * t1 + c1) * d3 / 6
                    + (5 - 2 * c1 + 28 * t1 - 3 * c1 * c1 + 8 * ep2 + 24 * t1 * t1) * d5 / 120) / cos1;
            }
        }
    }
}
