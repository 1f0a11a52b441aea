/*
 * Checks DLTB_IDGHelper's copy helpers and its area calculation on tiny workspaces. GXFcToFc and
 * FcToFc read the same DLTBGXGC class, so their different field mappings show side by side.
 * TableToTable moves a plain SQLite table into a geodatabase, and CalculateArea is given a class
 * without BSM and must throw.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using KGIS.Framework.AE;
using System;
using System.Collections.Generic;
using Xunit;

namespace IDGForNDBG.Tests
{
    public class DLTB_IDGHelperTests
    {
        [Fact]
        public void GXFcToFc_TakesTheAfterChangeFields_FcToFc_TheSameNames()
        {
            IWorkspace ws = TestData.NewWorkspace(TestData.NewDir(), "ZL.gdb");
            IFeatureClass gxgc = TestData.CreatePolygonClass(ws, "DLTBGXGC", "DLBM:S", "BGHDLBM:S", "BGHTBBSM:S", "ZLDWDM:S", "BGHZLDWDM:S");
            TestData.Insert(gxgc, TestData.Square(0, 0, 10), "DLBM", "0101", "BGHDLBM", "0201", "BGHTBBSM", "B1", "ZLDWDM", "old", "BGHZLDWDM", "new");
            // This row has no BGHZLDWDM.
            TestData.Insert(gxgc, TestData.Square(10, 0, 10), "DLBM", "0102", "BGHDLBM", "0301", "BGHTBBSM", "B2", "ZLDWDM", "old2");
            IFeatureClass gx = TestData.CreatePolygonClass(ws, "DLTBGX", "DLBM:S", "BSM:S", "ZLDWDM:S");
            IFeatureClass copy = TestData.CreatePolygonClass(ws, "DLTBCOPY", "DLBM:S", "BSM:S", "ZLDWDM:S");

            var helper = new DLTB_IDGHelper();
            // A null filter copies every row, as the count of 2 confirms below.
            Assert.True(helper.GXFcToFc(gxgc, gx, null));
            Assert.True(helper.FcToFc(gxgc, copy, new QueryFilterClass() { WhereClause = "BGHDLBM = '0201'" }));

            // GetFeature(1) relies on the first feature written to the empty class having ObjectID
            // 1.
            IFeature f = gx.GetFeature(1);
            // DLBM, BSM and ZLDWDM are filled from BGHDLBM, BGHTBBSM and BGHZLDWDM, not from the
            // same-named source fields.
            Assert.Equal("0201", f.get_Value(gx.FindField("DLBM")));
            Assert.Equal("B1", f.get_Value(gx.FindField("BSM")));
            Assert.Equal("new", f.get_Value(gx.FindField("ZLDWDM")));
            Assert.Equal(2, gx.FeatureCount(null));
            // Square(0, 0, 10) covers 100 square units, so the written shape's area is checked to
            // six places.
            Assert.Equal(100.0, (double)f.get_Value(gx.FindField("SHAPE_Area")), 6);
            f = copy.GetFeature(1);
            Assert.Equal(1, copy.FeatureCount(null));
            // FcToFc maps by identical name only: DLBM and ZLDWDM keep the before-change values,
            // and the filter on BGHDLBM kept just the first row.
            Assert.Equal("0101", f.get_Value(copy.FindField("DLBM")));
            Assert.Equal("old", f.get_Value(copy.FindField("ZLDWDM")));
            // DBNull because the source has no field named BSM; BGHTBBSM is not mapped onto it.
            Assert.Equal(System.DBNull.Value, f.get_Value(copy.FindField("BSM")));
        }

        [Fact]
        public void TableToTable_CopiesAPlainTable()
        {
            string dir = TestData.NewDir();
            IWorkspace source = TestData.NewWorkspace(dir, "Temp.sqlite", "CREATE TABLE ZLHZ (OBJECTID INTEGER PRIMARY KEY, DLBM TEXT); INSERT INTO ZLHZ (DLBM) VALUES ('0101')");
            IWorkspace target = TestData.NewWorkspace(dir, "ZL.gdb");

            Assert.True(new DLTB_IDGHelper().TableToTable((IFeatureWorkspace)source, target, "ZLHZ"));
            ITable copy = ((IFeatureWorkspace)target).OpenTable("ZLHZ");
            Assert.Equal("0101", copy.Search(null, false).NextRow().get_Value(copy.FindField("DLBM")));
        }

        /// <summary>A class without BSM cannot be measured: the error reaches the caller.</summary>
        [Fact]
        public void CalculateArea_AClassWithoutBSM_ThrowsToTheCaller()
        {
            IFeatureClass fc = TestData.CreatePolygonClass(TestData.NewWorkspace(TestData.NewDir(), "ZL.gdb"), "DLTBGX", "TBMJ:D");
            TestData.Insert(fc, TestData.Rect(0, 0, 10, 10), "TBMJ", 100.0);
            // The layer is passed serialized as a string, with one empty BSM in the list.
            var parm = new DLTB_IDGHelper.CalcAreaParm() { StrLayer = GeoDBAPI.SerialzedPersist(new FeatureLayerClass() { FeatureClass = fc }), BsmList = new List<string>() { "" } };

            // ThrowsAny accepts any exception type, so the test only asserts that the failure is
            // not swallowed.
            Assert.ThrowsAny<Exception>(() => new DLTB_IDGHelper().CalculateArea(parm));
        }
    }
}
