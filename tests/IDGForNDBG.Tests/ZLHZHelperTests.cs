/*
 * Tests ZLHZHelper against small file-geodatabase fixtures built through TestData, with every
 * polygon a rectangle placed by Rect relative to one shared base point. The first test runs the
 * full Execute path on a project and waits for its background threads. It then finds the SQLite
 * result file through the helper's private TempDBPath field and reads the ZLHZ table with
 * ReadRows. The second test calls the private PressGXGC on a hand-made union layer and checks
 * which pieces end up in the parameter's PcList. Both tests compare rows as joined strings in a
 * sorted order, so the order in which rows are produced does not matter.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using KGIS.Framework.AE;
using Kingo.PluginServiceInterface;
using Kingo.PluginServiceInterface.Model;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace IDGForNDBG.Tests
{
    public class ZLHZHelperTests
    {
        /// <summary>
        /// Field specs for DLTBGXGC in TestData's name:type form. BGQCZCSXM is among them, so a
        /// record can carry its own value, as H2 does below.
        /// </summary>
        private static readonly string[] GxgcFields = { "BGXW:S", "BGQTBBSM:S", "BGHTBBSM:S", "BGQDLBM:S", "BGHDLBM:S", "BGQCZCSXM:S", "BGHCZCSXM:S", "TBBGMJ:D" };
        private const double X = 39500000, Y = 4000000;

        private static string Rect(double x, double y, double w, double h)
        {
            // Builds a ring of four corners that closes on the first one, offset from the base
            // point. InvariantCulture keeps dots as decimal separators on any locale. For example,
            // Rect(0, 100, 50, 100) spans x 39500000 to 39500050 and y 4000100 to 4000200.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "POLYGON(({0} {1}, {2} {1}, {2} {3}, {0} {3}, {0} {1}))", X + x, Y + y, X + x + w, Y + y + h);
        }

        /// <summary>
        /// One ZLHZ record. MJ is the area of one piece, and ZMJ repeats the whole record's TBBGMJ
        /// on each of its pieces, as the first test expects.
        /// </summary>
        private class Row
        {
            public string BGHTBBSM, BGQTBBSM, BGQCZCSXM, IsIntersect;
            public double MJ, ZMJ;
        }

        private static List<Row> ReadRows(string dbPath)
        {
            var rows = new List<Row>();
            using (var conn = new SQLiteConnection("Data Source=" + dbPath.Replace('\\', '/')))
            {
                conn.Open();
                using (var cmd = new SQLiteCommand("select BGHTBBSM,BGQTBBSM,BGQCZCSXM,MJ,IsIntersect,ZMJ from ZLHZ", conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        rows.Add(new Row() { BGHTBBSM = reader.GetString(0), BGQTBBSM = reader.GetString(1), BGQCZCSXM = reader.GetString(2), MJ = reader.GetDouble(3), IsIntersect = reader.GetString(4), ZMJ = reader.GetDouble(5) });
                }
            }
            return rows;
        }

        [Fact]
        public void Execute_SplitsEachChangeRecordByTheStartOfYearCZCDYD_PiecesAddUpToTBBGMJ()
        {
            ProjectInfo prj = TestData.NewProject();
            // Start of year: one town/village polygon (202) over the left 60 m of H1 and all of H2.
            IFeatureClass czc = TestData.CreatePolygonClass(TestData.Open(prj.JCKPath), "CZCDYD", "BSM:S", "CZCLX:S", "CZCMC:S");
            TestData.Insert(czc, Rect(0, 0, 60, 200), "BSM", "C1", "CZCLX", "202", "CZCMC", "镇");
            IFeatureClass gxgc = TestData.CreatePolygonClass(TestData.Open(prj.ZLDatabase), "DLTBGXGC", GxgcFields);
            TestData.Insert(gxgc, Rect(0, 0, 100, 100), "BGXW", "1", "BGQTBBSM", "Q1", "BGHTBBSM", "H1", "BGQDLBM", "0103", "BGHDLBM", "0101", "TBBGMJ", 9990.0);
            TestData.Insert(gxgc, Rect(0, 100, 50, 100), "BGXW", "1", "BGQTBBSM", "Q2", "BGHTBBSM", "H2", "BGQDLBM", "0201", "BGHDLBM", "0101", "BGQCZCSXM", "203A", "TBBGMJ", 5003.5);

            // As Program.Exe runs it: Execute, then wait for the KGIS thread manager.
            var helper = new ZLHZHelper();
            helper.Execute(new IDGParameter() { PrjInfo = prj, ExeZLHZ = true });
            // Execute hands its work to the KGIS thread manager, so the table is read only after
            // the active count drops to zero.
            while (KGIS.Framework.ThreadManager.ThreadManager.Instance.ActiveCount > 0)
                Thread.Sleep(50);

            // The SQLite path is held only in a private instance field, so it is read through
            // reflection.
            string dbPath = (string)typeof(ZLHZHelper).GetField("TempDBPath", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(helper);
            // Sorting puts H1's uncovered piece, whose BGQCZCSXM is empty, before its 202 piece,
            // which fixes the order of rows[0] to rows[2].
            List<Row> rows = ReadRows(dbPath).OrderBy(r => r.BGHTBBSM).ThenBy(r => r.BGQCZCSXM).ToList();
            // H2 was stored with 203A but comes out as 202, because the CZCLX of the covering
            // start-of-year polygon replaces it.
            Assert.Equal(new[] { "H1||0|9990", "H1|202|1|9990", "H2|202|1|5003.5" }, rows.Select(r => r.BGHTBBSM + "|" + r.BGQCZCSXM + "|" + r.IsIntersect + "|" + r.ZMJ));
            Assert.Equal(9990.0, rows.Where(r => r.BGHTBBSM == "H1").Sum(r => r.MJ), 2);
            // The town polygon covers x 0 to 60 of H1's 100 m width, so that piece gets 9990 × 0.6
            // = 5994, within 0.05. The uncovered row holds the remaining 3996.
            Assert.InRange(rows[1].MJ, 9990.0 * 0.6 - 0.05, 9990.0 * 0.6 + 0.05);
            // H2 lies wholly inside the town polygon, so its single piece keeps the full 5003.5.
            Assert.Equal(5003.5, rows[2].MJ, 2);
            Assert.Equal("Q1", rows[0].BGQTBBSM);
        }

        [Fact]
        public void PressGXGC_KeepsBlankAnd203NonConstructionPiecesOfTheChunk()
        {
            // A union output as ZLHZ makes it: DLTBGXGC's fields, then DLTBGX201's (CZCDYD's).
            IWorkspace ws = TestData.NewWorkspace(TestData.NewDir(), "TempGDB.gdb");
            // The FID_ fields follow union output, where -1 marks a piece with no feature from
            // that input.
            IFeatureClass union = TestData.CreatePolygonClass(ws, "GXGC_CZCUnion", "FID_DLTBGXGC:I", "BGHTBBSM:S", "BGQTBBSM:S", "BGQDLBM:S", "BGQCZCSXM:S", "TBBGMJ:D", "FID_DLTBGX201:I", "CZCLX:S");
            TestData.Insert(union, Rect(0, 0, 10, 10), "FID_DLTBGXGC", 1, "BGHTBBSM", "built", "BGQDLBM", "0702", "BGQCZCSXM", "203", "TBBGMJ", 100.0, "FID_DLTBGX201", 1, "CZCLX", "202");
            TestData.Insert(union, Rect(10, 0, 10, 10), "FID_DLTBGXGC", 2, "BGHTBBSM", "field", "BGQDLBM", "0101", "BGQCZCSXM", "203", "TBBGMJ", 100.0, "FID_DLTBGX201", 1, "CZCLX", "202");
            TestData.Insert(union, Rect(20, 0, 10, 10), "FID_DLTBGXGC", 3, "BGHTBBSM", "blank", "BGQDLBM", "0101", "TBBGMJ", 100.0, "FID_DLTBGX201", -1);
            TestData.Insert(union, Rect(30, 0, 10, 10), "FID_DLTBGXGC", 4, "BGHTBBSM", "city", "BGQDLBM", "0101", "BGQCZCSXM", "201", "TBBGMJ", 100.0, "FID_DLTBGX201", -1);
            TestData.Insert(union, Rect(40, 0, 10, 10), "FID_DLTBGXGC", -1, "FID_DLTBGX201", 1, "CZCLX", "202");
            TestData.Insert(union, Rect(50, 0, 10, 10), "FID_DLTBGXGC", 9, "BGHTBBSM", "other chunk", "BGQDLBM", "0101", "TBBGMJ", 100.0, "FID_DLTBGX201", -1);

            // OidList names the chunk's features. The expected result holds nothing from the
            // CZCDYD-only piece or from "other chunk".
            var parm = new ZLHZHelper.CalcAreaParm()
            {
                StrUnionLayer = GeoDBAPI.SerialzedPersist(new FeatureLayerClass() { FeatureClass = union }),
                OidList = new List<int>() { 1, 2, 3, 4 },
                PcList = new List<ZLHZHelper.PCModel>()
            };
            typeof(ZLHZHelper).GetMethod("PressGXGC", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new ZLHZHelper(), new object[] { parm });

            // Two pieces are dropped: "built" (BGQDLBM 0702 under 202) and "city" (201,
            // uncovered). "field" under 202 is kept with IsIntersect 1. "blank", with no CZCDYD
            // cover, is kept with an empty BGQCZCSXM and 0.
            Assert.Equal(new[] { "blank||0", "field|202|1" }, parm.PcList.Select(m => m.BGHTBBSM + "|" + m.BGQCZCSXM + "|" + m.IsIntersect).OrderBy(s => s));
        }
    }
}
