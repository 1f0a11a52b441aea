using ESRI.ArcGIS.Geodatabase;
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
            TestData.Insert(gxgc, TestData.Square(10, 0, 10), "DLBM", "0102", "BGHDLBM", "0301", "BGHTBBSM", "B2", "ZLDWDM", "old2");
            IFeatureClass gx = TestData.CreatePolygonClass(ws, "DLTBGX", "DLBM:S", "BSM:S", "ZLDWDM:S");
            IFeatureClass copy = TestData.CreatePolygonClass(ws, "DLTBCOPY", "DLBM:S", "BSM:S", "ZLDWDM:S");

            var helper = new DLTB_IDGHelper();
            Assert.True(helper.GXFcToFc(gxgc, gx, null));
            Assert.True(helper.FcToFc(gxgc, copy, new QueryFilterClass() { WhereClause = "BGHDLBM = '0201'" }));

            IFeature f = gx.GetFeature(1);
            Assert.Equal("0201", f.get_Value(gx.FindField("DLBM")));
            Assert.Equal("B1", f.get_Value(gx.FindField("BSM")));
            Assert.Equal("new", f.get_Value(gx.FindField("ZLDWDM")));
            Assert.Equal(2, gx.FeatureCount(null));
            Assert.Equal(100.0, (double)f.get_Value(gx.FindField("SHAPE_Area")), 6);
            f = copy.GetFeature(1);
            Assert.Equal(1, copy.FeatureCount(null));
            Assert.Equal("0101", f.get_Value(copy.FindField("DLBM")));
            Assert.Equal("old", f.get_Value(copy.FindField("ZLDWDM")));
            Assert.Equal(System.DBNull.Value, f.get_Value(copy.FindField("BSM")));
        }
    }
}
