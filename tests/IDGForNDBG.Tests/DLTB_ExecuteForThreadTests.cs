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

        private static readonly string[] TbFields = { "BSM:S", "TBBH:S", "TBMJ:D", "DLBM:S", "DLMC:S", "QSXZ:S", "QSDWDM:S", "QSDWMC:S", "ZLDWDM:S", "ZLDWMC:S", "KCDLBM:S", "KCXS:D", "GDLX:S", "GDPDJB:S", "XZDWKD:D", "TBXHDM:S", "TBXHMC:S", "ZZSXDM:S", "ZZSXMC:S", "GDDB:I", "FRDBS:S", "CZCSXM:S", "MSSM:S", "HDMC:S" };
        private static readonly string[] GxgcFields = { "BGXW:S", "TBBGMJ:D", "BGQTBBSM:S", "BGQDLBM:S", "BGQZLDWDM:S", "BGQMSSM:S", "BGHTBBSM:S", "BGHDLBM:S", "BGHZLDWDM:S", "BGHGDPDJB:S", "BGHGDLX:S", "BGHKCXS:D", "BGHMSSM:S" };

        /// <summary>
        /// A rectangle in Gauss-Krüger zone 39, x and y in metres from (39600000, 4000000): 100 km east of the
        /// central meridian, where the ellipsoidal area of a piece falls short of its plane area.
        /// </summary>
        private static string Rect(double x, double y, double w, double h)
        {
            return string.Format(CultureInfo.InvariantCulture, "POLYGON(({0} {1}, {2} {1}, {2} {3}, {0} {3}, {0} {1}))", 39600000 + x, 4000000 + y, 39600000 + x + w, 4000000 + y + h);
        }

        /// <summary>
        /// A project whose start-of-year DLTB, DLTBBG (BG.gdb), slope layer PDT and empty ZL DLTBGXGC / DLTBGX
        /// are made here; the caller inserts the parcels.
        /// </summary>
        private static ProjectInfo NewProject(out IFeatureClass dltb, out IFeatureClass dltbbg)
        {
            ProjectInfo prj = TestData.NewProject("地类图斑=DLTB");
            IWorkspace jc = TestData.Open(prj.JCKPath), zl = TestData.Open(prj.ZLDatabase);
            dltb = TestData.CreatePolygonClass(jc, "DLTB", TbFields);
            dltbbg = TestData.CreatePolygonClass(TestData.Open(prj.BGDatabase), "DLTBBG", TbFields);
            IFeatureClass pdt = TestData.CreatePolygonClass(jc, "PDT", "PDJB:S");
            TestData.Insert(pdt, Rect(0, 0, 60, 300), "PDJB", "3");
            TestData.Insert(pdt, Rect(60, 0, 240, 300), "PDJB", "2");
            TestData.CreatePolygonClass(zl, "DLTBGXGC", GxgcFields);
            TestData.CreatePolygonClass(zl, "DLTBGX", TbFields);
            return prj;
        }

        private static void Run(ProjectInfo prj)
        {
            var kcxs = new Dictionary<string, decimal>() { { "TT-2", 0.027m }, { "TT-3", 0.062m }, { "PD-2", 0.034m }, { "PD-3", 0.079m } };
            new DLTB_IDGForThreadHelper().ExecuteForThread(new IDGParameter() { PrjInfo = prj, ExeDLTB = true, KCXSDic = kcxs });
        }

        /// <summary>The rows of a ZL class as field name -> value, in OBJECTID order.</summary>
        private static List<Dictionary<string, object>> Rows(ProjectInfo prj, string name)
        {
            IFeatureClass fc = ((IFeatureWorkspace)TestData.Open(prj.ZLDatabase)).OpenFeatureClass(name);
            var rows = new List<Dictionary<string, object>>();
            IFeatureCursor cursor = fc.Search(null, false);
            IFeature f;
            while ((f = cursor.NextFeature()) != null)
            {
                var row = new Dictionary<string, object>();
                for (int i = 0; i < fc.Fields.FieldCount; i++)
                    row[fc.Fields.get_Field(i).Name] = f.get_Value(i);
                rows.Add(row);
            }
            return rows;
        }

        private static string Key(Dictionary<string, object> row, params string[] fields)
        {
            return string.Join(",", fields.Select(n => Convert.ToString(row[n], CultureInfo.InvariantCulture)));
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
            TestData.Insert(dltb, Rect(0, 0, 100, 100), "BSM", bsm[0], "TBBH", "1", "TBMJ", 10000.0, "DLBM", "0201", "ZLDWDM", ZlA);
            TestData.Insert(dltb, Rect(100, 0, 100, 100), "BSM", bsm[1], "TBBH", "2", "TBMJ", 10000.0, "DLBM", "0103", "ZLDWDM", ZlA, "GDPDJB", "2", "GDLX", "PD");
            TestData.Insert(dltb, Rect(200, 0, 100, 100), "BSM", bsm[2], "TBBH", "3", "TBMJ", 10000.0, "DLBM", "0301", "ZLDWDM", ZlA);
            TestData.Insert(dltb, Rect(0, 200, 100, 100), "BSM", bsm[3], "TBBH", "1", "TBMJ", 10000.0, "DLBM", "0201", "ZLDWDM", ZlB);
            TestData.Insert(dltb, Rect(100, 200, 100, 100), "BSM", bsm[4], "TBBH", "2", "TBMJ", 10000.0, "DLBM", "0202", "ZLDWDM", ZlB);
            TestData.Insert(dltb, Rect(200, 200, 100, 100), "BSM", bsm[5], "TBBH", "3", "TBMJ", 10000.0, "DLBM", "0301", "ZLDWDM", ZlB);
            TestData.Insert(dltbbg, Rect(0, 0, 100, 100), "TBMJ", 10000.0, "DLBM", "0101", "ZLDWDM", ZlA);
            TestData.Insert(dltbbg, Rect(100, 0, 40, 100), "TBMJ", 4000.0, "DLBM", "0301", "ZLDWDM", ZlA);
            TestData.Insert(dltbbg, Rect(0, 200, 200, 100), "TBMJ", 20000.0, "DLBM", "0201", "ZLDWDM", ZlB);

            Run(prj);

            var gxgc = Rows(prj, "DLTBGXGC");
            Assert.Equal(new[]
            {
                "1,370116121000000001,0201,0101,3,TT",
                "2,370116121000000002,0103,0103,2,PD",
                "2,370116121000000002,0103,0301,,",
                "2,370116121000000004,0201,0201,,",
                "2,370116121000000005,0202,0201,,",
            }, gxgc.Select(r => Key(r, "BGXW", "BGQTBBSM", "BGQDLBM", "BGHDLBM", "BGHGDPDJB", "BGHGDLX")).OrderBy(k => k, StringComparer.Ordinal));
            // The pieces of the split parcel are balanced to its TBMJ.
            Assert.Equal(10000.0, Math.Round(gxgc.Where(r => (string)r["BGQTBBSM"] == bsm[1]).Sum(r => (double)r["TBBGMJ"]), 2));

            // The merged pieces dissolve into one parcel; the new parcels follow the highest BSM and, per village, TBBH.
            var gx = Rows(prj, "DLTBGX");
            Assert.Equal(new[]
            {
                "370116121000000007,4,0101," + ZlA,
                "370116121000000008,5,0301," + ZlA,
                "370116121000000009,6,0103," + ZlA,
                "370116121000000010,4,0201," + ZlB,
            }, gx.Select(r => Key(r, "BSM", "TBBH", "DLBM", "ZLDWDM")).OrderBy(k => k, StringComparer.Ordinal));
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
            TestData.Insert(dltb, Rect(200, 0, 100, 100), "BSM", "370116121000000001", "TBMJ", 10000.0, "DLBM", "0301", "ZLDWDM", ZlA, "QSDWMC", " ", "GDDB", 0, "MSSM", "00");
            TestData.Insert(dltb, Rect(200, 100, 100, 100), "BSM", "370116121000000002", "TBMJ", 10000.0, "DLBM", "0301", "ZLDWDM", ZlA, "MSSM", "00");
            TestData.Insert(dltbbg, Rect(200, 0, 100, 100), "TBMJ", 10000.0, "DLBM", "0301", "ZLDWDM", ZlA, "XZDWKD", 0.0, "MSSM", "00");
            TestData.Insert(dltbbg, Rect(200, 100, 100, 100), "TBMJ", 10000.0, "DLBM", "0301", "ZLDWDM", ZlA, "MSSM", "01");

            Run(prj);

            Assert.Equal(new[] { "1,370116121000000002,00,01" }, Rows(prj, "DLTBGXGC").Select(r => Key(r, "BGXW", "BGQTBBSM", "BGQMSSM", "BGHMSSM")));
            Assert.Equal(new[] { "370116121000000003,1,01" }, Rows(prj, "DLTBGX").Select(r => Key(r, "BSM", "TBBH", "MSSM")));
        }
    }
}
