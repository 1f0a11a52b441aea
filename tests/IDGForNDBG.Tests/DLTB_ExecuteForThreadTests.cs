using ESRI.ArcGIS.Geodatabase;
using Kingo.PluginServiceInterface;
using Kingo.PluginServiceInterface.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;

namespace IDGForNDBG.Tests
{
    /// <summary>DLTB extraction as Program.Exe runs it: DLTB_IDGForThreadHelper.ExecuteForThread.</summary>
    public class DLTB_ExecuteForThreadTests
    {
        /// <summary>Village units in county 370116 and county 370117.</summary>
        private const string ZlA = "3701161010010000000", ZlB = "3701171020020000000";

        private static readonly string[] GxgcFields = { "BGXW:S", "TBBGMJ:D", "BGQTBBSM:S", "BGQDLBM:S", "BGQZLDWDM:S", "BGQMSSM:S", "BGHTBBSM:S", "BGHDLBM:S", "BGHZLDWDM:S", "BGHGDPDJB:S", "BGHGDLX:S", "BGHKCXS:D", "BGHMSSM:S" };

        /// <summary>
        /// A project whose start-of-year DLTB, DLTBBG (BG.gdb), slope layer PDT and empty ZL DLTBGXGC / DLTBGX
        /// are made here; the caller inserts the parcels.
        /// </summary>
        private static ProjectInfo NewProject(out IFeatureClass dltb, out IFeatureClass dltbbg)
        {
            ProjectInfo prj = TestData.NewProject("地类图斑=DLTB");
            IWorkspace jc = TestData.Open(prj.JCKPath), zl = TestData.Open(prj.ZLDatabase);
            dltb = TestData.CreatePolygonClass(jc, "DLTB", TestData.TbFields);
            dltbbg = TestData.CreatePolygonClass(TestData.Open(prj.BGDatabase), "DLTBBG", TestData.TbFields);
            IFeatureClass pdt = TestData.CreatePolygonClass(jc, "PDT", "PDJB:S");
            TestData.Insert(pdt, TestData.Rect(0, 0, 60, 300), "PDJB", "3");
            TestData.Insert(pdt, TestData.Rect(60, 0, 240, 300), "PDJB", "2");
            TestData.CreatePolygonClass(zl, "DLTBGXGC", GxgcFields);
            TestData.CreatePolygonClass(zl, "DLTBGX", TestData.TbFields);
            return prj;
        }

        private static void Run(ProjectInfo prj)
        {
            var kcxs = new Dictionary<string, decimal>() { { "TT-2", 0.027m }, { "TT-3", 0.062m }, { "PD-2", 0.034m }, { "PD-3", 0.079m } };
            new DLTB_IDGForThreadHelper().ExecuteForThread(new IDGParameter() { PrjInfo = prj, ExeDLTB = true, KCXSDic = kcxs });
        }

        /// <summary>
        /// County 370116: A1 changes wholly from 0201 to 0101 (graded by PDT), A2 (0103) is split by a change
        /// parcel over its western 40 %, A3 is untouched. County 370117: B1 (0201) and B2 (0202) merge into
        /// one 0201 parcel, B3 is untouched.
        /// </summary>
        [Fact]
        public void ExecuteForThread_TwoCounties_WritesTheProcessAndUpdateLayersAndNumbersTheNewParcels()
        {
            IFeatureClass dltb, dltbbg;
            ProjectInfo prj = NewProject(out dltb, out dltbbg);
            string[] bsm = Enumerable.Range(1, 6).Select(i => "37011612100000000" + i).ToArray();
            TestData.Insert(dltb, TestData.Rect(0, 0, 100, 100), "BSM", bsm[0], "TBBH", "1", "TBMJ", 10000.0, "DLBM", "0201", "ZLDWDM", ZlA);
            TestData.Insert(dltb, TestData.Rect(100, 0, 100, 100), "BSM", bsm[1], "TBBH", "2", "TBMJ", 10000.0, "DLBM", "0103", "ZLDWDM", ZlA, "GDPDJB", "2", "GDLX", "PD");
            TestData.Insert(dltb, TestData.Rect(200, 0, 100, 100), "BSM", bsm[2], "TBBH", "3", "TBMJ", 10000.0, "DLBM", "0301", "ZLDWDM", ZlA);
            TestData.Insert(dltb, TestData.Rect(0, 200, 100, 100), "BSM", bsm[3], "TBBH", "1", "TBMJ", 10000.0, "DLBM", "0201", "ZLDWDM", ZlB);
            TestData.Insert(dltb, TestData.Rect(100, 200, 100, 100), "BSM", bsm[4], "TBBH", "2", "TBMJ", 10000.0, "DLBM", "0202", "ZLDWDM", ZlB);
            TestData.Insert(dltb, TestData.Rect(200, 200, 100, 100), "BSM", bsm[5], "TBBH", "3", "TBMJ", 10000.0, "DLBM", "0301", "ZLDWDM", ZlB);
            TestData.Insert(dltbbg, TestData.Rect(0, 0, 100, 100), "TBMJ", 10000.0, "DLBM", "0101", "ZLDWDM", ZlA);
            TestData.Insert(dltbbg, TestData.Rect(100, 0, 40, 100), "TBMJ", 4000.0, "DLBM", "0301", "ZLDWDM", ZlA);
            TestData.Insert(dltbbg, TestData.Rect(0, 200, 200, 100), "TBMJ", 20000.0, "DLBM", "0201", "ZLDWDM", ZlB);

            Run(prj);

            Assert.Equal(new[]
            {
                "BGXW=1,BGQTBBSM=370116121000000001,BGQDLBM=0201,BGHDLBM=0101,BGHGDPDJB=3,BGHGDLX=TT",
                "BGXW=2,BGQTBBSM=370116121000000002,BGQDLBM=0103,BGHDLBM=0103,BGHGDPDJB=2,BGHGDLX=PD",
                "BGXW=2,BGQTBBSM=370116121000000002,BGQDLBM=0103,BGHDLBM=0301,BGHGDPDJB=,BGHGDLX=",
                "BGXW=2,BGQTBBSM=370116121000000004,BGQDLBM=0201,BGHDLBM=0201,BGHGDPDJB=,BGHGDLX=",
                "BGXW=2,BGQTBBSM=370116121000000005,BGQDLBM=0202,BGHDLBM=0201,BGHGDPDJB=,BGHGDLX=",
            }, TestData.Rows(prj, "DLTBGXGC", "BGXW", "BGQTBBSM", "BGQDLBM", "BGHDLBM", "BGHGDPDJB", "BGHGDLX"));
            // The pieces of the split parcel are balanced to its TBMJ.
            Assert.Equal(10000.0, Math.Round(TestData.Rows(prj, "DLTBGXGC", "BGQTBBSM", "TBBGMJ").Where(r => r.StartsWith("BGQTBBSM=" + bsm[1])).Sum(r => double.Parse(r.Split('=').Last(), CultureInfo.InvariantCulture)), 2));

            // The merged pieces dissolve into one parcel; the new parcels follow the highest BSM and, per village, TBBH.
            Assert.Equal(new[]
            {
                "BSM=370116121000000007,TBBH=4,DLBM=0101,ZLDWDM=" + ZlA,
                "BSM=370116121000000008,TBBH=5,DLBM=0301,ZLDWDM=" + ZlA,
                "BSM=370116121000000009,TBBH=6,DLBM=0103,ZLDWDM=" + ZlA,
                "BSM=370116121000000010,TBBH=4,DLBM=0201,ZLDWDM=" + ZlB,
            }, TestData.Rows(prj, "DLTBGX", "BSM", "TBBH", "DLBM", "ZLDWDM"));
        }

        /// <summary>
        /// One-to-one pairs: NULL, ' ' and '' are alike, and so are 0 and NULL for GDDB and XZDWKD, so a change
        /// parcel that differs only so is no change; one that differs in MSSM alone is a change (BGXW 1).
        /// </summary>
        [Fact]
        public void ExecuteForThread_OneToOnePairs_AChangeOnlyWhereAnAttributeDiffers()
        {
            IFeatureClass dltb, dltbbg;
            ProjectInfo prj = NewProject(out dltb, out dltbbg);
            TestData.Insert(dltb, TestData.Rect(200, 0, 100, 100), "BSM", "370116121000000001", "TBMJ", 10000.0, "DLBM", "0301", "ZLDWDM", ZlA, "QSDWMC", " ", "GDDB", 0, "MSSM", "00");
            TestData.Insert(dltb, TestData.Rect(200, 100, 100, 100), "BSM", "370116121000000002", "TBMJ", 10000.0, "DLBM", "0301", "ZLDWDM", ZlA, "MSSM", "00");
            TestData.Insert(dltbbg, TestData.Rect(200, 0, 100, 100), "TBMJ", 10000.0, "DLBM", "0301", "ZLDWDM", ZlA, "XZDWKD", 0.0, "MSSM", "00");
            TestData.Insert(dltbbg, TestData.Rect(200, 100, 100, 100), "TBMJ", 10000.0, "DLBM", "0301", "ZLDWDM", ZlA, "MSSM", "01");

            Run(prj);

            Assert.Equal(new[] { "BGXW=1,BGQTBBSM=370116121000000002,BGQMSSM=00,BGHMSSM=01" }, TestData.Rows(prj, "DLTBGXGC", "BGXW", "BGQTBBSM", "BGQMSSM", "BGHMSSM"));
            Assert.Equal(new[] { "BSM=370116121000000003,TBBH=1,MSSM=01" }, TestData.Rows(prj, "DLTBGX", "BSM", "TBBH", "MSSM"));
        }
    }
}
