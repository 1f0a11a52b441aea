/*
 * Builds a small land-survey project for the area jobs and runs CJDCQ_IDGHelper on it, checking
 * the change records, updated villages and boundary lines that the job writes. AreaProject creates
 * the start-of-year geodatabases through TestData, and its Parcel, Change, Shapefile and LineBSMs
 * helpers then add the year-end state; CJDCQ_IDGHelper2Tests uses the same helpers. Each test
 * calls New first, then adds parcels and DLTBGXGC pieces, calls Run and reads the output classes
 * with TestData.Rows. Run must come after all setup, since it returns only once the thread
 * manager's work has finished.
 */
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using Kingo.PluginServiceInterface;
using Kingo.PluginServiceInterface.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace IDGForNDBG.Tests
{
    /// <summary>
    /// Area jobs (CJDCQ, XZQ) on a small project: three areas A (0..100), B (100..200), C (200..300) of
    /// 100 x 100 with their boundary lines (A|B, B|C and the outer ring); the year-end parcels move the
    /// strip 60..100 of A into B.
    /// </summary>
    internal static class AreaProject
    {
        /// <summary>
        /// The index is the position of the square, so Villages[1] is the code of B at 100..200.
        /// </summary>
        public static readonly string[] Villages = { "3701161010010000000", "3701161010020000000", "3701161010030000000" };

        /// <summary>
        /// The project: JC.gdb holds jc (areas: BSM, code, name 村A.., MSSM, HDMC, DCMJ) and jc+"JX" (lines: A|B and B|C of
        /// type innerLine, the ring 650200); ZL.gdb
        /// the empty jc+"GX", jc+"GXGC", jc+"JXGX" and DLTBGXGC; NM.gdb DLTB_NMK (parcels with nmFields).
        /// </summary>
        public static ProjectInfo New(string layer, string jc, string code, string name, string[] codes, string innerLine, params string[] nmFields)
        {
            // Each argument is a layer=class pair, e.g. 村级调查区=CJDCQ and 村级调查区界线=CJDCQJX.
            ProjectInfo prj = TestData.NewProject(layer + "=" + jc, layer + "界线=" + jc + "JX");
            IWorkspace jcWs = TestData.Open(prj.JCKPath), zl = TestData.Open(prj.ZLDatabase), nm = TestData.Open(prj.NMDatabase);
            // Field specs are name:suffix. The same area list plus JSMJ, YSDM and GXSJ defines
            // jc+GX below, so the update layer has every start-of-year field.
            string[] area = { "BSM:S", code + ":S", name + ":S", "MSSM:S", "HDMC:S", "DCMJ:D" };
            IFeatureClass areas = TestData.CreatePolygonClass(jcWs, jc, area);
            // BSM is CODE + 1210 + the 1-based index padded to 8 digits, e.g. 370116 + 1210 +
            // 00000002 for B as the asserts expect; each square is 100 x 100, hence DCMJ 10000.
            for (int i = 0; i < 3; i++)
                TestData.Insert(areas, TestData.Square(100 * i, 0, 100), "BSM", prj.CODE + "1210" + (i + 1).ToString().PadLeft(8, '0'), code, codes[i], name, "村" + "ABC"[i], "MSSM", "00", "DCMJ", 10000.0);
            string[] line = { "BSM:S", "JXLX:S", "JXXZ:S", "JXSM:S", "BZ:S", "YSDM:S", "BGXW:S", "GXSJ:T" };
            IFeatureClass jx = CreateLineClass(jcWs, jc + "JX", line);
            // Line BSMs use 1250 where areas use 1210, giving the 3701161250 prefix checked in the
            // line tests.
            TestData.Insert(jx, "LINESTRING(100 0, 100 100)", "BSM", prj.CODE + "1250" + "00000001", "JXLX", innerLine, "JXXZ", "600001");
            TestData.Insert(jx, "LINESTRING(200 0, 200 100)", "BSM", prj.CODE + "1250" + "00000002", "JXLX", innerLine, "JXXZ", "600001");
            // The ring is one closed line of length 300 + 100 + 300 + 100 = 800 around all three
            // squares.
            TestData.Insert(jx, "LINESTRING(0 0, 300 0, 300 100, 0 100, 0 0)", "BSM", prj.CODE + "1250" + "00000003", "JXLX", "650200", "JXXZ", "600001");
            // The output classes in ZL.gdb start empty, so every row a test reads comes from the
            // job.
            TestData.CreatePolygonClass(zl, jc + "GX", area.Concat(new[] { "JSMJ:D", "YSDM:S", "GXSJ:T" }).ToArray());
            // The BGQ and BGH fields are built from code and name, so with ZLDWDM they become
            // BGQZLDWDM and BGHZLDWDM as the asserts read them.
            TestData.CreatePolygonClass(zl, jc + "GXGC", "BGQBSM:S", "BGQ" + code + ":S", "BGQ" + name + ":S", "BGQMSSM:S", "BGQHDMC:S",
                "BGHBSM:S", "BGH" + code + ":S", "BGH" + name + ":S", "BGHMSSM:S", "BGHHDMC:S", "BGMJ:D", "BGXW:S", "XZQTZLX:S");
            CreateLineClass(zl, jc + "JXGX", line);
            TestData.CreatePolygonClass(zl, "DLTBGXGC", "BGQZLDWDM:S", "BGHZLDWDM:S", "BGXW:S", "XZQTZLX:S");
            // nmFields become text fields after the fixed parcel fields, e.g. ZLDWDM and ZLDWMC
            // for villages.
            TestData.CreatePolygonClass(nm, "DLTB_NMK", new[] { "BSM:S", "DLBM:S", "TBMJ:D", "MSSM:S", "HDMC:S" }.Concat(nmFields.Select(f => f + ":S")).ToArray());
            return prj;
        }

        /// <summary>The strip x..x+width by 0..100 as WKT.</summary>
        public static string Strip(double x, double width)
        {
            // InvariantCulture keeps a dot as the decimal separator; Strip(60, 40) gives
            // POLYGON((60 0, 100 0, 100 100, 60 100, 60 0)).
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "POLYGON(({0} 0, {1} 0, {1} 100, {0} 100, {0} 0))", x, x + width);
        }

        /// <summary>A year-end parcel: the shape, TBMJ, then field name / value pairs.</summary>
        public static void Parcel(ProjectInfo prj, string wkt, double tbmj, params object[] values)
        {
            IFeatureClass nmk = ((IFeatureWorkspace)TestData.Open(prj.NMDatabase)).OpenFeatureClass("DLTB_NMK");
            // TBMJ and MSSM 00 come first, then the caller's pairs; BSM and DLBM stay unset.
            TestData.Insert(nmk, wkt, new object[] { "TBMJ", tbmj, "MSSM", "00" }.Concat(values).ToArray());
        }

        /// <summary>A DLTBGXGC piece with its XZQTZLX.</summary>
        public static void Change(ProjectInfo prj, string wkt, string xzqtzlx)
        {
            IFeatureClass gxgc = ((IFeatureWorkspace)TestData.Open(prj.ZLDatabase)).OpenFeatureClass("DLTBGXGC");
            // BGXW is always 2 and only XZQTZLX varies; the tests use 0 for a move between
            // villages, 2 for a strip leaving and 3 for a strip joining.
            TestData.Insert(gxgc, wkt, "BGXW", "2", "XZQTZLX", xzqtzlx);
        }

        /// <summary>Execute as Program's test2 calls it, then the wait for the KGIS thread manager.</summary>
        public static void Run(Action<IDGParameter> execute, IDGParameter parm)
        {
            execute(parm);
            // The loop polls every 50 ms and returns only when ActiveCount is 0, so the asserts
            // read output written by work still running after execute returns.
            while (KGIS.Framework.ThreadManager.ThreadManager.Instance.ActiveCount > 0)
                Thread.Sleep(50);
        }

        /// <summary>
        /// The boundary update after the strip 60..100 moved from A to B: the old lines A|B, B|C and the ring (0); the new
        /// A|B at 60, B|C and the outer lines of A and B (3); inner lines of type innerLine.
        /// </summary>
        public static string[] LinesAfterTheMove(string innerLine)
        {
            // Old lines: the ring of 800 and two inner lines of 100. New lines of the changed
            // villages: A 0..60 has one outer line of 100 + 60 + 60 = 220, B 60..200 has its
            // bottom and top of 140 each because its sides are inner lines, and C's outer line is
            // not part of the update.
            return new[] { "BGXW=0,JXLX=650200,SHAPE_Length=800", "BGXW=0,JXLX=" + innerLine + ",SHAPE_Length=100", "BGXW=0,JXLX=" + innerLine + ",SHAPE_Length=100",
                "BGXW=3,JXLX=650200,SHAPE_Length=140", "BGXW=3,JXLX=650200,SHAPE_Length=140", "BGXW=3,JXLX=650200,SHAPE_Length=220",
                "BGXW=3,JXLX=" + innerLine + ",SHAPE_Length=100", "BGXW=3,JXLX=" + innerLine + ",SHAPE_Length=100" };
        }

        /// <summary>Areas A, B, ... of the given shapes written as dir\dr\name.shp (with a .prj naming TestData.SR); returns its path.</summary>
        public static string Shapefile(ProjectInfo prj, string name, string code, string areaName, string[] codes, params string[] wkts)
        {
            // The shapefile goes into the dr directory under the project, which is created if
            // absent.
            string dir = System.IO.Path.Combine(prj.ProjDir, "dr");
            System.IO.Directory.CreateDirectory(dir);
            string path = System.IO.Path.Combine(dir, name + ".shp");
            // codes[i] and the i-th letter label the i-th shape, so codes needs at least as many
            // entries as wkts; the attribute keys are the caller's field names.
            NetTopologySuite.IO.Esri.Shapefile.WriteAllFeatures(Enumerable.Range(0, wkts.Length).Select(i => new NetTopologySuite.Features.Feature(new NetTopologySuite.IO.WKTReader().Read(wkts[i]),
                new NetTopologySuite.Features.AttributesTable(new Dictionary<string, object>() { { code, codes[i] }, { areaName, "村" + "ABC"[i] }, { "MSSM", "00" } }))),
                path, "PROJCS[\"" + TestData.SR.Name + "\"]", System.Text.Encoding.UTF8);
            return path;
        }

        /// <summary>Gives every start-of-year line of class jx (in JC.gdb) the BSM bsm(OID).</summary>
        public static void LineBSMs(ProjectInfo prj, string jx, Func<int, object> bsm)
        {
            IFeatureClass fc = ((IFeatureWorkspace)TestData.Open(prj.JCKPath)).OpenFeatureClass(jx);
            // The update cursor is opened without recycling, so each NextFeature returns a
            // separate feature object.
            IFeatureCursor cursor = fc.Update(null, false);
            // The loop's step writes each feature back with UpdateFeature before the next one is
            // fetched; Flush then commits the buffered updates.
            for (IFeature f; (f = cursor.NextFeature()) != null; cursor.UpdateFeature(f))
                f.set_Value(fc.FindField("BSM"), bsm(f.OID));
            cursor.Flush();
        }

        public static IFeatureClass CreateLineClass(IWorkspace ws, string name, params string[] fields)
        {
            FieldsClass list = new FieldsClass();
            // The polyline geometry field in TestData.SR is named SHAPE, which CreateFeatureClass
            // is told is the shape field.
            list.AddField(new FieldClass() { Name = "SHAPE", Type = esriFieldType.esriFieldTypeGeometry, GeometryType = esriGeometryType.esriGeometryPolyline, SpatialReference = TestData.SR });
            foreach (string f in fields)
                list.AddField(new FieldClass() { Name = f.Split(':')[0], Type = f.EndsWith(":T") ? esriFieldType.esriFieldTypeDate : esriFieldType.esriFieldTypeString, Length = 255 });
            return ((IFeatureWorkspace)ws).CreateFeatureClass(name, list, "SHAPE");
        }
    }

    // Both versions empty <cwd>\Temp\CJDCQJXGX at the start of their line step: their runs must not overlap.
    [Collection("CJDCQJXGX")]
    public class CJDCQ_IDGHelperTests
    {
        /// <summary>
        /// These tests write no BGTJ.sqlite, so a new village name is given only by its parcels'
        /// ZLDWMC.
        /// </summary>
        private static ProjectInfo NewProject()
        {
            return AreaProject.New("村级调查区", "CJDCQ", "ZLDWDM", "ZLDWMC", AreaProject.Villages, "670500", "ZLDWDM", "ZLDWMC");
        }

        private static void Parcel(ProjectInfo prj, double x, double width, int village, string name = null)
        {
            // name overrides only ZLDWMC; ZLDWDM stays that of the village index.
            AreaProject.Parcel(prj, AreaProject.Strip(x, width), width * 100,
                "ZLDWDM", AreaProject.Villages[village], "ZLDWMC", name ?? "村" + "ABC"[village]);
        }

        private static void Run(ProjectInfo prj)
        {
            AreaProject.Run(new CJDCQ_IDGHelper().Execute, new IDGParameter() { PrjInfo = prj, ExeCJDCQ = true });
        }

        /// <summary>Year-end parcels: A 0..60, the strip 60..100 moved into B, B, C (named name).</summary>
        private static void MoveStripIntoB(ProjectInfo prj, string nameOfC = null)
        {
            Parcel(prj, 0, 60, 0);
            Parcel(prj, 60, 40, 1);
            Parcel(prj, 100, 100, 1);
            Parcel(prj, 200, 100, 2, nameOfC);
            // Only the moved strip 60..100 is marked in DLTBGXGC.
            AreaProject.Change(prj, AreaProject.Strip(60, 40), "0");
        }

        [Fact]
        public void ExeCJDCQ_AsTest2RunsIt_WritesTheChangeOfTheTwoVillagesAndTheirLines()
        {
            ProjectInfo prj = NewProject();
            MoveStripIntoB(prj);

            Run(prj);

            string a = AreaProject.Villages[0], b = AreaProject.Villages[1];
            // A splits into 6000 kept and 4000 moved to B. The new BSMs ...04 and ...05 follow the
            // three start-of-year ones, and C has no row since nothing of it changed.
            Assert.Equal(new[] {
                "BGXW=2,BGQZLDWDM=" + a + ",BGHZLDWDM=" + a + ",BGQBSM=370116121000000001,BGHBSM=370116121000000004,BGMJ=6000",
                "BGXW=2,BGQZLDWDM=" + a + ",BGHZLDWDM=" + b + ",BGQBSM=370116121000000001,BGHBSM=370116121000000005,BGMJ=4000",
                "BGXW=2,BGQZLDWDM=" + b + ",BGHZLDWDM=" + b + ",BGQBSM=370116121000000002,BGHBSM=370116121000000005,BGMJ=10000" },
                TestData.Rows(prj, "CJDCQGXGC", "BGXW", "BGQZLDWDM", "BGHZLDWDM", "BGQBSM", "BGHBSM", "BGMJ"));
            // B's DCMJ of 14000 = 4000 + 10000, which equals the shape area of the merged polygon
            // 60..200.
            Assert.Equal(new[] { "ZLDWDM=" + a + ",BSM=370116121000000004,DCMJ=6000,SHAPE_Area=6000", "ZLDWDM=" + b + ",BSM=370116121000000005,DCMJ=14000,SHAPE_Area=14000" },
                TestData.Rows(prj, "CJDCQGX", "ZLDWDM", "BSM", "DCMJ", "SHAPE_Area"));
            Assert.Equal(AreaProject.LinesAfterTheMove("670500"), TestData.Rows(prj, "CJDCQJXGX", "BGXW", "JXLX", "SHAPE_Length"));
        }

        [Fact]
        public void ExeCJDCQ_ParcelUnderTwoDLTBGXGCRecords_CountsItsAreaOnce()
        {
            ProjectInfo prj = NewProject();
            Parcel(prj, 0, 100, 0);
            Parcel(prj, 100, 70, 1);
            Parcel(prj, 170, 30, 2);
            Parcel(prj, 200, 100, 2);
            // the strip 170..200 that moved from B into C: one year-end parcel, merged from two start-of-year records
            AreaProject.Change(prj, "POLYGON((170 0, 200 0, 200 50, 170 50, 170 0))", "0");
            // Two DLTBGXGC halves of 1500 each cover one parcel of 3000; the expected BGMJ of
            // 3000, not 6000, shows the area is counted once.
            AreaProject.Change(prj, "POLYGON((170 50, 200 50, 200 100, 170 100, 170 50))", "0");

            Run(prj);

            string b = AreaProject.Villages[1], c = AreaProject.Villages[2];
            Assert.Equal(new[] {
                "BGXW=2,BGQZLDWDM=" + b + ",BGHZLDWDM=" + b + ",BGMJ=7000",
                "BGXW=2,BGQZLDWDM=" + b + ",BGHZLDWDM=" + c + ",BGMJ=3000",
                "BGXW=2,BGQZLDWDM=" + c + ",BGHZLDWDM=" + c + ",BGMJ=10000" },
                TestData.Rows(prj, "CJDCQGXGC", "BGXW", "BGQZLDWDM", "BGHZLDWDM", "BGMJ"));
            // C's DCMJ of 13000 = the 3000 moved in + its own 10000.
            Assert.Equal(new[] { "ZLDWDM=" + b + ",DCMJ=7000", "ZLDWDM=" + c + ",DCMJ=13000" }, TestData.Rows(prj, "CJDCQGX", "ZLDWDM", "DCMJ"));
        }

        [Fact]
        public void ExeCJDCQ_ImportedVillagesShapefile_UpdateTheStartOfYearVillagesOnce()
        {
            ProjectInfo prj = NewProject();
            // imported: A 0..80 and B 80..200 (the A|B boundary moved to 80); C stays as at the start of the year
            prj.DR_CJDCQPath = AreaProject.Shapefile(prj, "cjdcq", "ZLDWDM", "ZLDWMC", AreaProject.Villages, AreaProject.Strip(0, 80), AreaProject.Strip(80, 120));
            Parcel(prj, 0, 60, 0);
            Parcel(prj, 60, 20, 1);
            Parcel(prj, 80, 120, 1);
            Parcel(prj, 200, 100, 2);
            AreaProject.Change(prj, AreaProject.Strip(60, 20), "0");

            Run(prj);

            string a = AreaProject.Villages[0], b = AreaProject.Villages[1];
            Assert.Equal(new[] {
                "BGXW=2,BGQZLDWDM=" + a + ",BGHZLDWDM=" + a + ",BGMJ=6000",
                "BGXW=2,BGQZLDWDM=" + a + ",BGHZLDWDM=" + b + ",BGMJ=2000",
                "BGXW=2,BGQZLDWDM=" + b + ",BGHZLDWDM=" + b + ",BGMJ=12000" },
                TestData.Rows(prj, "CJDCQGXGC", "BGXW", "BGQZLDWDM", "BGHZLDWDM", "BGMJ"));
            // A and B get new BSMs ...04 and ...05 after the three start-of-year ones, and B's
            // DCMJ is 2000 + 12000.
            Assert.Equal(new[] { "ZLDWDM=" + a + ",BSM=370116121000000004,DCMJ=6000", "ZLDWDM=" + b + ",BSM=370116121000000005,DCMJ=14000" },
                TestData.Rows(prj, "CJDCQGX", "ZLDWDM", "BSM", "DCMJ"));
        }

        [Fact]
        public void ExeCJDCQ_VillageRenamedWithoutChangeOfShape_KeepsItsBSM()
        {
            ProjectInfo prj = NewProject();
            Parcel(prj, 0, 100, 0);
            Parcel(prj, 100, 100, 1);
            // Only C's name changes, through its parcel's ZLDWMC; its shape and code stay the
            // same.
            Parcel(prj, 200, 100, 2, "村C2");

            Run(prj);

            // A rename without a change of shape gives a single BGXW 1 row, no BGXW 2 rows, and C
            // keeps BSM ...03.
            Assert.Equal(new[] { "BGXW=1,BGQZLDWMC=村C,BGHZLDWMC=村C2,BGHBSM=370116121000000003,BGMJ=10000" },
                TestData.Rows(prj, "CJDCQGXGC", "BGXW", "BGQZLDWMC", "BGHZLDWMC", "BGHBSM", "BGMJ"));
            Assert.Equal(new[] { "ZLDWMC=村C2,BSM=370116121000000003,DCMJ=10000" }, TestData.Rows(prj, "CJDCQGX", "ZLDWMC", "BSM", "DCMJ"));
        }

        [Fact]
        public void ExeCJDCQ_TerritoryLeavingAndJoiningTheCounty_FollowsTheXZQTZLXRules()
        {
            ProjectInfo prj = NewProject();
            Parcel(prj, 0, 60, 0);
            Parcel(prj, 100, 100, 1);
            Parcel(prj, 200, 100, 2);
            Parcel(prj, 300, 40, 2);
            // No parcel covers 60..100, so that strip of A leaves the county.
            AreaProject.Change(prj, AreaProject.Strip(60, 40), "2");
            // 300..340 lies outside every start-of-year square, so it joins C with no
            // start-of-year village.
            AreaProject.Change(prj, AreaProject.Strip(300, 40), "3");

            Run(prj);

            string a = AreaProject.Villages[0], c = AreaProject.Villages[2];
            // type 2: the strip of A that left has no after-change village nor parcels (BGMJ: its ellipsoid area);
            // type 3 without a start-of-year village: BGXW 3
            Assert.Equal(new[] {
                "BGXW=2,BGQZLDWDM=" + a + ",BGHZLDWDM=,BGHBSM=,BGMJ=3975.36,XZQTZLX=2",
                "BGXW=2,BGQZLDWDM=" + a + ",BGHZLDWDM=" + a + ",BGHBSM=370116121000000004,BGMJ=6000,XZQTZLX=",
                "BGXW=2,BGQZLDWDM=" + c + ",BGHZLDWDM=" + c + ",BGHBSM=370116121000000005,BGMJ=10000,XZQTZLX=",
                "BGXW=3,BGQZLDWDM=,BGHZLDWDM=" + c + ",BGHBSM=370116121000000005,BGMJ=4000,XZQTZLX=3" },
                TestData.Rows(prj, "CJDCQGXGC", "BGXW", "BGQZLDWDM", "BGHZLDWDM", "BGHBSM", "BGMJ", "XZQTZLX"));
            // C's DCMJ of 14000 = 10000 + the 4000 that joined; A keeps only 6000, and the strip
            // that left counts for no village.
            Assert.Equal(new[] { "ZLDWDM=" + a + ",DCMJ=6000", "ZLDWDM=" + c + ",DCMJ=14000" }, TestData.Rows(prj, "CJDCQGX", "ZLDWDM", "DCMJ"));
        }
    }
}
