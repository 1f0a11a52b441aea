/*
 * Runs GDDB_IDGHelper on a small project through both thread managers and checks the GDDBGX rows
 * it writes. NewGddbProject builds start-of-year DLTB and GDDB, an increment DLTBGX, and a GDDBGX
 * holding one stale row. The first test supplies the year-end DLTB_NMK; the second leaves it out,
 * so the helper has to build it. GddbgxByBsm reads the results keyed by BSM.
 */
using ESRI.ArcGIS.Geodatabase;
using Kingo.PluginServiceInterface;
using Kingo.PluginServiceInterface.Model;
using Kingo.ThreadManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace IDGForNDBG.Tests
{
    public class GDDB_IDGHelperTests
    {
        private static readonly string[] DltbFields = { "BSM:S", "DLBM:S", "ZLDWDM:S", "TBMJ:D", "KCMJ:D" };
        private static readonly string[] GddbFields = { "BSM:S", "ZLDWDM:S", "GDDB:S", "LYD:S", "KCDLMJ:D", "TBDLMJ:D" };

        /// <summary>
        /// Start of year: parcels A (0101), B (0201), C (0102) side by side, grade polygons on A and C;
        /// the increment DLTBGX holds D, which replaces C.
        /// </summary>
        private static ProjectInfo NewGddbProject()
        {
            ProjectInfo prj = TestData.NewProject("地类图斑=DLTB", "耕地等别=GDDB");
            IWorkspace jc = TestData.Open(prj.JCKPath), zl = TestData.Open(prj.ZLDatabase);
            IFeatureClass dltb = TestData.CreatePolygonClass(jc, "DLTB", DltbFields);
            TestData.Insert(dltb, TestData.Square(0, 0, 100), "BSM", "A", "DLBM", "0101", "TBMJ", 10000.0, "KCMJ", 100.0);
            TestData.Insert(dltb, TestData.Square(100, 0, 100), "BSM", "B", "DLBM", "0201", "TBMJ", 10000.0, "KCMJ", 0.0);
            TestData.Insert(dltb, TestData.Square(200, 0, 100), "BSM", "C", "DLBM", "0102", "TBMJ", 10000.0, "KCMJ", 200.0);
            IFeatureClass gddb = TestData.CreatePolygonClass(jc, "GDDB", GddbFields);
            TestData.Insert(gddb, TestData.Square(0, 0, 100), "BSM", "GA", "GDDB", "3");
            TestData.Insert(gddb, TestData.Square(200, 0, 100), "BSM", "GC", "GDDB", "5");
            // D sits exactly on C's square with a new land class and KCMJ.
            TestData.Insert(TestData.CreatePolygonClass(zl, "DLTBGX", DltbFields), TestData.Square(200, 0, 100), "BSM", "D", "DLBM", "0103", "TBMJ", 10000.0, "KCMJ", 300.0);
            // GDDBGX gets GXSJ as an extra field and one far-off row at 900, which neither test
            // expects to survive.
            TestData.Insert(TestData.CreatePolygonClass(zl, "GDDBGX", GddbFields.Concat(new[] { "GXSJ:T" }).ToArray()), TestData.Square(900, 0, 10), "BSM", "stale");
            return prj;
        }

        private static Dictionary<string, IFeature> GddbgxByBsm(ProjectInfo prj)
        {
            IFeatureClass gx = ((IFeatureWorkspace)TestData.Open(prj.ZLDatabase)).OpenFeatureClass("GDDBGX");
            var rows = new Dictionary<string, IFeature>();
            // Recycling is off, so each NextFeature returns its own object and the stored features
            // stay usable after the loop.
            IFeatureCursor cursor = gx.Search(null, false);
            IFeature f;
            while ((f = cursor.NextFeature()) != null)
                rows.Add((string)f.get_Value(gx.FindField("BSM")), f);
            return rows;
        }

        [Fact]
        public void ExeGDDB_ThroughThreadManager2_FillsGDDBGXFromTheYearEndParcels()
        {
            ProjectInfo prj = NewGddbProject();
            IFeatureClass nmk = TestData.CreatePolygonClass(TestData.Open(prj.NMDatabase), "DLTB_NMK", DltbFields);
            TestData.Insert(nmk, TestData.Square(0, 0, 100), "BSM", "A", "DLBM", "0101", "TBMJ", 10000.0, "KCMJ", 100.0);
            TestData.Insert(nmk, TestData.Square(100, 0, 100), "BSM", "B", "DLBM", "0201", "TBMJ", 10000.0, "KCMJ", 0.0);
            TestData.Insert(nmk, TestData.Square(200, 0, 100), "BSM", "D", "DLBM", "0103", "TBMJ", 10000.0, "KCMJ", 300.0);
            // E lies east of every grade polygon.
            TestData.Insert(nmk, TestData.Square(300, 0, 100), "BSM", "E", "DLBM", "0101", "TBMJ", 10000.0, "KCMJ", 50.0);

            // As Program.Exe queues it.
            IDGParameter idgPar = new IDGParameter() { PrjInfo = prj, ExeGDDB = true };
            ThreadManager2 tm = new ThreadManager2();
            var gddb = new GDDB_IDGHelper();
            TaskInfo tk = new TaskInfo();
            tk.Parameter = new TaskParameter();
            tk.Parameter.Data = idgPar;
            tk.ExeFun = gddb.ExeGDDB;
            tm.AddTask(tk);
            // The reads follow ExeTask with no wait, so the test relies on ExeTask finishing the
            // task before it returns.
            tm.ExeTask();

            var rows = GddbgxByBsm(prj);
            // B is left out and the stale row is gone.
            Assert.Equal(new[] { "A", "D", "E" }, new SortedSet<string>(rows.Keys));
            IFeature a = rows["A"], d = rows["D"], e = rows["E"];
            int lyd = a.Fields.FindField("LYD"), kcdlmj = a.Fields.FindField("KCDLMJ"), tbdlmj = a.Fields.FindField("TBDLMJ");
            // LYD takes the GDDB value of the grade polygon under each parcel: A gets 3 from GA, D
            // gets 5 from GC on the square C had, and E, under no polygon, gets DBNull.
            Assert.Equal("3", a.get_Value(lyd));
            Assert.Equal("5", d.get_Value(lyd));
            Assert.Equal(DBNull.Value, e.get_Value(lyd));
            // KCDLMJ and TBDLMJ come from the parcel's KCMJ and TBMJ.
            Assert.Equal(300.0, d.get_Value(kcdlmj));
            Assert.Equal(10000.0, a.get_Value(tbdlmj));
            // GXSJ is the last day of the year before the current one.
            Assert.Equal(new DateTime(DateTime.Now.Year - 1, 12, 31), a.get_Value(a.Fields.FindField("GXSJ")));
        }

        [Fact]
        public void ExeGDDB_WithoutDLTB_NMK_ErasesTheIncrementFromTheStartOfYearParcels()
        {
            ProjectInfo prj = NewGddbProject();

            // As test2 runs it: queued on the KGIS thread manager.
            new GDDB_IDGHelper().Execute(new IDGParameter() { PrjInfo = prj, ExeGDDB = true });
            // Waits until the KGIS thread manager has no active task before reading the layers.
            while (KGIS.Framework.ThreadManager.ThreadManager.Instance.ActiveCount > 0)
                Thread.Sleep(50);

            IFeatureClass nmk = ((IFeatureWorkspace)TestData.Open(prj.NMDatabase)).OpenFeatureClass("DLTB_NMK");
            // The helper has written DLTB_NMK itself: the three start-of-year parcels minus the
            // DLTBGX footprint over C leave two.
            Assert.Equal(2, nmk.FeatureCount(null));
            // Only A reaches GDDBGX, since GC no longer lies under any parcel and B is left out as
            // in the first test.
            Assert.Equal(new[] { "A" }, new SortedSet<string>(GddbgxByBsm(prj).Keys));
        }
    }
}
